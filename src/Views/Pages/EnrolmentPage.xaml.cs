/*
 * Drives the enrolment page: a one-shot loading timer started on the first Loaded calls LoadData,
 * which binds the shared EnrolmentViewModel held on App.MainWindow, syncs once, selects the All
 * status and then starts six periodic DispatcherTimers for sync, student status, recalculation,
 * cold-data re-download, re-upload and embargo checks. Each periodic tick hands the heavy
 * view-model work to Task.Run and then updates controls on the UI thread. Shared Session flags
 * such as IsSyncing, IsRecalculatingStudentData and IsReUploadStudentData keep runs from
 * overlapping, and the matching Stop methods clear them. Unloading stops and discards the periodic
 * timers, and a later Loaded recreates and restarts them without loading the data again.
 */
using AdmissionsPlus.Helpers;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Controls;
using AdmissionsPlus.Views.Dialogs;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using static Common.Shared.SharedEnums;
using Humanizer;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EnrolmentStatus = AdmissionsPlus.Models.App.EnrolmentStatus;
using EnrolmentStatusType = AdmissionsPlus.Helpers.Enums.EnrolmentStatus;

namespace AdmissionsPlus.Views.Pages
{
	public partial class EnrolmentPage : BasePage
	{
		/// <summary>
		/// Text shown in the loading overlay while LoadData runs.
		/// </summary>
		private const string MESSAGE_LOADING = "Loading Enrolment page data";
		/// <summary>
		/// One-shot timer: its first tick stops and discards it and then calls LoadData. Only
		/// InitLoadingTimer creates it, and StopAllTimers does not touch it.
		/// </summary>
		private DispatcherTimer? _loadingTimer;
		/// <summary>
		/// Polls SyncData. It starts at 30 seconds and is switched to
		/// Session.LiveSyncPollingInterval seconds once a sync finds data. It is null after
		/// StopSyncProcess.
		/// </summary>
		private DispatcherTimer? _syncTimer;
		/// <summary>
		/// These five periodic timers, like _syncTimer, are created by their Init method only when
		/// null, started by LoadData or by a repeat Loaded, and stopped, unhooked and set to null
		/// by their Stop method.
		/// </summary>
		private DispatcherTimer? _studentStatusTimer;
		private DispatcherTimer? _recalculateStudentDataTimer;
		private DispatcherTimer? _reUploadStudentDataTimer;
		private DispatcherTimer? _reDownloadColdDataTimer;
		private DispatcherTimer? _checkEmbargoTimer;
		/// <summary>
		/// The embargo dialog currently shown, if any. CheckEmbargo opens a new one only when this
		/// is null or no longer visible, so repeated ticks do not stack dialogs.
		/// </summary>
		private EmbargoWarningDialog? _embargoWarningDialog;
		/// <summary>
		/// Set before the clone warning dialog is shown, so the warning appears at most once per
		/// page instance, even if showing it throws.
		/// </summary>
		private bool _isEnrolmentCloneWarningShowed;
		/// <summary>
		/// Becomes true near the end of the first LoadData. After that, EnrolmentPage_OnLoaded only
		/// restarts the periodic timers instead of starting the loading timer again.
		/// </summary>
		private bool _isDataLoaded;
		/// <summary>
		/// Re-entrancy flag for FilterEnrolmentStatuses. LoadData also clears it after a refresh.
		/// </summary>
		private bool _isFilteringEnrolmentStatuses;

