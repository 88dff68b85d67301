using System.Windows.Controls;

namespace Common.Controls
{
    /// <summary>
    /// Base of the app's user controls.
    /// </summary>
    public class BaseControl : UserControl
    {
    }
}
