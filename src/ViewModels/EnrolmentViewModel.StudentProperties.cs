namespace AdmissionsPlus.ViewModels
{
	#region

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using AdmissionsPlus.Helpers;
	using AdmissionsPlus.Models.Databases;
	using AdmissionsPlus.Models.LiveSync;
	using Common;
	using Common.Extensions;
	using Common.ViewModels;

	#endregion

	/// <summary>
	///   Just a precise ViewModel to parse the data received from the server.
	/// </summary>
	public partial class EnrolmentViewModel : BaseViewModel
	{
		#region Methods

		/// <summary>
		///   Downloads the updated student property data from the server.
		/// </summary>
		/// <returns> A list of @LiveStudentProperty. </returns>
		public List<LiveStudentProperty> DownloadStudentPropertyData()
		{
			// Return empty list if the app is not syncing
			if (!Session.IsSyncing)
			{
				// No request is sent while syncing is off. The empty result makes the matching
				// sync method a no-op.
				return new List<LiveStudentProperty>();
			}

			// Default total pages is 1
			var totalPages = 1;

			// The list of updated live student properties
			var updatedLiveStudentProperties = new List<LiveStudentProperty>();

			// The list of updated live student properties which is being downloaded
			var downloadingLiveStudentProperties = new List<LiveStudentProperty>();

			// Default page is 1
			var currentPage = 1;

			// Task.Run(...).Result blocks this thread until the request finishes. A fault in the
			// request is rethrown here, wrapped in an AggregateException, and handled by the catch
			// below.
			try
			{
				// Each pass counts toward totalPages, which is replaced by the server's TotalPages
				// after every good page. A page that fails ends the download with an empty list,
				// so a partial result is never returned.
				// For example, with TotalPages 3 and no failures, passes 0, 1 and 2 fetch pages 1,
				// 2 and 3.
				for (var index = 0; index < totalPages; index++)
				{
					// Return empty list if the app is not syncing
					if (!Session.IsSyncing)
					{
						// Cancelling part way drops every page fetched so far. The empty result
						// then makes SyncStudentPropertyData return early, so the local table is
						// left as it was.
						return new List<LiveStudentProperty>();
					}

					// If a later reply reports fewer pages than have already been fetched, the
					// remaining passes skip the request instead of asking for pages beyond the new
					// total.
					if (currentPage > totalPages)
					{
						continue;
					}

					// Query parameters
					var queryParams = new
					{
						api_key = Session.LiveSyncApiKey,
						api_secret = Session.LiveSyncApiSecret,
						page = currentPage,
						per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
					};

					// Call the API
					var liveStudentProperties = Task.Run(() => ApiExtensions.Get<LiveStudentProperties>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_PROPERTIES, queryParams)).Result.Item1;


					// If server replies error
					if (liveStudentProperties == null)
					{
						// A failed page is logged and the pages already downloaded are dropped,
						// so the local table is left as it was.
						Log.Event(
							"Something went wrong with the API",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LiveStudentProperty>();
					}

					// Server replies success, but the query has no result
					else if (liveStudentProperties.UpdatedStudentProperties == null)
					{
						Log.Event(
							"Something went wrong with the API - The system can not parse the data",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LiveStudentProperty>();
					}

					// Server replies success, the query has result
					else
					{
						// Update live student properties
						downloadingLiveStudentProperties = downloadingLiveStudentProperties
														   .Concat(liveStudentProperties.UpdatedStudentProperties
																						.ToList())
														   .ToList();

						// Update total pages
						totalPages = liveStudentProperties.TotalPages;

						// Go to the next page
						currentPage++;
					}
				}

				// Update the data
				updatedLiveStudentProperties.AddRange(downloadingLiveStudentProperties);
			}
			catch (Exception exception)
			{
				// ErrorMessage is set only when the download throws, not when a page is logged as
				// failed.
				this.ErrorMessage = "Cannot download live student property data";

				Log.Event(
					this.ErrorMessage,
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);

				// A thrown error discards the pages gathered so far, which leaves the local table
				// untouched.
				return new List<LiveStudentProperty>();
			}

			// Every page was fetched at this point. The sync step then replaces the whole local
			// table with this list.
			return updatedLiveStudentProperties;
		}


		/// <summary>
		///   Synchronises the student property data to back end database.
		/// </summary>
		/// <param name="updatedLiveStudentProperties"> The list of updated live student properties. </param>
		public void SyncStudentPropertyData(List<LiveStudentProperty> updatedLiveStudentProperties)
		{
			// Return if the received list is empty or the app is not syncing
			if (updatedLiveStudentProperties.IsEmpty() || !Session.IsSyncing)
			{
				// An empty list never clears the table. That means a cancelled or failed download,
				// or a server with no rows, keeps the existing local records.
				return;
			}

			// The old rows are removed and the new rows added in one context, and nothing reaches
			// the database until SaveChanges. If that call fails, the old rows stay in place.
			try
			{
				// Connect to the data context
				using (var dbContext = new DbContext())
				{
					// Get all existing records from the back end database
					var backendStudentProperties = dbContext.Set<StudentProperty>()
															.ToList();

					// Parse the live data list to the dedicated database data class and make adjustments if needed
					var studentProperties = updatedLiveStudentProperties
											.Select(updatedLiveStudentProperty => new StudentProperty
																				   {
																					   AdmissionsPlusId =
																						   updatedLiveStudentProperty
																							   .AdmissionsPlusStudentPropertyId,
																					   Value = updatedLiveStudentProperty
																						   .Value,
																					   AdmissionsPlusPropertyId =
																						   updatedLiveStudentProperty
																							   .AdmissionsPlusPropertyId,
																					   AdmissionsPlusModelId =
																						   updatedLiveStudentProperty
																							   .AdmissionsPlusModelId,
																					   Model = updatedLiveStudentProperty.Model
																				   });

					// Remove the old records from the back end database
					dbContext.Set<StudentProperty>()
							 .RemoveRange(backendStudentProperties);

					// Add the new records to the back end database
					dbContext.Set<StudentProperty>()
							 .AddRange(studentProperties);

					// Returning here disposes the context with the pending removals and additions
					// unsaved, so a cancellation at this point changes nothing on disk. The Select
					// above is enumerated when AddRange runs, so the mapping has already happened
					// by now.
					if (!Session.IsSyncing)
					{
						return;
					}

					// Save the change to the back end database
					dbContext.SaveChanges();
				}
			}
			catch (Exception exception)
			{
				// Errors are logged and swallowed, and ErrorMessage is not set, so the caller
				// cannot tell whether the table was replaced.
				Log.Event(
					"Cannot update live student property data back to the local database",
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);
			}
		}


		/// <summary>
		///   Downloads the updated property file data from the server.
		/// </summary>
		/// <returns> A list of @LivePropertyFile. </returns>
		public List<LivePropertyFile> DownloadPropertyFileData()
		{
			// Return empty list if the app is not syncing
			if (!Session.IsSyncing)
			{
				return new List<LivePropertyFile>();
			}

			// Default total pages is 1
			var totalPages = 1;

			// The list of updated live property files
			var updatedLivePropertyFiles = new List<LivePropertyFile>();

			// The list of updated live property files which is being downloaded
			var downloadingLivePropertyFiles = new List<LivePropertyFile>();

			// Default page is 1
			var currentPage = 1;

			try
			{
				// This uses the same paging rule as the student property download. A failed page
				// ends the download with an empty list.
				for (var index = 0; index < totalPages; index++)
				{
					// Return empty list if the app is not syncing
					if (!Session.IsSyncing)
					{
						// Partial pages are dropped on cancel. The empty list leaves the local
						// property file table untouched.
						return new List<LivePropertyFile>();
					}

					// This skips requests when the server's reported page count drops below the
					// next page number.
					if (currentPage > totalPages)
					{
						continue;
					}

					// Query parameters
					var queryParams = new
					{
						api_key = Session.LiveSyncApiKey,
						api_secret = Session.LiveSyncApiSecret,
						page = currentPage,
						per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
					};

					// Call the API
					var livePropertyFiles = Task.Run(() => ApiExtensions.Get<LivePropertyFiles>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_PROPERTY_FILES, queryParams)).Result.Item1;


					// If server replies error
					if (livePropertyFiles == null)
					{
						Log.Event(
							"Something went wrong with the API",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LivePropertyFile>();
					}

					// Server replies success, but the query has no result
					else if (livePropertyFiles.UpdatedPropertyFiles == null)
					{
						Log.Event(
							"Something went wrong with the API - The system can not parse the data",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LivePropertyFile>();
					}

					// Server replies success, the query has result
					else
					{
						// Update live student property files
						downloadingLivePropertyFiles = downloadingLivePropertyFiles
													   .Concat(livePropertyFiles.UpdatedPropertyFiles.ToList())
													   .ToList();

						// Update total pages
						totalPages = livePropertyFiles.TotalPages;

						// Go to the next page
						currentPage++;
					}
				}

				// Update the data
				updatedLivePropertyFiles.AddRange(downloadingLivePropertyFiles);
			}
			catch (Exception exception)
			{
				this.ErrorMessage = "Cannot download live property file data";

				Log.Event(
					this.ErrorMessage,
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);

				// A thrown error discards all pages gathered so far.
				return new List<LivePropertyFile>();
			}

			return updatedLivePropertyFiles;
		}


		/// <summary>
		///   Synchronises the property file data to back end database.
		/// </summary>
		/// <param name="updatedLivePropertyFiles"> The updated live property files. </param>
		public void SyncPropertyFileData(List<LivePropertyFile> updatedLivePropertyFiles)
		{
			// Return if the received list is empty or the app is not syncing
			if (updatedLivePropertyFiles.IsEmpty() || !Session.IsSyncing)
			{
				// An empty list never clears the local property file table.
				return;
			}

			try
			{
				// Connect to the data context
				using (var dbContext = new DbContext())
				{
					// Get all existing records from the back end database
					var backendPropertyFiles = dbContext.Set<PropertyFile>()
														.ToList();

					// Parse the live data list to the dedicated database data class and make adjustments if needed
					var propertyFiles = updatedLivePropertyFiles
										.Select(updatedLivePropertyFile => new PropertyFile
																		   {
																			   LiveSyncPropertyFileId =
																				   updatedLivePropertyFile
																					   .LiveSyncStudentPropertyFileId,
																			   AdmissionsPlusStudentPropertyId =
																				   updatedLivePropertyFile
																					   .AdmissionsPlusStudentPropertyId,
																			   Name = updatedLivePropertyFile.Name,
																			   Type = updatedLivePropertyFile.Type,
																			   Summary = updatedLivePropertyFile.Summary,
																			   Url = updatedLivePropertyFile.Url,
																			   CreatedAt = updatedLivePropertyFile.CreatedAt,
																			   UpdatedAt = updatedLivePropertyFile.UpdatedAt
																		   });

					// Remove the old records from the back end database
					dbContext.Set<PropertyFile>()
							 .RemoveRange(backendPropertyFiles);

					// Add the new records to the back end database
					dbContext.Set<PropertyFile>()
							 .AddRange(propertyFiles);

					// Returning before SaveChanges discards both the pending removal and the
					// pending addition when the context is disposed.
					if (!Session.IsSyncing)
					{
						return;
					}

					// Save the change to the back end database
					dbContext.SaveChanges();
				}
			}
			catch (Exception exception)
			{
				Log.Event(
					"Cannot update live student property file data back to the local database",
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);
			}
		}


		/// <summary>
		///   Downloads the updated property option data from the server.
		/// </summary>
		/// <returns> A list of @LivePropertyOption. </returns>
		public List<LivePropertyOption> DownloadPropertyOptionData()
		{
			// Return empty list if the app is not syncing
			if (!Session.IsSyncing)
			{
				return new List<LivePropertyOption>();
			}

			// Default total pages is 1
			var totalPages = 1;

			// The list of updated live property options
			var updatedLivePropertyOptions = new List<LivePropertyOption>();

			// The list of updated live property options which is being downloaded
			var downloadingLivePropertyOptions = new List<LivePropertyOption>();

			// Default page is 1
			var currentPage = 1;

			try
			{
				// This uses the same paging rule as the other downloads. A failed page ends the
				// download with an empty list.
				for (var index = 0; index < totalPages; index++)
				{
					// Return empty list if the app is not syncing
					if (!Session.IsSyncing)
					{
						// Partial pages are dropped on cancel, so the property option table is
						// left as it was.
						return new List<LivePropertyOption>();
					}

					// This skips requests once the next page number exceeds the latest reported
					// page count.
					if (currentPage > totalPages)
					{
						continue;
					}

					// Query parameters
					var queryParams = new
					{
						api_key = Session.LiveSyncApiKey,
						api_secret = Session.LiveSyncApiSecret,
						page = currentPage,
						per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
					};

					// Call the API
					var livePropertyOptions = Task.Run(() => ApiExtensions.Get<LivePropertyOptions>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_PROPERTY_OPTIONS, queryParams)).Result.Item1;


					// If server replies error
					if (livePropertyOptions == null)
					{
						Log.Event(
							"Something went wrong with the API",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LivePropertyOption>();
					}

					// Server replies success, but the query has no result
					else if (livePropertyOptions.UpdatedPropertyOptions == null)
					{
						Log.Event(
							"Something went wrong with the API - The system can not parse the data",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LivePropertyOption>();
					}

					// Server replies success, the query has result
					else
					{
						// Update live property options
						downloadingLivePropertyOptions = downloadingLivePropertyOptions
														 .Concat(livePropertyOptions.UpdatedPropertyOptions
																					.ToList())
														 .ToList();

						// Update total pages
						totalPages = livePropertyOptions.TotalPages;

						// Go to the next page
						currentPage++;
					}
				}

				// Update the data
				updatedLivePropertyOptions.AddRange(downloadingLivePropertyOptions);
			}
			catch (Exception exception)
			{
				this.ErrorMessage = "Cannot download live property option data";

				Log.Event(
					this.ErrorMessage,
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);

				// A thrown error discards all pages gathered so far.
				return new List<LivePropertyOption>();
			}

			return updatedLivePropertyOptions;
		}


		/// <summary>
		///   Synchronises the property option data to back end database.
		/// </summary>
		/// <param name="updatedLivePropertyOptions"> The updated live property options. </param>
		public void SyncPropertyOptionData(List<LivePropertyOption> updatedLivePropertyOptions)
		{
			// Return if the received list is empty or the app is not syncing
			if (updatedLivePropertyOptions.IsEmpty() || !Session.IsSyncing)
			{
				// An empty list never clears the local property option table.
				return;
			}

			try
			{
				// Connect to the data context
				using (var dbContext = new DbContext())
				{
					// Get all existing records from the back end database
					var backendPropertyOptions = dbContext.Set<PropertyOption>()
														  .ToList();

					// Parse the live data list to the dedicated database data class and make adjustments if needed
					var propertyOptions = updatedLivePropertyOptions
										  .Select(updatedLivePropertyOption => new PropertyOption
																			   {
																				   AdmissionsPlusId =
																					   updatedLivePropertyOption
																						   .AdmissionsPlusPropertyOptionId,
																				   AdmissionsPlusPropertyId =
																					   updatedLivePropertyOption
																						   .AdmissionsPlusPropertyId,
																				   Label = updatedLivePropertyOption.Label,
																				   Value = updatedLivePropertyOption.Value,
																				   Description =
																					   updatedLivePropertyOption.Description,
																				   Position = updatedLivePropertyOption.Position,
																				   IsActive = updatedLivePropertyOption.IsActive
																			   });

					// Remove the old records from the back end database
					dbContext.Set<PropertyOption>()
							 .RemoveRange(backendPropertyOptions);

					// Add the new records to the back end database
					dbContext.Set<PropertyOption>()
							 .AddRange(propertyOptions);

					// Returning before SaveChanges leaves the existing property options in place.
					if (!Session.IsSyncing)
					{
						return;
					}

					// Save the change to the back end database
					dbContext.SaveChanges();
				}
			}
			catch (Exception exception)
			{
				Log.Event(
					"Cannot update live property option data back to the local database",
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);
			}
		}


		/// <summary>
		///   Downloads the updated sibling data from the server.
		/// </summary>
		/// <returns> A list of @LiveSibling. </returns>
		public List<LiveSibling> DownloadSiblingData()
		{
			// Return empty list if the app is not syncing
			if (!Session.IsSyncing)
			{
				return new List<LiveSibling>();
			}

			// Default total pages is 1
			var totalPages = 1;

			// The list of updated live siblings
			var updatedLiveSiblings = new List<LiveSibling>();

			// The list of updated live siblings which is being downloaded
			var downloadingLiveSiblings = new List<LiveSibling>();

			// Default page is 1
			var currentPage = 1;

			try
			{
				// This uses the same paging rule as the other downloads. A failed page ends the
				// download with an empty list.
				for (var index = 0; index < totalPages; index++)
				{
					// Return empty list if the app is not syncing
					if (!Session.IsSyncing)
					{
						// Partial pages are dropped on cancel, so the sibling table is left as it
						// was.
						return new List<LiveSibling>();
					}

					// This skips requests once the next page number exceeds the latest reported
					// page count.
					if (currentPage > totalPages)
					{
						continue;
					}

					// Query parameters
					var queryParams = new
					{
						api_key = Session.LiveSyncApiKey,
						api_secret = Session.LiveSyncApiSecret,
						page = currentPage,
						per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
					};

					// Call the API
					var liveSiblings = Task.Run(() => ApiExtensions.Get<LiveSiblings>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SIBLINGS, queryParams)).Result.Item1;


					// If server replies error
					if (liveSiblings == null)
					{
						Log.Event(
							"Something went wrong with the API",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LiveSibling>();
					}

					// Server replies success, but the query has no result
					else if (liveSiblings.UpdatedSiblings == null)
					{
						Log.Event(
							"Something went wrong with the API - The system can not parse the data",
							Common.Shared.SharedEnums.LogLevel.ERROR);
						return new List<LiveSibling>();
					}

					// Server replies success, the query has result
					else
					{
						// Update live siblings
						downloadingLiveSiblings = downloadingLiveSiblings
												  .Concat(liveSiblings.UpdatedSiblings.ToList())
												  .ToList();

						// Update total pages
						totalPages = liveSiblings.TotalPages;

						// Go to the next page
						currentPage++;
					}
				}

				// Update the data
				updatedLiveSiblings.AddRange(downloadingLiveSiblings);
			}
			catch (Exception exception)
			{
				this.ErrorMessage = "Cannot download live sibling data";

				Log.Event(
					this.ErrorMessage,
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);

				// A thrown error discards all pages gathered so far.
				return new List<LiveSibling>();
			}

			return updatedLiveSiblings;
		}


		/// <summary>
		///   Synchronises the sibling data to back end database.
		/// </summary>
		/// <param name="updatedLiveSiblings"> The updated live siblings. </param>
		public void SyncSiblingData(List<LiveSibling> updatedLiveSiblings)
		{
			// Return if the received list is empty or the app is not syncing
			if (updatedLiveSiblings.IsEmpty() || !Session.IsSyncing)
			{
				// An empty list never clears the local sibling table.
				return;
			}

			try
			{
				// Connect to the data context
				using (var dbContext = new DbContext())
				{
					// Get all existing records from the back end database
					var backendSiblings = dbContext.Set<Sibling>()
												   .ToList();

					// Parse the live data list to the dedicated database data class and make adjustments if needed
					var siblings = updatedLiveSiblings
								   .Select(s => new Sibling
												{
													AdmissionsPlusId = s.AdmissionsPlusSiblingId,
													AdmissionsPlusStudentId = s.AdmissionsPlusStudentId,
													FullName = s.FullName,
													YearGroup = s.YearGroup,
													FormGroup = s.FormGroup,
													IsFormerStudent = s.IsFormerStudent,
													StartDate = s.StartDate,
													EndDate = s.EndDate,
													Relationship = s.Relationship
												});

					// Remove the old records from the back end database
					dbContext.Set<Sibling>()
							 .RemoveRange(backendSiblings);

					// Add the new records to the back end database
					dbContext.Set<Sibling>()
							 .AddRange(siblings);

					// Returning before SaveChanges leaves the existing sibling rows in place.
					if (!Session.IsSyncing)
					{
						return;
					}

					// Save the change to the back end database
					dbContext.SaveChanges();
				}
			}
			catch (Exception exception)
			{
				Log.Event(
					"Cannot update live sibling data back to the local database",
					exception,
					Common.Shared.SharedEnums.LogLevel.ERROR);
			}
		}

		#endregion
	}
}
