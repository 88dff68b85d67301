/*
 * Keeps Session.ActiveSnackbars in line with which MaterialDesign snackbars are showing, by
 * handling each snackbar's IsActiveChanged event. A snackbar is subscribed by calling Track, or by
 * setting the IsTracking attached property. That property's change callback creates a helper
 * instance holding the snackbar and subscribes its handler. Untrack and the handlers only add or
 * remove list entries and never unsubscribe.
 */
using Common.Extensions;
using MaterialDesignThemes.Wpf;
using System.Windows;

namespace AdmissionsPlus.Helpers
{
    public class SnackbarHelpers
    {
        /// <summary>
        /// Any change of the value, including back to false, runs OnIsTrackingChanged, so each
        /// change adds one more subscription.
        /// </summary>
        public static readonly DependencyProperty IsTrackingProperty = DependencyProperty.RegisterAttached(
            "IsTracking",
            typeof(bool),
            typeof(SnackbarHelpers),
            new PropertyMetadata(false, OnIsTrackingChanged));

        public static bool GetIsTracking(Snackbar snackbar)
        {
            return (bool)snackbar.GetValue(IsTrackingProperty);
        }

        public static void SetIsTracking(Snackbar snackbar, bool value)
        {
            snackbar.SetValue(IsTrackingProperty, value);
        }

        public static void Track(Snackbar snackbar)
        {
            try
            {
                if (snackbar == null)
                {
                    return;
                }

                // Stores the list back after passing it through the Initialize extension, before
                // the handler is subscribed.
                Session.ActiveSnackbars = Session.ActiveSnackbars.Initialize();
                snackbar.IsActiveChanged += (sender, args) =>
                {
                    if ((sender as Snackbar) == null)
                    {
                        return;
                    }

                    var s = (Snackbar)sender;
                    // Activation adds the snackbar and deactivation removes it. The Contains
                    // checks stop repeated subscriptions from duplicating list entries.
                    if (args.NewValue)
                    {
                        if (!Session.ActiveSnackbars.Contains(s))
                        {
                            Session.ActiveSnackbars.Add(s);
                            return;
                        }
                    }
                    else
                    {
                        if (Session.ActiveSnackbars.Contains(s))
                        {
                            Session.ActiveSnackbars.Remove(s);
                        }
                    }
                };
            }
            catch (System.Exception ex)
            {
                Common.Log.Event($"Cannot track snackbar", ex);
            }
        }

        public static void Untrack(Snackbar snackbar)
        {
            try
            {
                if (snackbar == null)
                {
                    return;
                }

                // Only the list entry goes; the IsActiveChanged handlers stay subscribed, so a
                // later activation lists the snackbar again.
                if (Session.ActiveSnackbars.Contains(snackbar))
                {
                    Session.ActiveSnackbars.Remove(snackbar);
                }
            }
            catch (System.Exception ex)
            {
                Common.Log.Event($"Cannot untrack snackbar", ex);
            }
        }

        private static void OnIsTrackingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = new SnackbarHelpers((d as Snackbar)); // Do not wrap this line of code with try catch to make sure we know if this code is broken after refactoring
            // The new instance stays reachable through the event delegate that Attach adds, so
            // nothing else needs to hold it.
            view.Attach();
        }

        public SnackbarHelpers(Snackbar snackbar)
        {
            _snackbar = snackbar;
        }

        private void Attach()
        {
            _snackbar.IsActiveChanged += Snackbar_OnIsActiveChanged;
        }

        /// <summary>
        /// Same add and remove rules as the Track handler; a null ActiveSnackbars throws here and
        /// is logged.
        /// </summary>
        private void Snackbar_OnIsActiveChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            try
            {
                if ((sender as Snackbar) == null)
                {
                    return;
                }

                var snackbar = (Snackbar)sender;
                if (e.NewValue)
                {
                    if (!Session.ActiveSnackbars.Contains(snackbar))
                    {
                        Session.ActiveSnackbars.Add(snackbar);
                    }

                    return;
                }

                if (Session.ActiveSnackbars.Contains(snackbar))
                {
                    Session.ActiveSnackbars.Remove(snackbar);
                }
            }
            catch (System.Exception ex)
            {
                Common.Log.Event($"Cannot track snackbar", ex);
            }
        }

        /// <summary>
        /// Set once in the constructor and dereferenced by Attach, so an IsTracking owner that is
        /// not a Snackbar fails there.
        /// </summary>
        private readonly Snackbar _snackbar;
    }
}
