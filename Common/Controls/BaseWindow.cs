using System;
using System.Windows;
using Common.Shared;

namespace Common.Controls
{
    /// <summary>
    /// Base of the app's windows: each open window is kept in <see cref="SharedObjects.WindowLayers"/>, so dialogs
    /// find the window on top to open over.
    /// </summary>
    public class BaseWindow : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (!SharedObjects.WindowLayers.Contains(this))
            {
                SharedObjects.WindowLayers.Add(this);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            SharedObjects.WindowLayers.Remove(this);
            base.OnClosed(e);
        }
    }
}