		// <summary>
		// Load data
		// </summary>
		private async Task LoadData()
		{
			// Runs once per page instance from the loading timer's first tick. Order matters here.
			// The view model must exist and be bound before SyncData, which returns at once
			// without it. The status list is reloaded only after that sync. The periodic timers
			// start only after the overlays are hidden and _isDataLoaded is set.
			Log.Event("Loading data");

			// Initialize UI
			App.MainWindow.OvcLoading.SwitchMode(LoadingMode.MessageDark);
			App.MainWindow.OvcLoading.ShowLoading();

			App.MainWindow.OvcLoading.UpdateTitle("Enrolment");
			App.MainWindow.OvcLoading.UpdateMessage(MESSAGE_LOADING);

			// Load enrolment data
			if (App.MainWindow.EnrolmentViewModel == null)
			{
				await ThreadHelpers.Sleep(TimeSpan.Zero); // just for UI
				// The view model's constructor runs on a thread-pool thread, so the UI thread
				// stays free while it is built.
				await Task.Run(() => { App.MainWindow.EnrolmentViewModel = new EnrolmentViewModel(); });
			}

			await Task.Run(() =>
			{
				// DataContext and the list controls belong to the UI thread, so these assignments
				// are marshalled back through Dispatcher.Invoke. Each of the seven
				// StudentListControls gets a reference to this page.
				Dispatcher.Invoke(() =>
				{
					DataContext = App.MainWindow.EnrolmentViewModel;

					SlcAllStudents.EnrolmentPage = this;
					SlcPendingStudents.EnrolmentPage = this;
					SlcDetailsToBeCheckedStudents.EnrolmentPage = this;
					SlcReadyToEnrolStudents.EnrolmentPage = this;
					SlcEnrolledStudents.EnrolmentPage = this;
					SlcEnrolmentWaitingStudents.EnrolmentPage = this;
					SlcEnrolmentDeclinedStudents.EnrolmentPage = this;
				});
			});

			// Start Activity Timer
			if (App.MainWindow.ActivityTimer?.IsEnabled != true)
			{
				// The main window's activity timer is started only if it is not already running,
				// so a reload of the page does not restart activity tracking.
				App.MainWindow.ActivityTimer?.Start();
				App.MainWindow.TrackActivity();
			}

			// Sync data immediately after loading data finish
			App.MainWindow.OvcLoading.ShowLoading("Syncing data...");
			// One sync runs right away. The polling timer is started only after it returns, so the
			// first timed poll comes after this sync.
			await SyncData();

			// Start checking live sync when sync data has finished
			InitSyncTimer();
			// InitSyncTimer keeps an existing timer and builds one when the field is null, so the
			// null-forgiving Start always has a timer here.
			_syncTimer!.Start();

			// Load view model when completing sync process
			if (App.MainWindow.EnrolmentViewModel != null)
			{
				// Rebuilds the status data from what the sync just wrote, before the All status is
				// selected below.
				App.MainWindow.EnrolmentViewModel.ReloadEnrolmentStatusData();
			}

			// Re-select the first enrolment status after completing data loading && sync process
			FilterEnrolmentStatuses(new EnrolmentStatus
			{
				Type = EnrolmentStatusType.All,
				IsChecked = true
			}, false);

			// Show enrolment warning if need
			var schoolDomain = Session.SchoolApiUrl.ToSchoolDomain().ToLowerTrim();

			// A school API URL whose domain ends in "enrolmentclone" after ToLowerTrim triggers
			// the warning. Any other domain skips it.
			if (schoolDomain.EndsWith("enrolmentclone") && !_isEnrolmentCloneWarningShowed)
			{
				try
				{
					_isEnrolmentCloneWarningShowed = true;

					var enrolmentCloneWarningDialog = new EnrolmentCloneWarningDialog(schoolDomain);

					enrolmentCloneWarningDialog.ShowModal();

					// If the user asks for connection settings, the database is reset with
					// StopSyncAndResetDatabase(false) while the overlay shows progress, and
					// loading then carries on.
					if (enrolmentCloneWarningDialog.NeedOpenConnectionSettings)
					{
						App.MainWindow.OvcLoading.ShowLoading("Resetting database...");
						await App.MainWindow.StopSyncAndResetDatabase(false);
					}
				}
				catch (Exception ex)
				{
					// A failure here is logged and loading continues. The flag above stays set, so
					// the warning is not retried.
					Log.Event("Cannot open EnrolmentCloneWarning dialog", ex, LogLevel.Error);
				}
			}

			// Hide loading screen
			await ThreadHelpers.Sleep(300.Milliseconds());
			App.MainWindow.OvcLoading.HideLoading();

			// Hide overlays
			BdrFormOverlay.Hide(false);
			BdrOverlay.Hide(false);

			// Completed data loading
			_isDataLoaded = true;

			// Check re-calculate data timer
			InitRecalculateStudentDataTimer();
			// Each Init call below returns early when InitTimers already built the timer, so these
			// lines normally only start timers. After an unload, they build fresh ones.
			_recalculateStudentDataTimer!.Start();

			// Check re-download cold data timer
			InitReDownloadColdDataTimer();
			_reDownloadColdDataTimer!.Start();

			// Check re-upload student data timer
			InitReUploadStudentDataTimer();
			_reUploadStudentDataTimer!.Start();

			// Check embargo timer
			CheckEmbargoTimer_OnTick(null, null);
			// The direct handler call just before this line runs one embargo check at once, with
			// null sender and args that the handler ignores. The timer then repeats the check at
			// its interval.
			InitCheckEmbargoTimer();
			_checkEmbargoTimer!.Start();

			// Show notification after refreshing
			if (Session.IsRefreshing)
			{
				// When Session.IsRefreshing is set, success is reported once and the flag is
				// cleared. The filtering flag is also reset here, so later status changes are not
				// ignored.
				NotificationHelpers.ShowNotification("Enrolment", "Refresh successfully", NotificationType.Success);

				Session.IsRefreshing = false;
				_isFilteringEnrolmentStatuses = false;
			}

			// Show sync duration
			await LoadSyncDuration();

			// Check student status after completing data loading
			InitStudentStatusTimer();
			// The student status timer is the last one started, after the sync duration has been
			// loaded.
			_studentStatusTimer!.Start();

			Log.Event("Loaded data");
		}

