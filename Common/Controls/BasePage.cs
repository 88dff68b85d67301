using System.Windows.Controls;

namespace Common.Controls
{
    /// <summary>
    /// Base of the app's pages. A user control, not a Page, so a page can be hosted in any container (e.g. a Border).
    /// </summary>
    public class BasePage : UserControl
    {
    }
}
