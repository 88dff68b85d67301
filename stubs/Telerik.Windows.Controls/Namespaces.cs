// Stand-in for Telerik UI for WPF: namespaces that program files import (or alias) but take nothing from; each holds one
// internal type so that the using lines compile.
namespace Telerik.Windows.Controls.TreeListView
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Telerik.Windows.Controls.ScheduleView
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Telerik.Windows.Controls.TabView
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Telerik.Windows.Controls.Notification
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Telerik.Windows.Controls.GridView.Commands
{
    internal static class NamespaceAnchor
    {
    }
}