		// <summary>
		// Load sync duration
		// </summary>
		private async Task LoadSyncDuration()
		{
			// Loads the sync duration on a thread-pool thread. Any exception is logged and
			// swallowed, so LoadData carries on.
			if (App.MainWindow.EnrolmentViewModel == null)
			{
				return;
			}

			try
			{
				await Task.Run(() =>
				{
					App.MainWindow.EnrolmentViewModel.LoadSyncDuration();
				});
			}
			catch (Exception ex)
			{
				Log.Event("Cannot load sync duration data", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Check embargo
		// </summary>
		private async Task CheckEmbargo()
		{
			// Decides off the UI thread, then closes or opens the embargo dialog after the await
			// resumes on the calling thread. When the dialog should stay and none is visible, a
			// fresh EmbargoWarningDialog replaces the old reference.
			try
			{
				var needCloseEmbargoDialog = await Task.Run(ShouldCloseEmbargoWarning);

				if (needCloseEmbargoDialog)
				{
					CloseEmbargoWarningDialog();
					return;
				}

				if (_embargoWarningDialog == null || !_embargoWarningDialog.IsVisible)
				{
					_embargoWarningDialog = new EmbargoWarningDialog();
					_embargoWarningDialog.ShowModal();
				}
			}
			catch (Exception ex)
			{
				Log.Event("Could not check for embargo", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Check and returns whether or not should close the embargo warning dialog.
		// <summary>
		private bool ShouldCloseEmbargoWarning()
		{
			// Returns true when the user may work normally, and false when the embargo dialog must
			// be shown. A missing server time is replaced with the local clock before any test.
			Session.ServerTime ??= DateTime.Now;

			if (Session.EnrolmentSetting == null)
			{
				return true;
			}

			// Both bounds count as outside the embargo. With start 09:00 and end 17:00, a server
			// time of exactly 09:00 or 17:00 returns true, while 12:00 goes on to the role checks.
			// A missing bound or a DateTime.MinValue server time also counts as outside.
			var isNotInEmbargoTime = Session.EnrolmentSetting.EmbargoStartTime == null ||
				Session.EnrolmentSetting.EmbargoEndTime == null ||
				Session.ServerTime == null ||
				Session.ServerTime == DateTime.MinValue ||
				Session.ServerTime <= Session.EnrolmentSetting.EmbargoStartTime ||
				Session.ServerTime >= Session.EnrolmentSetting.EmbargoEndTime;

			if (isNotInEmbargoTime)
			{
				return true;
			}

			// A staff member with no role, or no current staff at all, is checked against an empty
			// string.
			var staffRole = Session.CurrentStaff?.Role ?? "";

			// Check if current role is allowed to access
			var isInAllowedEmbargoRole = Constants.AllowedEmbargoRoles.Contains(staffRole);

			// Check if current role is being excluded
			var staffIds = Session.EnrolmentSetting.EmbargoStaffIds;
			var staffAdmissionsPlusId = Session.CurrentStaff?.AdmissionsPlusId;
			// && binds tighter than ||. So this is true when the staff type matches "All staff
			// users" after ToLowerTrim on both sides, or when staffIds is present and Contains
			// finds the current staff's id. Example: inside the window, with a role not in
			// AllowedEmbargoRoles, a null type and a list holding the user's id, the result is
			// true and the dialog closes. With no matching id or type, the result is false and the
			// dialog is shown.
			var needCheckingEmbargoByStaff =
				Session.EnrolmentSetting.EmbargoStaffType != null &&
				Session.EnrolmentSetting.EmbargoStaffType.ToLowerTrim() == "All staff users".ToLowerTrim() ||
				staffIds != null && (staffAdmissionsPlusId != null && staffIds.Contains(staffAdmissionsPlusId));

			// Close dialog if checking result is true for 1 of two conditions
			return isInAllowedEmbargoRole || needCheckingEmbargoByStaff;
		}

		// <summary>
		// Close embargo dialog if any
		// </summary>
		private void CloseEmbargoWarningDialog()
		{
			// Only a visible dialog is closed and forgotten. A dialog that is already hidden keeps
			// its reference until CheckEmbargo replaces it.
			if (_embargoWarningDialog != null && _embargoWarningDialog.IsVisible)
			{
				_embargoWarningDialog.Close();
				_embargoWarningDialog = null;
			}
		}

		// <summary>
		// Open enrollment process
		// </summary>
		public async Task OpenEnrollmentProcess(Student student)
		{
			// Shows the enrolment process dialog for one student and reloads that student
			// afterwards. It then either hands both copies to ReUpdateExistingStudentInList or
			// pushes the saved changes into all seven status lists. Nothing happens when the view
			// model is missing or the reload returns null.
			var viewModel = App.MainWindow.EnrolmentViewModel;

			if (viewModel == null)
			{
				return;
			}

			// Open enrolment process 
			var enrolmentProcessDialog = new EnrolmentProcessDialog(student, this);

			enrolmentProcessDialog.ShowModal();

			// Reload selected student data after closing enrolment process dialog
			var reloadedStudent =
				await Task.Run(() => viewModel.ReloadSingleStudentData(student));

			// Stop if the reloaded student has no data
			if (reloadedStudent == null)
			{
				return;
			}

			// Check whether the dialog was closed without saving
			var isCloseWithoutSave = !enrolmentProcessDialog.GetResult().ToBoolean();

			// Back to origin mapping if needed
			if (isCloseWithoutSave)
			{
				// Reached when GetResult().ToBoolean() is false. Only the existing list entry is
				// updated from the reloaded copy, and no status lists or counters are rebuilt.
				viewModel.ReUpdateExistingStudentInList(student, reloadedStudent);
				return;
			}

			// Stop updating non-updated student
			if (!reloadedStudent.IsUpdated)
			{
				// A saved dialog whose reloaded student has IsUpdated false leaves every list as
				// it is.
				return;
			}

			// Update list data using selected enrolment status
			var sourcesAndTypes = new (ObservableCollection<Student>, EnrolmentStatusType)[]
			{
				(viewModel.AllStudents, EnrolmentStatusType.All),
				(viewModel.PendingStudents, EnrolmentStatusType.Pending),
				(viewModel.DetailsToBeCheckedStudents, EnrolmentStatusType.DetailsToBeChecked),
				(viewModel.ReadyToEnrolStudents, EnrolmentStatusType.ReadyToEnrol),
				(viewModel.EnrolledStudents, EnrolmentStatusType.Enrolled),
				(viewModel.EnrolmentWaitingStudents, EnrolmentStatusType.EnrolmentWaiting),
				(viewModel.EnrolmentDeclinedStudents, EnrolmentStatusType.EnrolmentDeclined)
			};

			try
			{
				reloadedStudent.IsUnsyncedBackToAdmissionPlus = true;

				// UpdateStudentList is called once per collection, with its matching status type
				// and both the old and the reloaded student. All is processed first and
				// EnrolmentDeclined last.
				foreach (var (observableCollection, listType) in sourcesAndTypes)
				{
					viewModel.UpdateStudentList(reloadedStudent, student, observableCollection, listType);
				}

				viewModel.ReloadEnrolmentStatusData(false);

				// The counter is refreshed after the status data reload, so it reads the grid of
				// whichever status is currently selected.
				UpdateTotalStudents();
			}
			catch (Exception ex)
			{
				Log.Event("Could not reload selected student information on the student list screen", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Init timers
		// </summary>
		private void InitTimers()
		{
			// Called from the first Loaded, and again if stopping the loading timer throws. On the
			// first call, only the loading timer is started; the other six are built idle and
			// started later by LoadData.
			Log.Event("Initializing timers");

			InitLoadingTimer();
			InitSyncTimer();
			InitStudentStatusTimer();
			InitRecalculateStudentDataTimer();
			InitReDownloadColdDataTimer();
			InitReUploadStudentDataTimer();
			InitCheckEmbargoTimer();
		}

		// <summary>
		// Init loading timer
		// </summary>
		private void InitLoadingTimer()
		{
			// Unlike the other Init methods, this one has no null check. Each call builds and
			// starts a new one-second timer. Background priority makes it fire only after
			// higher-priority dispatcher work such as rendering.
			_loadingTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1) };
			_loadingTimer.Tick += LoadingTimer_OnTick;
			_loadingTimer.Start();
		}

		// <summary>
		// Init sync timer
		// </summary>
		private void InitSyncTimer()
		{
			// Leaves an existing timer untouched, including an Interval changed by SyncData. A new
			// timer starts at 30 seconds and is not started here.
			if (_syncTimer != null)
			{
				return;
			}

			_syncTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(30) };
			_syncTimer.Tick += SyncTimer_OnTick;
		}

		// <summary>
		// Init student status timer
		// </summary>
		private void InitStudentStatusTimer()
		{
			// Unlike its siblings, this Init also starts an existing timer that is stopped. A
			// newly built one is left stopped for the caller to start. BtnAddNewStudent_OnClick
			// calls it for the restart case.
			if (_studentStatusTimer != null)
			{
				if (!_studentStatusTimer.IsEnabled)
				{
					_studentStatusTimer.Start();
				}
				return;
			}

			// 83 seconds
			_studentStatusTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(83) };
			_studentStatusTimer.Tick += StudentStatusTimer_OnTick;
		}

		// <summary>
		// Init recalculate student data timer
		// </summary>
		private void InitRecalculateStudentDataTimer()
		{
			// Returns early when the timer exists, so LoadData and EnrolmentPage_OnLoaded can call
			// it before every Start.
			if (_recalculateStudentDataTimer != null)
			{
				return;
			}

			// 13 seconds
			_recalculateStudentDataTimer = new DispatcherTimer(DispatcherPriority.Background)
				{ Interval = TimeSpan.FromSeconds(13) };
			_recalculateStudentDataTimer.Tick += RecalculateStudentDataTimer_OnTick;
		}

		// <summary>
		// Init download cold data timer
		// </summary>
		private void InitReDownloadColdDataTimer()
		{
			// Same null guard. The timer is rebuilt only after StopReDownloadColdDataProcess has
			// cleared the field.
			if (_reDownloadColdDataTimer != null)
			{
				return;
			}

			// 5 minutes
			_reDownloadColdDataTimer = new DispatcherTimer(DispatcherPriority.Background)
				{ Interval = TimeSpan.FromSeconds(300) };
			_reDownloadColdDataTimer.Tick += ReDownloadColdDataTimer_OnTick;
		}

		// <summary>
		// Init re-upload student data timer
		// </summary>
		private void InitReUploadStudentDataTimer()
		{
			// Same null guard. The timer is rebuilt only after StopReUploadStudentDataProcess has
			// cleared the field.
			if (_reUploadStudentDataTimer != null)
			{
				return;
			}

			// 53 seconds
			_reUploadStudentDataTimer = new DispatcherTimer(DispatcherPriority.Background)
				{ Interval = TimeSpan.FromSeconds(53) };
			_reUploadStudentDataTimer.Tick += ReUpLoadStudentDataTimer_OnTick;
		}

		// <summary>
		// Init check embargo timer
		// </summary>
		private void InitCheckEmbargoTimer()
		{
			// Same null guard. The timer is rebuilt only after StopCheckEmbargo has cleared the
			// field.
			if (_checkEmbargoTimer != null)
			{
				return;
			}

			// 37 seconds
			_checkEmbargoTimer = new DispatcherTimer(DispatcherPriority.Background)
				{ Interval = TimeSpan.FromSeconds(37) };
			_checkEmbargoTimer.Tick += CheckEmbargoTimer_OnTick;
		}

		// <summary>
		// Sync live sync data
		// </summary>
		public async Task SyncData(bool needDownloadWarmData = false, bool needDownloadColdData = false)
		{
			// Stop when database has not been renewed yet
			if (App.MainWindow.EnrolmentViewModel == null)
			{
				// Runs one sync cycle for the timer, LoadData and RefreshPage. It first verifies
				// the live-sync server when something looks off, then asks the view model whether
				// there is data. Next it handles an admin-requested database reset. Only then does
				// it process data, with the refresh button disabled and spinning.
				return;
			}

			try
			{
				// Check live server status
				var isConnected = false;

				// The server check runs only when a sync is already flagged as running, the last
				// strength was Disconnected, or any live-sync URL, key or secret is blank. In the
				// normal connected case it is skipped. When the check fails, the method returns
				// before any sync.
				if (Session.IsSyncing ||
					App.MainWindow.EnrolmentViewModel.ServerConnectionStrength == ServerConnectionStrength.Disconnected ||
					Session.SchoolLiveSyncApiUrl.IsNullOrWhiteSpace() ||
					Session.LiveSyncApiKey.IsNullOrWhiteSpace() ||
					Session.LiveSyncApiSecret.IsNullOrWhiteSpace())
				{
					await Task.Run(() => isConnected = App.MainWindow.EnrolmentViewModel.CheckLiveServerStatus());

					if (App.MainWindow.EnrolmentViewModel != null)
					{
						App.MainWindow.UpdateServerIndicatorStatus(App.MainWindow.EnrolmentViewModel.ServerConnectionStrength);
					}

					if (!isConnected)
					{
						return;
					}
				}

				// Sync data
				var hasSyncData = false;

				// When Session.HasInitialSyncRun is true, this cycle only clears it and skips
				// CheckSyncStatus. hasSyncData then stays false and no data is processed; the next
				// cycle checks normally. The warm and cold flags reach the view model only through
				// CheckSyncStatus.
				if (!Session.HasInitialSyncRun)
				{
					await Task.Run(() => { hasSyncData = App.MainWindow.EnrolmentViewModel.CheckSyncStatus(needDownloadWarmData, needDownloadColdData); });
				}
				else
				{
					Session.HasInitialSyncRun = false;
				}

				// Refresh database 
				if (App.MainWindow.EnrolmentViewModel != null && App.MainWindow.EnrolmentViewModel.NeedResetDatabase)
				{
					// The reset first stops polling, then closes every open BaseDialog other than
					// the main window, then awaits StopSyncAndResetDatabase. IsForceResetDatabase
					// is true only while that reset runs.
					Log.Event("Reset database triggered by an Admin.");
					Session.IsForceResetDatabase = true;
					Session.IsSyncing = false;
					_syncTimer?.Stop();

					// Close all other windows
					var mainWindow = Application.Current.MainWindow;

					foreach (Window window in Application.Current.Windows)
					{
						if (window is BaseDialog && window != mainWindow)
						{
							window.Close();
						}
					}

					await App.MainWindow.StopSyncAndResetDatabase(isForceReset: true);
					Session.IsForceResetDatabase = false;

					Log.Event("Database reset completed.");
				}

				// Sync data process
				if (hasSyncData)
				{
					// Update polling interval
					if (_syncTimer != null)
					{
						// Example: a LiveSyncPollingInterval of 10 switches polling from every 30
						// seconds to every 10.
						_syncTimer.Interval = TimeSpan.FromSeconds(Session.LiveSyncPollingInterval);
					}

					// Start syncing
					Dispatcher.Invoke(() =>
					{
						// Dispatcher.Invoke keeps the button and animation changes on the UI
						// thread.
						App.MainWindow.BtnRefresh.Disable();
						AnimateSyncUI(true);
					});

					if (App.MainWindow?.EnrolmentViewModel == null)
					{
						return;
					}

					// Process data
					await Task.Run(() =>
					{
						if (App.MainWindow.EnrolmentViewModel != null)
						{
							// The sync and the status data reload run together on a thread-pool
							// thread. The grid counters are updated only after both finish.
							App.MainWindow.EnrolmentViewModel.SyncData();
							App.MainWindow.EnrolmentViewModel.ReloadEnrolmentStatusData(false);
						}
					});

					// Completed syncing
					Dispatcher.Invoke(() =>
					{
						AnimateSyncUI(false);
						App.MainWindow.BtnRefresh.Enable();
						UpdateTotalStudents();
					});

					// Finish syncing data
					Session.IsSyncing = false;
				}
			}
			catch (Exception ex)
			{
				Log.Event("Cannot sync data", ex, LogLevel.Error);
			}
			finally
			{
				// Update server connection status
				if (App.MainWindow?.EnrolmentViewModel != null)
				{
					// The finally block runs on every path, including the early returns. So when a
					// view model exists, the server indicator shows the latest connection
					// strength.
					App.MainWindow.UpdateServerIndicatorStatus(App.MainWindow.EnrolmentViewModel.ServerConnectionStrength);
				}
			}

			// Reached only when the try block runs to its end or an exception is caught. The early
			// returns above leave Session.IsSyncing as it was.
			Session.IsSyncing = false;
		}

		// <summary>
		// Check student status
		// </summary>
		public async Task CheckStudentStatus()
		{
			// If the view model is null, the null-forgiving access throws inside Task.Run. The
			// await rethrows it and it is logged like any other failure.
			try
			{
				await Task.Run(() =>
				{
					App.MainWindow.EnrolmentViewModel!.CheckStudentStatus();
				});
			}
			catch (Exception ex)
			{
				Log.Event("Cannot check student status", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Update total students
		// </summary>
		private void UpdateTotalStudents()
		{
			// Sets the total counter from the grid of the list control that matches the checked
			// status, by comparing the type's description with each control's Tag. Unlike
			// FilterEnrolmentStatuses, it counts GrdvStudents.Items rather than the view-model
			// collection. With no checked status, or no Tag match, the counter is left as it is.
			if (App.MainWindow.EnrolmentViewModel?.EnrolmentStatuses == null)
			{
				return;
			}

			// Check current selected enrolment status
			var currentEnrolmentStatus = App.MainWindow.EnrolmentViewModel.EnrolmentStatuses.FirstOrDefault(s => s.IsChecked);

			if (currentEnrolmentStatus == null)
			{
				return;
			}

			if (currentEnrolmentStatus.Type.GetDescription() == SlcAllStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcAllStudents.GrdvStudents.Items.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcPendingStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcPendingStudents.GrdvStudents.Items.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcDetailsToBeCheckedStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcDetailsToBeCheckedStudents.GrdvStudents.Items.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcReadyToEnrolStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcReadyToEnrolStudents.GrdvStudents.Items.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcEnrolledStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcEnrolledStudents.GrdvStudents.Items.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcEnrolmentWaitingStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcEnrolmentWaitingStudents.GrdvStudents.Items.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcEnrolmentDeclinedStudents.Tag?.ToString())
			{
				TxblTotalItems.Text = SlcEnrolmentDeclinedStudents.GrdvStudents.Items.Count.ToString();
			}
		}

		// <summary>
		// Re-calculate student data
		// </summary>
		public async Task RecalculateStudentData()
		{
			// StopRecalculateStudentDataProcess shares and also clears this Session flag. Whether
			// anything was recalculated or an exception occurred, the flag ends false.
			try
			{
				// Prevent multiple threads from running this event
				if (Session.IsRecalculatingStudentData || App.MainWindow?.EnrolmentViewModel == null)
				{
					return;
				}

				var hasStudentNeedRecalculateData = false;

				await Task.Run(() => hasStudentNeedRecalculateData =
					App.MainWindow.EnrolmentViewModel.CheckNeedRecalculateStudentDataStatus());

				// With nothing flagged the check still claimed the flag; the reset after the catch releases it.
				if (hasStudentNeedRecalculateData)
				{
					await Task.Run(() => { App.MainWindow.EnrolmentViewModel.RecalculateStudentData(); });
				}

				Session.IsRecalculatingStudentData = false;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot recalculate student data", ex, LogLevel.Error);
			}

			// Always finish processing
			Session.IsRecalculatingStudentData = false;
		}

		// <summary>
		// Re-download cold student data
		// </summary>
		public async Task ReDownloadColdData()
		{
			// Downloads nothing itself. When the view model reports that cold data is due, it only
			// calls SetDownloadColdDataFlags. Unlike the recalculation and re-upload tasks, it
			// uses no Session flag.
			try
			{
				if (App.MainWindow?.EnrolmentViewModel == null)
				{
					return;
				}

				var needReDownloadColdData = false;

				await Task.Run(() =>
					needReDownloadColdData = App.MainWindow.EnrolmentViewModel.CheckNeedReDownloadColdDataStatus());

				if (!needReDownloadColdData)
				{
					return;
				}

				await Task.Run(() => { App.MainWindow.EnrolmentViewModel.SetDownloadColdDataFlags(); });
			}
			catch (Exception ex)
			{
				Log.Event("Cannot re-download cold student data", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Re-upload student data
		// </summary>
		public async Task ReUploadStudentData()
		{
			// Follows the same pattern as RecalculateStudentData, with
			// Session.IsReUploadStudentData as the shared flag. StopReUploadStudentDataProcess
			// also clears that flag.
			try
			{
				// Prevent multiple threads from running this event
				if (Session.IsReUploadStudentData || App.MainWindow.EnrolmentViewModel == null)
				{
					return;
				}

				var hasStudentNeedReUploadData = false;

				await Task.Run(() =>
					hasStudentNeedReUploadData = App.MainWindow.EnrolmentViewModel.CheckNeedReUploadStudentDataStatus());

				// With nothing flagged the check still claimed the flag; the reset after the catch releases it.
				if (hasStudentNeedReUploadData)
				{
					await Task.Run(() => { App.MainWindow.EnrolmentViewModel.ReUploadStudentData(); });
				}

				Session.IsReUploadStudentData = false;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot ReUpload student data", ex, LogLevel.Error);
			}

			// Always finish processing
			Session.IsReUploadStudentData = false;
		}

		// <summary>
		// Sync button animation
		// </summary>
		private void AnimateSyncUI(bool isAnimating)
		{
			// Spins the first Grid inside the main window's refresh button while a sync runs. If
			// the grid's transform is already animated, that same transform is reused, so stopping
			// removes the running animation. If that animated transform is not a RotateTransform,
			// nothing is done.
			var grid = VisualTreeHelpers.FindVisualChild<Grid>(App.MainWindow.BtnRefresh);

			if (grid == null)
			{
				return;
			}

			var rotateTransform = new RotateTransform();

			if (grid.RenderTransform.HasAnimatedProperties)
			{
				rotateTransform = grid.RenderTransform as RotateTransform;

				if (rotateTransform == null)
				{
					return;
				}
			}

			if (!isAnimating)
			{
				// Passing null removes the animation, so Angle falls back to its base value of 0
				// and the icon returns upright.
				rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
				return;
			}

			// Centring the origin makes the grid spin around its middle rather than its top-left
			// corner.
			grid.RenderTransformOrigin = new Point(0.5, 0.5);
			grid.RenderTransform = rotateTransform;

			// One full turn every two seconds, repeated until a call with false removes it.
			var doubleAnimation = new DoubleAnimation
			{
				From = 0,
				To = 360,
				Duration = new Duration(TimeSpan.FromSeconds(2)),
				RepeatBehavior = RepeatBehavior.Forever
			};

			rotateTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
		}

		// <summary>
		// Stop all timers
		// </summary>
		public void StopAllTimers()
		{
			// Stops the six periodic timers and leaves the one-shot loading timer alone. Each Stop
			// method unhooks its handler and nulls its field, so the matching Init can build a
			// fresh timer later.
			StopSyncProcess();
			StopCheckingStudentStatus();
			StopCheckEmbargo();
			StopRecalculateStudentDataProcess();
			StopReDownloadColdDataProcess();
			StopReUploadStudentDataProcess();
		}

		// <summary>
		// Stop sync timer
		// </summary>
		public void StopSyncProcess()
		{
			if (_syncTimer == null)
			{
				return;
			}

			try
			{
				_syncTimer.Stop();
				_syncTimer.Tick -= SyncTimer_OnTick;
				_syncTimer = null;
				// Clearing the flag means the next cycle after a restart does not see a sync still
				// marked as running.
				Session.IsSyncing = false;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot stop sync process", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Stop student status timer
		// </summary>
		public void StopCheckingStudentStatus()
		{
			if (_studentStatusTimer == null)
			{
				return;
			}

			try
			{
				_studentStatusTimer.Stop();
				_studentStatusTimer.Tick -= StudentStatusTimer_OnTick;
				_studentStatusTimer = null;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot stop checking student status process", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Stop check embargo timer
		// </summary>
		public void StopCheckEmbargo()
		{
			try
			{
				// Stops only the timer. Any open embargo dialog and _embargoWarningDialog are left
				// as they are.
				if (_checkEmbargoTimer == null)
				{
					return;
				}

				_checkEmbargoTimer.Stop();
				_checkEmbargoTimer.Tick -= CheckEmbargoTimer_OnTick;
				_checkEmbargoTimer = null;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot stop checking embargo process", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Stop re-calculate student data timer
		// </summary>
		public void StopRecalculateStudentDataProcess()
		{
			try
			{
				if (_recalculateStudentDataTimer == null)
				{
					return;
				}

				_recalculateStudentDataTimer.Stop();
				_recalculateStudentDataTimer.Tick -= RecalculateStudentDataTimer_OnTick;
				_recalculateStudentDataTimer = null;
				// Also releases the Session flag, in case the timer stops while a recalculation
				// had claimed it.
				Session.IsRecalculatingStudentData = false;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot stop recalculating student data process", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Stop re-download student data timer
		// </summary>
		public void StopReDownloadColdDataProcess()
		{
			try
			{
				if (_reDownloadColdDataTimer == null)
				{
					return;
				}

				// There is no Session flag to clear for this task.
				_reDownloadColdDataTimer.Stop();
				_reDownloadColdDataTimer.Tick -= ReDownloadColdDataTimer_OnTick;
				_reDownloadColdDataTimer = null;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot stop re-downloading cold data process", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Stop re-upload student data timer
		// </summary>
		public void StopReUploadStudentDataProcess()
		{
			try
			{
				if (_reUploadStudentDataTimer == null)
				{
					return;
				}

				_reUploadStudentDataTimer.Stop();
				_reUploadStudentDataTimer.Tick -= ReUpLoadStudentDataTimer_OnTick;
				_reUploadStudentDataTimer = null;
				// Also releases Session.IsReUploadStudentData, as
				// StopRecalculateStudentDataProcess does for its flag.
				Session.IsReUploadStudentData = false;
			}
			catch (Exception ex)
			{
				Log.Event("Cannot stop ReUploading student data process", ex, LogLevel.Error);
			}
		}

		// <summary>
		// Refresh page
		// </summary>
		public async Task<bool> RefreshPage(bool needDownloadColdData = false)
		{
			// Check server
			BdrOverlay.Show();

			// The Pelvania server is checked only when cold data is requested.
			if (needDownloadColdData && App.MainWindow.EnrolmentViewModel != null)
			{
				// Returns false only when cold data was requested and the server check fails. In
				// that case the unreachable-server dialog is shown, the overlays are hidden and no
				// sync runs. Otherwise it syncs and returns true.
				var isPelvaniaServerConnected = false;

				// Check Pelvania server status before download
				App.MainWindow.OvcLoading.ShowLoading("Checking Pelvania server status...");
				await ThreadHelpers.Sleep(1.Seconds());
				await Task.Run(() => isPelvaniaServerConnected =
					App.MainWindow.EnrolmentViewModel.CheckAdmissionsPlusServerStatus());

				// Cancel processing with an error message
				if (!isPelvaniaServerConnected)
				{
					new UnreachableServerWarningDialog(false).ShowModal();

					App.MainWindow.OvcLoading.ShowLoading("Pelvania server status is unreachable...");
					await ThreadHelpers.Sleep();
					
					BdrOverlay.Hide(false);
					App.MainWindow.OvcLoading.HideLoading();
					
					return false;
				}
			}

			App.MainWindow.OvcLoading.ShowLoading("Syncing data...");
			// needDownloadWarmData is always true on a refresh, while the cold flag passes through
			// from the caller.
			await SyncData(needDownloadWarmData: true, needDownloadColdData);
			await ThreadHelpers.Sleep();

			BdrOverlay.Hide(false);
			App.MainWindow.OvcLoading.HideLoading();

			return true;
		}

		// <summary>
		// Filter enrolment statuses
		// </summary>
		private void FilterEnrolmentStatuses(EnrolmentStatus currentEnrolmentStatus, bool isChecked)
		{
			// Makes one status the only checked one and shows its list control. The empty-state
			// border and total counter come from the matching view-model collection. Calls made
			// while a filter is running, or before the view model exists, return at once.
			if (_isFilteringEnrolmentStatuses || App.MainWindow.EnrolmentViewModel == null)
			{
				return;
			}

			App.MainWindow.OvcLoading.ShowLoading();
			_isFilteringEnrolmentStatuses = true;

			// Uncheck other enrolment statuses
			foreach (var enrolmentStatus in App.MainWindow.EnrolmentViewModel.EnrolmentStatuses)
			{
				// With isChecked false (an uncheck, or the call from LoadData), the chosen status
				// is checked again, so one status stays selected. Example: unchecking Pending sets
				// every other status to false and Pending back to true, leaving the Pending list
				// on screen.
				if (enrolmentStatus.Type != currentEnrolmentStatus.Type)
				{
					enrolmentStatus.IsChecked = false;
				}
				else if (!isChecked)
				{
					enrolmentStatus.IsChecked = true;
				}
			}

			// Show specific student list
			StudentListControl? studentListControl = null;

			// All seven list controls are hidden first. Afterwards the matching one is the only
			// one visible, or none if no Tag matches.
			SlcAllStudents.Hide(false);
			SlcPendingStudents.Hide(false);
			SlcDetailsToBeCheckedStudents.Hide(false);
			SlcReadyToEnrolStudents.Hide(false);
			SlcEnrolledStudents.Hide(false);
			SlcEnrolmentWaitingStudents.Hide(false);
			SlcEnrolmentDeclinedStudents.Hide(false);

			// Matching relies on each control's Tag equalling the GetDescription text of its
			// status type. The snackbar below shows the same text.
			if (currentEnrolmentStatus.Type.GetDescription() == SlcAllStudents.Tag?.ToString())
			{
				studentListControl = SlcAllStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.AllStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.AllStudents.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcPendingStudents.Tag?.ToString())
			{
				studentListControl = SlcPendingStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.PendingStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.PendingStudents.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcDetailsToBeCheckedStudents.Tag?.ToString())
			{
				studentListControl = SlcDetailsToBeCheckedStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.DetailsToBeCheckedStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.DetailsToBeCheckedStudents.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcReadyToEnrolStudents.Tag?.ToString())
			{
				studentListControl = SlcReadyToEnrolStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.ReadyToEnrolStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.ReadyToEnrolStudents.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcEnrolledStudents.Tag?.ToString())
			{
				studentListControl = SlcEnrolledStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.EnrolledStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.EnrolledStudents.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcEnrolmentWaitingStudents.Tag?.ToString())
			{
				studentListControl = SlcEnrolmentWaitingStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.EnrolmentWaitingStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.EnrolmentWaitingStudents.Count.ToString();
			}
			else if (currentEnrolmentStatus.Type.GetDescription() == SlcEnrolmentDeclinedStudents.Tag?.ToString())
			{
				studentListControl = SlcEnrolmentDeclinedStudents;
				BdrStudentsNotFound.Visibility = App.MainWindow.EnrolmentViewModel.EnrolmentDeclinedStudents.IsEmpty().ToVisibility(false);
				TxblTotalItems.Text = App.MainWindow.EnrolmentViewModel.EnrolmentDeclinedStudents.Count.ToString();
			}

			// Refresh with re-binding them again
			studentListControl?.ResetStatus();

			// ResetStatus runs while the control is still hidden, and Show follows it.
			if (studentListControl != null)
			{
				studentListControl.Show();
			}

			// The flag is cleared before the snackbar and overlay calls, so only the checkbox loop
			// and control switching above are guarded.
			_isFilteringEnrolmentStatuses = false;

			// Show snackbar notification
			SnbEnrolment.ShowMessage("Switch to " + currentEnrolmentStatus.Type.GetDescription() + " status");
			App.MainWindow.OvcLoading.HideLoading();
		}

		public EnrolmentPage()
		{
			// Only builds the XAML and puts up the dark loading overlay. Data loading waits for
			// the loading timer that Loaded starts.
			InitializeComponent();

			Log.Event("Initialized");

			// Show initial screen
			// Initialize loading display when opening or reloading student data to show users the progress
			App.MainWindow.OvcLoading.SwitchMode(LoadingMode.MessageDark);
			App.MainWindow.OvcLoading.ShowLoading();
		}

		private void EnrolmentPage_OnLoaded(object sender, RoutedEventArgs e)
		{
			// A page that has already loaded its data does not load it again when it is loaded
			// again; only the periodic timers are recreated and started.
			if (_isDataLoaded)
			{
				InitSyncTimer();
				_syncTimer!.Start();
				InitStudentStatusTimer();
				_studentStatusTimer!.Start();
				InitRecalculateStudentDataTimer();
				_recalculateStudentDataTimer!.Start();
				InitReDownloadColdDataTimer();
				_reDownloadColdDataTimer!.Start();
				InitReUploadStudentDataTimer();
				_reUploadStudentDataTimer!.Start();
				InitCheckEmbargoTimer();
				_checkEmbargoTimer!.Start();
				return;
			}

			// First load: InitTimers starts the one-second loading timer, whose first tick runs
			// LoadData.
			Log.Event("Loaded");

			// Call initialize method
			InitTimers();
		}

		private void EnrolmentPage_OnUnloaded(object sender, RoutedEventArgs e)
		{
			// The Stop methods set timers to null, which is what lets a later Loaded recreate
			// them. The snackbar is then untracked through SnackbarHelpers.
			Log.Event("Unloaded");

			// Stop all timers
			StopAllTimers();

			// Release snackbar timer
			SnackbarHelpers.Untrack(SnbEnrolment);
		}

		private async void BtnAddNewStudent_OnClick(object sender, RoutedEventArgs e)
		{
			// Needs a view model and Session.CurrentApplicationForm. Without a form, an error
			// snackbar is shown and no dialog opens.
			Log.Event("Button AddNewStudent is OnClick");

			if (App.MainWindow.EnrolmentViewModel == null)
			{
				return;
			}

			// Check Application Form
			if (Session.CurrentApplicationForm == null)
			{
				SnbEnrolment.ShowMessage("Please select an application form before adding new student",
					MessageType.Error);
				return;
			}

			var addNewStudentDialog = new AddNewStudentDialog();
			addNewStudentDialog.ShowModal();

			// Stop when the dialog was cancelled
			if (!addNewStudentDialog.GetResult().ToBoolean())
			{
				return;
			}

			var newStudent = addNewStudentDialog.GetStudent();

			// Add the new student to AllStudents & PendingStudents lists
			App.MainWindow.EnrolmentViewModel.AllStudents.Insert(0, newStudent);
			// The new student goes to the top of the All and Pending lists only. The status data
			// is then reloaded so the counts include it.
			App.MainWindow.EnrolmentViewModel.PendingStudents.Insert(0, newStudent);

			App.MainWindow.EnrolmentViewModel.ReloadEnrolmentStatusData(false);

			SnbEnrolment.ShowMessage("Saved student " + newStudent.FullName + " successfully.");

			// Make sure the student status timer is running
			InitStudentStatusTimer();

			// Open new enrollment process when the user has clicked on Continue button
			if (addNewStudentDialog.NeedOpenEnrollmentProcess)
			{
				// The status data is reloaded on a thread-pool thread. Dispatcher.Invoke then
				// hands OpenEnrollmentProcess back to the UI thread, where WPF dialogs must be
				// created.
				await Task.Run(() =>
				{
					// Reload view model again to include recent adding data
					App.MainWindow.EnrolmentViewModel.ReloadEnrolmentStatusData(false);

					// Open enrollment process on the UI thread
					Dispatcher.Invoke(() => OpenEnrollmentProcess(newStudent));
				});
			}
		}

		// <summary>
		// Stop loading timer and load data
		// </summary>
		private async void LoadingTimer_OnTick(object? sender, EventArgs e)
		{
			// LoadData runs only from the first tick, because the timer is stopped and dropped
			// before loading starts. If stopping throws, the error is logged and InitTimers builds
			// all timers again, including a new loading timer, and LoadData still runs.
			try
			{
				_loadingTimer?.Stop();
				_loadingTimer = null;
			}
			catch (Exception ex)
			{
				Log.Event("Loading timer crashed. Try to initialize again", ex, LogLevel.Error);
				
				InitTimers();
			}

			await LoadData();
		}

		// <summary>
		// Sync live sync data
		// </summary>
		private async void SyncTimer_OnTick(object? sender, EventArgs e)
		{
			// The timer handlers below are async void wrappers that only await their task method.
			// Each of those methods wraps its work in try/catch and logs failures.
			await SyncData();
		}

		// <summary>
		// Check and sync student status
		// </summary>
		private async void StudentStatusTimer_OnTick(object? sender, EventArgs e)
		{
			await CheckStudentStatus();
		}

		// <summary>
		// Check and re-calculate student data
		// </summary>
		private async void RecalculateStudentDataTimer_OnTick(object? sender, EventArgs e)
		{
			await RecalculateStudentData();
		}

		// <summary>
		// Check and re-download cold data
		// </summary>
		private async void ReDownloadColdDataTimer_OnTick(object? sender, EventArgs e)
		{
			await ReDownloadColdData();
		}

		// <summary>
		// Check and show embargo dialog
		// </summary>
		private async void CheckEmbargoTimer_OnTick(object? sender, EventArgs? e)
		{
			// EventArgs is nullable here so LoadData can call this handler directly with nulls.
			await CheckEmbargo();
		}

		// <summary>
		// Check and re-upload student data
		// </summary>
		private async void ReUpLoadStudentDataTimer_OnTick(object? sender, EventArgs e)
		{
			await ReUploadStudentData();
		}

		private void ChkEnrolmentStatus_OnChecked(object sender, RoutedEventArgs e)
		{
			// Ignores senders that are not CheckBoxes, or whose DataContext is not an
			// EnrolmentStatus, and marks the event handled. Otherwise the checked status becomes
			// the only selected one.
			Log.Event("CheckBox EnrolmentStatus is OnChecked");

			var checkBox = sender as CheckBox;

			if (checkBox == null)
			{
				e.Handled = true;
				return;
			}

			if (checkBox.DataContext is not EnrolmentStatus enrolmentStatus)
			{
				e.Handled = true;
				return;
			}

			// Show specific enrolment status list
			FilterEnrolmentStatuses(enrolmentStatus, true);
		}

		private void ChkEnrolmentStatus_OnUnchecked(object sender, RoutedEventArgs e)
		{
			// Passing false makes FilterEnrolmentStatuses check this status again. Unchecking the
			// selected status therefore keeps it selected rather than leaving no list shown.
			Log.Event("CheckBox EnrolmentStatus is OnUnchecked");

			var checkBox = sender as CheckBox;

			if (checkBox == null)
			{
				e.Handled = true;
				return;
			}

			if (checkBox.DataContext is not EnrolmentStatus enrolmentStatus)
			{
				e.Handled = true;
				return;
			}

			// Show specific enrolment status list
			FilterEnrolmentStatuses(enrolmentStatus, false);
		}

		private void TxblOpenTimetableOverview_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Opens the timetable overview as a modal dialog on a left mouse press. Nothing is
			// read back from it.
			Log.Event("Txbl OpenTimetableOverview is OnClick");

			var mask = new TimetableOverviewDialog();
			mask.ShowModal();
		}
	}
}
