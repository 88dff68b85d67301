// Stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue and the {materialDesign:MessageQueue} markup extension:
// queues messages from any thread and shows them one at a time on the snackbar(s) it is assigned to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows enqueued messages one after another, each for the message duration, on the paired <see cref="Snackbar"/>.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private sealed class Item
        {
            public object Content;
            public TimeSpan Duration;
        }

        private readonly object _lock = new object();
        private readonly List<Snackbar> _snackbars = new List<Snackbar>();
        private readonly Queue<Item> _pending = new Queue<Item>();
        private readonly TimeSpan _messageDuration;
        private Item _current;
        private Snackbar _shownOn;
        private DispatcherTimer _timer;

        public SnackbarMessageQueue() : this(TimeSpan.FromSeconds(3))
        {
        }

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            _messageDuration = messageDuration;
        }

        /// <summary>
        /// Queues <paramref name="content"/>, unless the same content is already showing or waiting;
        /// <paramref name="durationOverride"/> replaces the queue's duration. The program passes no action, and this stand-in
        /// shows no action button, so <paramref name="actionContent"/> and <paramref name="actionHandler"/> are not used.
        /// </summary>
        public void Enqueue(object content, object actionContent, Action actionHandler, TimeSpan? durationOverride = null)
        {
            Add(new Item { Content = content, Duration = durationOverride ?? _messageDuration });
        }

        internal void Pair(Snackbar snackbar)
        {
            lock (_lock)
            {
                _snackbars.Add(snackbar);
            }

            Pump();
        }

        internal void Unpair(Snackbar snackbar)
        {
            lock (_lock)
            {
                _snackbars.Remove(snackbar);
            }
        }

        private void Add(Item item)
        {
            if (item.Content == null)
            {
                return;
            }

            lock (_lock)
            {
                if (Equals(_current?.Content, item.Content) || _pending.Any(p => Equals(p.Content, item.Content)))
                {
                    return;
                }

                _pending.Enqueue(item);
            }

            Pump();
        }

        /// <summary>Asks the UI thread of the first paired snackbar to show the next message.</summary>
        private void Pump()
        {
            Dispatcher dispatcher;
            lock (_lock)
            {
                dispatcher = _snackbars.FirstOrDefault()?.Dispatcher;
            }

            dispatcher?.BeginInvoke(new Action(ShowNext));
        }

        private void ShowNext()
        {
            Item item;
            Snackbar snackbar;
            lock (_lock)
            {
                snackbar = _snackbars.FirstOrDefault(s => s.IsLoaded) ?? _snackbars.FirstOrDefault();
                if (_current != null || snackbar == null || _pending.Count == 0)
                {
                    return;
                }

                item = _current = _pending.Dequeue();
            }

            _shownOn = snackbar;
            snackbar.Message = new SnackbarMessage { Content = item.Content };
            snackbar.IsActive = true;

            _timer?.Stop();
            _timer = new DispatcherTimer(item.Duration, DispatcherPriority.Normal, (s, e) => Hide(), snackbar.Dispatcher);
        }

        private void Hide()
        {
            _timer?.Stop();
            if (_shownOn != null)
            {
                _shownOn.IsActive = false;
                _shownOn = null;
            }

            lock (_lock)
            {
                _current = null;
            }

            Pump();
        }
    }

    /// <summary>
    /// <c>{materialDesign:MessageQueue}</c>: gives a new <see cref="SnackbarMessageQueue"/>.
    /// </summary>
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }
}
