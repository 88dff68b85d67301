// Stand-in for Telerik UI for WPF (namespace Telerik.Windows): the routed-event arguments and handler its controls raise.
using System.Windows;

namespace Telerik.Windows
{
    /// <summary>Arguments of the routed events the stand-in controls raise.</summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>Arguments with no routed event yet.</summary>
        public RadRoutedEventArgs()
        {
        }

        /// <summary>Arguments for <paramref name="routedEvent"/> raised by <paramref name="source"/>.</summary>
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    /// <summary>Handles a routed event that carries <see cref="RadRoutedEventArgs"/>.</summary>
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}
