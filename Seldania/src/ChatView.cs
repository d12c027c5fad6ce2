/*
 * Shows chat messages in lstMessages from a local collection that AddMessages keeps in SentTimeUtc
 * order. OnAppearing subscribes to the view model's AddMessages and ClearMessages events and
 * OnDisappearing unsubscribes; both handlers apply their changes through the UI dispatcher.
 * Pull-to-refresh asks the view model for messages relative to the first held one and adds them
 * without jumping to the bottom. ScrollToBottom waits while the view is hidden by setting a flag
 * that OnSizeAllocated honours later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Seldania
{
    public partial class ChatView : ContentView
    {
        /// <summary>
        /// Bound to lstMessages; it outlives appear and disappear cycles and is rebound in
        /// OnAppearing.
        /// </summary>
        private ObservableCollection<ChatMessage> _items;
        public ChatView()
        {
            InitializeComponent();
            _items = new ObservableCollection<ChatMessage>();
            lstMessages.IsPullToRefreshEnabled = true;
            // A refresh can start only when none is running, because the command's can-execute
            // checks IsRefreshing.
            lstMessages.RefreshCommand = new Command(OnRefresh, () => !this.lstMessages.IsRefreshing);
        }
        public ChatViewModel ViewModel { get; set; }
        void OnRefresh()
        {
            this.lstMessages.IsRefreshing = true;
            var first = _items.FirstOrDefault();
            var previousItems = this.ViewModel.GetMessages(first);
            if(previousItems.Count() > 0)
            {
                App.UIDispatcher.Dispatch(() =>
                {
                    try
                    {
                        // Added without jumping to the bottom; the last returned message is
                        // centred in view instead.
                        AddMessages(previousItems, false);
                        lstMessages.ScrollTo(previousItems.Last(), ScrollToPosition.Center, false);
                    }
                    finally { 
                        // Sits in finally so a failure while adding or scrolling never leaves the
                        // spinner running and the command disabled.
                        this.lstMessages.IsRefreshing = false;
                    }
                });
            }
            else
                this.lstMessages.IsRefreshing = false;
        }
        double _currentWidth;
        double _currentHeight;
        /// <summary>
        /// Set when ScrollToBottom runs while the view is hidden, and cleared by the next size
        /// change that has a positive height.
        /// </summary>
        bool _isScrollRequested;
        protected override void OnSizeAllocated(double newWidth, double newHeight)
        {
            base.OnSizeAllocated(newWidth, newHeight);
            if (_currentWidth != newWidth
                || _currentHeight != newHeight)
            {
                if (newHeight > 0
                   && _isScrollRequested)
                {
                    _isScrollRequested = false;
                    ScrollToBottom();
                }
                else if (newHeight > 0 && newHeight < _currentHeight)
                {
                    ScrollToBottom();
                }
                _currentWidth = newWidth;
                _currentHeight = newHeight;
            }
        }
        public void OnAppearing()
        {
            App.ServiceLocator.State.IsMenuDisabled = false;
            _isScrollRequested = false;
            _scrolling = false;
            // Clearing first makes assigning the same collection a real change, so the list
            // rebinds to it.
            lstMessages.ItemsSource = null;
            lstMessages.ItemsSource = _items;
            lstMessages.Focus();
            // Paired with the removals in OnDisappearing; calling OnAppearing twice without them
            // would attach each handler twice.
            ViewModel.AddMessages += HandleAdd;
            ViewModel.ClearMessages += HandleClear;
        }
        public void OnDisappearing()
        {
            ViewModel.AddMessages -= HandleAdd;
            ViewModel.ClearMessages -= HandleClear;
        }
        public void HandleAdd(object sender, MessagesAddedEventArgs e)
        {
            App.UIDispatcher.Dispatch(() =>
            {
                AddMessages(e.Messages);
            });
        }
        public void HandleClear(object sender, EventArgs e)
        {
            App.UIDispatcher.Dispatch(() =>
            {
                ClearMessages();
            });
        }
        void ClearMessages()
        {
            this._items.Clear();
        }
        void AddMessages(IEnumerable<ChatMessage> items, bool scrollToBottom = true)
        {
            if (items.Count() == 0)
                return;
            foreach (var item in items)
            {
                // An item older than the current last goes before the first item with an equal or
                // later time: times 1,3,5 plus 4 finds 5 at index 2, giving 1,3,4,5.
                if (_items.Count > 0 && item.SentTimeUtc < _items[_items.Count - 1].SentTimeUtc)
                {
                    var index = _items.IndexOf(_items.First(x => x.SentTimeUtc >= item.SentTimeUtc));
                    _items.Insert(Math.Max(0, index), item);
                }
                else
                    _items.Add(item);
            }
            if (scrollToBottom && _items.Count > 2)
                ScrollToBottom();
        }

        //MARK: Events

        public EventHandler Tapped;
        protected void HandleItemTapped(object sender, EventArgs e)
        {
            // Clearing the selection leaves no row highlighted after a tap, then Tapped
            // subscribers are notified.
            this.lstMessages.SelectedItem = null;

            if (Tapped != null)
                Tapped(sender, e);
        }

        /// <summary>
        /// True while a delayed scroll is pending, so overlapping requests are dropped, not queued.
        /// </summary>
        bool _scrolling = false;
        public void ScrollToBottom(int delay = 0)
        {
            if (!IsVisible)
            {
                _isScrollRequested = true;
                return;
            }
            // Taken now, so a delayed scroll targets the item that was last when the request was
            // made.
            var lastItem = lstMessages.ItemsSource.OfType<object>().LastOrDefault();
            if (lastItem != null)
            {
                try
                {
                    if (_scrolling)
                        return;
                    _scrolling = true;
                    Task.Delay(delay).ContinueWith(t =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                lstMessages.ScrollTo(lastItem, ScrollToPosition.End, false);
                            }
                            catch (Exception ex)
                            {
                                App.ServiceLocator.Logger.LogException(ex, "ChatView.ScrollToBottom.ScrollTo");
                            }
                            // Reset on the main thread after each attempt, even when ScrollTo
                            // throws and the exception is logged.
                            _scrolling = false;
                        });
                    });
                }
                catch (Exception ex)
                {
                    App.ServiceLocator.Logger.LogException(ex, "ChatView.ScrollToBottom");
                }
            }
        }
    }
}
