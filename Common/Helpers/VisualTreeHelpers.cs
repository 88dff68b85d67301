using System.Windows;
using Common.Extensions;

namespace Common.Helpers
{
    /// <summary>
    /// Searches of the visual tree, called as plain static methods.
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/> whose Tag is <paramref name="tag"/>, or null.
        /// </summary>
        public static T FindParentByTag<T>(DependencyObject element, string tag) where T : FrameworkElement
        {
            return element.FindParentByTag<T>(tag);
        }

        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/>, or null.
        /// </summary>
        public static T FindParentByType<T>(DependencyObject element) where T : DependencyObject
        {
            return element.FindParentByType<T>();
        }

        /// <summary>
        /// The first descendant of type <typeparamref name="T"/>, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            return element.FindChildByType<T>();
        }
    }
}
