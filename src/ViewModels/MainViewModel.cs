/*
 * Runs a kitchen display screen: it loads the open tickets for the configured KdsCode, keeps them
 * current by polling the service on a timer, and lets the user mark tickets or items done, undo
 * them, and switch to a view of the done list. Navigation checks the connection and calls
 * InitializeTickets for a full load. After that, refreshTimer ticks call RefreshTickets to merge
 * changes into Tickets. Done goes through PressDone to KitchenDone for KdsType 1, or to
 * CounterDone and CounterDoneInner for KdsType 2; finished tickets move into
 * _cacheData.DoneTickets, and Undo takes them back from the end of that list. IsDoneMode swaps the
 * bound list between the open tickets, parked in _cacheData.UnDoneTickets, and the done tickets.
 * IsBusy, isInitialize, isRefreshing and _cacheData.ConnectionExist are shared flags that keep
 * ticks, commands and the list swap apart, and many failures stop the timer, show an alert and
 * open the settings dialog, whose save runs InitializeTickets again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Prepare_v2.Model;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using Convert = System.Convert;
using Timer = System.Timers.Timer;
using Prism.Services;
using Prism.Services.Dialogs;
using Prepare_v2.Interfaces;
using System.Timers;
using Xamarin.Essentials;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Prepare_v2.ViewModels
{
    public class MainViewModel : ViewModelBase, INotifyPropertyChanged
    {
        #region Private fields
        /// <summary>
        /// Last count written to Title by RefreshTotalOrders, which rewrites the title only when
        /// the list size differs from this value.
        /// </summary>
        int _lastTotalOrders = 0;

        IDialogService _dialogService;
        IService _service;
        IPageDialogService _pageDialogService;
        Helpers.CacheData _cacheData;
        OrderTicketItem _orderTicketItem;
        /// <summary>
        /// Polls for ticket changes. InitializeTickets and leaving done mode start it; entering
        /// done mode and each failure path stop it.
        /// </summary>
        public Timer refreshTimer;
        /// <summary>
        /// True only while InitializeTickets runs, so that its IsDoneMode = false does not swap the
        /// lists in DoneTickets.
        /// </summary>
        bool isInitialize = false;
        /// <summary>
        /// Set by RefreshTickets when the server returned changes, so that the next tick body
        /// recomputes each item's TotalQuantity; cleared once that is done.
        /// </summary>
        bool refreshTotalQuantity = false;
        /// <summary>
        /// Guards RefreshTimer_Elapsed against a second tick starting while an awaited refresh is
        /// still pending.
        /// </summary>
        bool isRefreshing = false;
        /// <summary>
        /// Created fresh on each OnNavigatedTo and cancelled by ShowSettings, so a connection check
        /// that ends after settings were opened shows no second alert.
        /// </summary>
        public CancellationTokenSource connectionCancellationToken;
        /// <summary>
        /// Keeps ShowSettings from opening a second settings dialog; cleared when the dialog closes
        /// or fails to open.
        /// </summary>
        bool settingsTapped = false;



        #endregion

        #region Commands
        private DelegateCommand<object> _doneCommand;
        private DelegateCommand<object> _undoCommand;
        private DelegateCommand<object> _showMoreCommand;
        private DelegateCommand _isDoneModeCommand;
        private DelegateCommand _settings;
        private ObservableCollection<KDSTicket> _tickets;
        private Color _backgroundColorTheme;
        private Color _TextColor;
        private int _templateOrientation;
        private bool _isDoneMode;
        object _selectedItems;

        string _doneButtonLabel;

        /// <summary>
        /// Each command is created on first access and cached, so RaiseCanExecuteChanged calls
        /// reach the same instance the view bound to. Done is enabled whenever IsBusy is false.
        /// </summary>
        public DelegateCommand<object> DoneCommand => _doneCommand ?? (_doneCommand = new DelegateCommand<object>(PressDone, CanPressDone));
        public DelegateCommand<object> UndoCommand => _undoCommand ?? (_undoCommand = new DelegateCommand<object>(Undo, CanUndo));
        public DelegateCommand<object> ShowMoreCommand => _showMoreCommand ?? (_showMoreCommand = new DelegateCommand<object>(ShowMoreTapped));
        public DelegateCommand IsDoneModeCommand => _isDoneModeCommand ?? (_isDoneModeCommand = new DelegateCommand(DoneTicketsView));
        public DelegateCommand Settings => _settings ?? (_settings = new DelegateCommand(ShowSettings));
        /// <summary>
        /// Has no can-execute check, so item selection works even while a Done or Undo is running.
        /// </summary>
        public DelegateCommand<object> SelectTicketItemCommand => _selectTicketItemCommand ?? (_selectTicketItemCommand = new DelegateCommand<object>((item) => OnTicketItemTapped(item)));


        #endregion







        private DelegateCommand<object> _selectTicketItemCommand;
        private int _visibleItem;

        #region Propertys
        public ObservableCollection<KDSTicket> Tickets
        {
            get => _tickets;
            set
            {
                SetProperty(ref _tickets, value);
                // Replacing the list also updates the title count, as long as the new count
                // differs from _lastTotalOrders.
                RefreshTotalOrders(_tickets);
            }
        }

        public Color BackgroundColorTheme
        {
            get => _backgroundColorTheme;
            set => SetProperty(ref _backgroundColorTheme, value);
        }

        public Color TextColor
        {
            get => _TextColor;
            set => SetProperty(ref _TextColor, value);
        }

        public int TemplateOrientation
        {
            get => _templateOrientation;
            set => SetProperty(ref _templateOrientation, value);
        }

        public bool IsDoneMode
        {
            get => _isDoneMode;
            set
            {
                SetProperty(ref _isDoneMode, value);
                // Every assignment runs the list swap, even when the value is unchanged.
                // InitializeTickets relies on isInitialize to make its IsDoneMode = false
                // harmless.
                DoneTickets(value);
                // BulletVisibility depends on IsDoneMode, so its change is announced here.
                RaisePropertyChanged("BulletVisibility");

            }
        }
        /// <summary>
        /// True only in the open-ticket view with KdsType 2, the mode where individual items are
        /// selected for CounterDone.
        /// </summary>
        public bool BulletVisibility => !IsDoneMode && Convert.ToInt32(Helpers.Settings.KdsType) == 2;
        public object SelectedItems
        {
            get => _selectedItems;
            set
            {
                SetProperty(ref _selectedItems, value);
            }
        }

        public string DoneButtonLabel
        {
            get => _doneButtonLabel;
            set => SetProperty(ref _doneButtonLabel, value);
        }

        /// <summary>
        /// Settings.ShowItems == 0 ? Số chấm all , != 0 ? Số chấm theo settings 
        /// </summary>
        public int VisibleItem { get => Helpers.Settings.ShowItems; set => SetProperty(ref _visibleItem, value); }


        #endregion





        /// <summary>
        /// Fills the settings with demo values when any one of the four connection settings is
        /// empty, then applies the theme colours and sets the poll interval. The timer is not
        /// started here; InitializeTickets starts it.
        /// </summary>
        public MainViewModel(INavigationService navigationService, IDialogService dialogService, IService Service, IPageDialogService pageDialogService, Helpers.CacheData cacheData, OrderTicketItem orderTicketItem) : base(navigationService)
        {
            _dialogService = dialogService;
            _pageDialogService = pageDialogService;
            _service = Service;
            _cacheData = cacheData;
            _orderTicketItem = orderTicketItem;
            Title = string.Format("Tickets: {0}", 0);
            DoneButtonLabel = "Done";

            //Nothing saved in Settings, use demo defaults
            if (string.IsNullOrEmpty(Helpers.Settings.ServerAddress) || string.IsNullOrEmpty(Helpers.Settings.ServerPort) || string.IsNullOrEmpty(Helpers.Settings.KdsCode) || string.IsNullOrEmpty(Helpers.Settings.RefreshSeconds))
            {
                Helpers.Settings.ServerAddress = App.DemoUrl;
                Helpers.Settings.ServerPort = App.DemoPort;
                Helpers.Settings.KdsCode = "6";
                Helpers.Settings.RefreshSeconds = "5";
                Helpers.Settings.DeliveryDone = false.ToString();
                Helpers.Settings.DarkMode = false.ToString();


            }
            BackgroundColorTheme = Color.FromHex(Helpers.Settings.BackgroundColor);
            TextColor = Color.FromHex(Helpers.Settings.TextColor);
            refreshTimer = new Timer();
            // RefreshSeconds "5" gives 5 × 1000 = 5000 ms; a non-numeric value falls back to the
            // same 5000 ms.
            if (int.TryParse(Helpers.Settings.RefreshSeconds, out int getValue))
                refreshTimer.Interval = getValue * 1000;
            else
                refreshTimer.Interval = 5000;

            // Ticks run on the main thread, where the bound list and Done/Undo change too.
            refreshTimer.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(() => RefreshTimer_Elapsed(s, e));
        }

        /// <summary>
        /// Handler for DoneCommand and for the OrderItemsDialog result. IsBusy is set first so the
        /// Done button is disabled and timer ticks are skipped until the finally block. In the open
        /// view it completes work by KdsType; in the done view the same button, labelled "Undone",
        /// sends the ticket back through UndoFromDoneMode.
        /// </summary>
        private async void PressDone(object sender)
        {
            IsBusy = true;
            DoneCommand.RaiseCanExecuteChanged();

            try
            {

                // A KdsType that does not parse throws here and ends in the error alert in the
                // catch block. A parsed value of 0 or less with a live connection does nothing.
                if (int.TryParse(Helpers.Settings.KdsType, out int getValue))
                {

                    if (_cacheData.ConnectionExist & getValue > 0)
                    {
                        // The command parameter, or the Items value returned by OrderItemsDialog,
                        // must be a KDSTicket; anything else fails this cast and ends in the error
                        // alert.
                        var ticket = (KDSTicket)sender;

                        if (!IsDoneMode)
                        {
                            if (getValue == 1)
                                await KitchenDone(ticket);
                            else if (getValue == 2)
                                await CounterDone(ticket);
                            // The card leaves the list in a queued call, so the totals are counted after it.
                            Device.BeginInvokeOnMainThread(RefreshTotalQuantityTicketItems);
                        }
                        else
                            await UndoFromDoneMode(ticket);

                        DoneCommand.RaiseCanExecuteChanged();
                        // Clears the list selection after the ticket has been handled.
                        SelectedItems = null;


                    }
                    else if (!_cacheData.ConnectionExist)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                              await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.NoConnectionServer, "OK"));

                    }
                }
                else
                    throw new System.Exception("Can't convert from string to int");

            }
            catch (System.Exception ex)
            {

                // IsBusy is cleared before the alert is awaited, so the button and timer ticks are
                // active again while the alert is open; the finally block runs only after it
                // closes.
                IsBusy = false;
                await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK");

            }
            finally
            {
                IsBusy = false;
                DoneCommand.RaiseCanExecuteChanged();
            }




        }

        /// <summary>
        /// Used from the done view. The server is asked to reopen every item of the ticket, and on
        /// success the items lose their Done flag. The ticket is put at the front of UnDoneTickets,
        /// which becomes the shown list when done mode is left, and it is removed from the
        /// displayed done list. A false result or any exception stops polling, alerts and opens
        /// settings.
        /// </summary>
        private async Task UndoFromDoneMode(KDSTicket kDSTicket)
        {
            try
            {
                var kdsGetValue = Convert.ToInt32(Helpers.Settings.KdsType);
                if (_cacheData.ConnectionExist && kdsGetValue > 0)
                {
                    var isDone = await _service.UnDoneTicket(kDSTicket.OrderTicketItems.ToList(), Helpers.Settings.KdsCode);
                    if (isDone)
                    {
                        foreach (var order in kDSTicket.OrderTicketItems)
                        {

                            order.TicketPost.Done = false;
                        }
                        // Position 0 makes the reopened ticket the first card once the open list
                        // is shown again.
                        _cacheData.UnDoneTickets.Insert(0, kDSTicket);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Tickets.Remove(kDSTicket);
                            RefreshTotalOrders(Tickets);
                        });

                    }

                    else
                        throw new System.Exception("Can't undo ticket");


                }
            }

            catch (System.Exception ex)
            {
                refreshTimer.Stop();
                Trace.WriteLine("Error at UndoFromDoneMode, " + ex.Message);
                await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK");
                //Got to Settings
                Settings.Execute();
            }



        }
        /// <summary>
        /// Completes a whole ticket at once (KdsType 1). If every item is already done or canceled,
        /// for example after a refresh brought in another station's changes, the ticket only moves
        /// locally with no server call.
        /// </summary>
        async Task KitchenDone(KDSTicket ticket)
        {

            if (ticket.OrderTicketItems.All(x => x.TicketPost.Done || x.TicketPost.Canceled))
            {
                _cacheData.DoneTickets.Add(ticket);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Tickets.Remove(ticket);
                    RefreshTotalOrders(Tickets);

                });


            }
            else
            {
                // Sends all items of the ticket, including ones already done or canceled, with the
                // DeliveryDone setting and the ticket start time. bool.Parse accepts only "True"
                // or "False" (case-insensitive); any other value throws into PressDone's catch.
                var isDone = await _service.TicketItemDelivered(ticket.OrderTicketItems.ToList(), Helpers.Settings.KdsCode, bool.Parse(Helpers.Settings.DeliveryDone), ticket.OrderTicket.Start_time);
                if (isDone)
                {
                    foreach (var item in ticket.OrderTicketItems)
                    {
                        item.TicketPost.Done = true;
                        // A finished item no longer counts toward the shared totals, so its
                        // TotalQuantity is zeroed.
                        item.TotalQuantity = decimal.Zero;
                        item.Selected = false;

                    }
                    _cacheData.DoneTickets.Add(ticket);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Tickets.Remove(ticket);
                        RefreshTotalOrders(Tickets);

                    });




                }
                else
                {
                    // A false reply is handled as a lost connection: polling stops and
                    // ConnectionExist is cleared, so later ticks and Done presses are skipped
                    // until settings are saved.
                    refreshTimer.Stop();
                    _cacheData.ConnectionExist = false;
                    await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.NoConnectionServer, "OK");
                    Settings.Execute();
                }
            }
        }
        /// <summary>
        /// Completes selected items of a grouped ticket (KdsType 2). selected_order_items is a
        /// deferred query, so each Count() and the later enumeration re-read the items' current
        /// Selected, Done and Canceled flags.
        /// </summary>
        async Task CounterDone(KDSTicket ticket)
        {
            var selected_order_items = ticket.OrderTicketItems.Where(x => x.Selected && !x.TicketPost.Done && !x.TicketPost.Canceled);

            // Drops the selection from items that are already done, since they cannot be sent
            // again.
            ticket.OrderTicketItems.Where(item => item.Selected && item.TicketPost.Done).ToList().ForEach(x => x.Selected = false);
            if (selected_order_items.Count() == 0)
            {
                // An item is ready when all of its OtherTicketPosts are done, or when it has none.
                // If every item is ready, the whole ticket is sent, including done and canceled
                // items, and the DeliveryDone check below is skipped.
                var readyItems = ticket.OrderTicketItems.Where(x => (x.OtherTicketPosts.All(z => z.Done) && x.OtherTicketPosts.Any() || !x.OtherTicketPosts.Any()));
                if (readyItems.Count() == ticket.OrderTicketItems.Count())
                {
                    await CounterDoneInner(ticket, readyItems);
                    return;
                }
                // With nothing selected and some items not ready, every open item is chosen
                // instead. Example: 3 items, none selected, one with an unfinished other post;
                // ready is 2 of 3, so all open items are chosen.
                selected_order_items = ticket.OrderTicketItems.Where(x => !x.TicketPost.Done && !x.TicketPost.Canceled);
            }
            // With DeliveryDone on, sending items whose other posts are not finished needs a Yes;
            // answering No returns with nothing changed.
            if (bool.Parse(Helpers.Settings.DeliveryDone))
            {
                var readySelectedItems = selected_order_items.Where(x => (x.OtherTicketPosts.All(z => z.Done) && x.OtherTicketPosts.Any()) || !x.OtherTicketPosts.Any());
                if (selected_order_items.Count() != readySelectedItems.Count())
                {
                    if (!await _pageDialogService.DisplayAlertAsync("Prepare",
                    _cacheData.DeliverNotDoneMessage,
                    "Yes", "No"))
                        return;
                }
            }
            // The chosen set can be empty only when the ticket has no open item left; in that case
            // the ticket just moves to the done list locally.
            if (selected_order_items.Count() > 0)
            {
                await CounterDoneInner(ticket, selected_order_items);
            }
            else if (ticket.OrderTicketItems.All(x => x.TicketPost.Done || x.TicketPost.Canceled))
            {
                _cacheData.DoneTickets.Add(ticket);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Tickets.Remove(ticket);
                    RefreshTotalOrders(Tickets);
                });
            }
        }
        /// <summary>
        /// Send info to server when something in Ticket is selected
        /// </summary>
        /// <param name="ticket">Ticket selected</param>
        /// <param name="selected_order_items">Items selected</param>
        /// <returns></returns>
        async Task CounterDoneInner(KDSTicket ticket, IEnumerable<OrderTicketItem> selected_order_items)
        {
            // The ticket leaves the list only when every item ends up done or canceled; otherwise
            // it stays, with the sent items now marked done. The loop below re-runs the deferred
            // query, but each item's flags change only after that item has been yielded, so every
            // sent item is visited.
            var isDone = await _service.TicketItemDelivered(selected_order_items.ToList(), Helpers.Settings.KdsCode, bool.Parse(Helpers.Settings.DeliveryDone), ticket.OrderTicket.Start_time);
            if (isDone)
            {
                foreach (var item in selected_order_items)
                {
                    item.TicketPost.Done = true;
                    item.TotalQuantity = decimal.Zero;
                    item.Selected = false;
                }
                if (ticket.OrderTicketItems.All(x => x.TicketPost.Done || x.TicketPost.Canceled))
                {
                    _cacheData.DoneTickets.Add(ticket);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Tickets.Remove(ticket);
                        RefreshTotalOrders(Tickets);
                    });


                }


            }
            else
            {
                // A false reply is handled as a lost connection, the same way as in KitchenDone.
                refreshTimer.Stop();
                _cacheData.ConnectionExist = false;
                await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.NoConnectionServer, "OK");
                Settings.Execute();
            }
        }
        /// <summary>
        /// Undo works only in the open view, because in the done view the Done button handles
        /// undoing.
        /// </summary>
        private bool CanUndo(object sender) => !IsBusy && !IsDoneMode;
        /// <summary>
        /// Reopens the most recently completed ticket, the last entry of DoneTickets, and puts it
        /// back at the top of the open list. Without Internet access reported by Connectivity, or
        /// with an empty done list, it does nothing and shows no message.
        /// </summary>
        private async void Undo(object sender)
        {



            KDSTicket ticket;
            IsBusy = true;
            UndoCommand.RaiseCanExecuteChanged();
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (int.TryParse(Helpers.Settings.KdsType, out int kdsType))
                    {
                        if (_cacheData.ConnectionExist && kdsType > 0 && !IsDoneMode)
                        {
                            ticket = _cacheData.DoneTickets.LastOrDefault();
                            if (ticket != null)
                            {
                                var isDone = await _service.UnDoneTicket(ticket.OrderTicketItems.ToList(), Helpers.Settings.KdsCode);
                                if (isDone)
                                {
                                    _cacheData.DoneTickets.Remove(ticket);
                                    foreach (var order in ticket.OrderTicketItems)
                                    {

                                        order.TicketPost.Done = false;
                                    }

                                    Device.BeginInvokeOnMainThread(() => Tickets.Insert(0, ticket));
                                    // The insert above is queued, so the totals and the title are counted after it.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        RefreshTotalQuantityTicketItems();
                                        RefreshTotalOrders(Tickets);
                                    });
                                }
                                else
                                    throw new System.Exception("Can't undo ticket");

                            }

                        }
                    }
                    else
                    {
                        // A KdsType that does not parse is reported like a failed undo: polling
                        // stops, an alert is shown and settings open.
                        throw new System.Exception("Can't convert from string to int");
                    }
                }

            }
            catch (System.Exception ex)
            {
                refreshTimer.Stop();
                IsBusy = false;
                UndoCommand.RaiseCanExecuteChanged();



                Trace.WriteLine("Error at undo " + ex.Message);

                await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK");
                //Go to Setting
                Settings.Execute();
            }

            finally
            {
                IsBusy = false;
                UndoCommand.RaiseCanExecuteChanged();
            }

        }
        /// <summary>
        /// After merging server changes, every header and bullet colour is recalculated. When
        /// changes arrived, each open item's TotalQuantity is set to the summed Quantity of all
        /// items with the same size ids, and done or canceled items get zero.
        /// </summary>
        private async void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick is skipped while a Done or Undo is running, while the done list shows, or
            // after a connection loss. This keeps a refresh from racing a local change.
            // It is skipped too while the previous refresh is still running.
            if (Tickets != null && !IsBusy && !IsDoneMode && _cacheData.ConnectionExist && !isRefreshing)
            {
                isRefreshing = true;
                await RefreshTickets();


                foreach (var ticket in Tickets)
                {
                    ticket.RefreshGetHeaderColor();

                    foreach (var item in ticket.OrderTicketItems)
                    {
                        item.RefreshBulletColor();
                        if (refreshTotalQuantity)
                        {
                            if (!item.TicketPost.Canceled && !item.TicketPost.Done)
                                item.TotalQuantity = FindSameTicketItemsFromAllTickets(item); 
                            else
                                item.TotalQuantity = decimal.Zero;
                        } 
                    }
                }
                refreshTotalQuantity = false;
                isRefreshing = false;
            }




        }
        /// <summary>
        /// Fetches only the changes since _cacheData.LastTicketRefresh. A null result is treated as
        /// a lost connection, and an empty result changes nothing.
        /// </summary>
        private async Task RefreshTickets()
        {
            var tickets = await _service.GetKDSTickets(Helpers.Settings.KdsCode, _cacheData.LastTicketRefresh);
            if (tickets == null)
            {
                Title = string.Format("Tickets: {0}", 0);
                refreshTimer.Stop();
                _cacheData.ConnectionExist = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.NoConnectionServer, "OK");
                    ShowSettings();
                });

            }

            else if (tickets.Any())
            {
                refreshTotalQuantity = true;
                foreach (var ticket in tickets)
                {
                    KDSTicket exist = null;
                    // KdsType 2 matches on Ticket_id alone; KdsType 1 also needs the first item's
                    // Ticket_item_id to match. Any other parsed value leaves exist null, so every
                    // incoming ticket is added as new.
                    if (int.TryParse(Helpers.Settings.KdsType, out int KDSType))
                    {
                        // Grouped by ticket
                        if (KDSType == 2)
                            exist = Tickets.FirstOrDefault(x => x.OrderTicket.Ticket_id == ticket.OrderTicket.Ticket_id);
                        // Not Grouped
                        else if (KDSType == 1)
                            exist = Tickets.FirstOrDefault(x => x.OrderTicket.Ticket_id == ticket.OrderTicket.Ticket_id && x.FirstOrderTicketItem.Ticket_item_id == ticket.FirstOrderTicketItem.Ticket_item_id);

                        // Exist Ticket
                        if (exist != null)
                        {
                            exist.OrderTicket.Comment = ticket.OrderTicket.Comment;
                            foreach (var item in ticket.OrderTicketItems)
                            {
                                // if exist ticketItems update, else add to ticket
                                var existItem = exist.OrderTicketItems.FirstOrDefault(x => x.Ticket_item_id == item.Ticket_item_id);
                                if (existItem != null)
                                {
                                    // Only these fields are copied onto the existing item, so the
                                    // object the view is bound to stays in place; items the server
                                    // does not send are kept unchanged.
                                    existItem.OtherTicketPosts = item.OtherTicketPosts;
                                    existItem.Quantity = item.Quantity;
                                    existItem.TicketPost.Canceled = item.TicketPost.Canceled;
                                    existItem.TicketPost.Done = item.TicketPost.Done;
                                    existItem.Comment = item.Comment;
                                }
                                else
                                    exist.OrderTicketItems.Add(item);
                            }

                            // A ticket whose items are now all done is moved to the top of the
                            // list.
                            if (exist.AllItemsDone)
                            {
                                Tickets.Remove(exist);
                                Tickets.Insert(0, exist);
                            }

                            RefreshTotalOrders(Tickets);
                        }
                        // New Ticket
                        else
                        {
                            // New tickets go to the end unless they are already all done, in which
                            // case they go to the top.
                            if (ticket.AllItemsDone)
                                Tickets.Insert(0, ticket);
                            else
                                Tickets.Add(ticket);
                            RefreshTotalOrders(Tickets);
                        }
                    }
                    else
                        Device.BeginInvokeOnMainThread(async () =>
                        {

                            await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK");
                            Settings.Execute();
                        });

                }

            }
        }

        /// <summary>
        /// Sums Quantity over every item in Tickets with the same Ticket_items_size_id and
        /// Ticket_items_size_id_foreign, including the item itself and any done or canceled items.
        /// Example: matching items with quantities 2 and 1 give 3.
        /// </summary>
        private decimal FindSameTicketItemsFromAllTickets(OrderTicketItem item) => Tickets.SelectMany((ticket) => ticket.OrderTicketItems).Where((x) => x.Ticket_items_size_id == item.Ticket_items_size_id && x.Ticket_items_size_id_foreign == item.Ticket_items_size_id_foreign).Sum((x) => x.Quantity);

        /// <summary>
        /// Checks the server connection each time the page is shown and loads the tickets on
        /// success. If the check fails after ShowSettings cancelled the token, no alert is shown,
        /// because settings are already open. Exceptions are only traced.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            IsBusy = true;

            try
            {
                //Cancel until connection is made before app goto Setting
                connectionCancellationToken = new CancellationTokenSource();

                if (await _service.ConnectionExist(connectionCancellationToken.Token))
                    await InitializeTickets();
                else
                {
                    if (!connectionCancellationToken.IsCancellationRequested)
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.NoConnectionServer, "OK");
                            Settings.Execute();
                        });
                }
                    
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at TicketItemDelivered " + ex.Message);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Full load of the ticket list, from navigation and after settings are saved. The print
        /// post for KdsCode must exist first, and tickets are requested with a null since-time.
        /// IsDoneMode = false runs while isInitialize is set, so the list swap and DoneButtonLabel
        /// update in DoneTickets are skipped and the cached done and undone lists stay as they
        /// were.
        /// </summary>
        private async Task InitializeTickets()
        {
            isInitialize = true;
            try
            {
                ObservableCollection<KDSTicket> tickets;
                BackgroundColorTheme = Color.FromHex(Helpers.Settings.BackgroundColor);
                TextColor = Color.FromHex(Helpers.Settings.TextColor);
                var kdsCode = Helpers.Settings.KdsCode;
                if (await _service.PrintingPostExist(kdsCode))
                {
                    tickets = await _service.GetKDSTickets(kdsCode, null);
                    if (tickets != null)
                    {
                        Title = string.Format("Tickets: {0}", tickets.Count);
                        Tickets = tickets;
                        // The totals are computed over the freshly loaded list before the timer
                        // starts.
                        RefreshTotalQuantityTicketItems();

                        IsDoneMode = false;
                        refreshTimer.Start();
                    }
                    else
                    {
                        // A null ticket list counts as a lost connection: ConnectionExist is
                        // cleared and settings open.
                        Title = string.Format("Tickets: {0}", 0);
                        _cacheData.ConnectionExist = false;
                        Settings.Execute();
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // PostNoExist is used as a format string, with the missing KdsCode filled
                        // in.
                        await _pageDialogService.DisplayAlertAsync("Prepare", string.Format(_cacheData.PostNoExist, kdsCode), "OK");
                        Settings.Execute();
                    });


                }
            }
            catch
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK");
                    Settings.Execute();
                });


            }
            finally
            {
                isInitialize = false;
            }
        }

        /// <summary>
        /// Opens the item dialog for a tapped ticket; see ShowOrderItemDialog.
        /// </summary>
        public void ShowMoreTapped(object obj) => ShowOrderItemDialog(obj);

        /// <summary>
        /// Toggles the selection that CounterDone sends. Done items cannot be selected, and objects
        /// that are not OrderTicketItem are ignored.
        /// </summary>
        public void OnTicketItemTapped(object obj)
        {
            if (obj is OrderTicketItem item)
            {
                if (!item.TicketPost.Done)
                {
                    item.Selected = !item.Selected;
                }
            }
        }

        /// <summary>
        /// Gives every item, done ones included, the summed Quantity of all items sharing its size
        /// id pair. Each item re-scans the whole flattened list, so the work grows with the square
        /// of the item count.
        /// </summary>
        private void RefreshTotalQuantityTicketItems()
        {
            var ticketItems = from ticket in Tickets
                              from items in ticket.OrderTicketItems
                              select items;
            foreach (var item in ticketItems)
            {
                var sameTicketItemSizeId = ticketItems.Where((y) => y.Ticket_items_size_id == item.Ticket_items_size_id && y.Ticket_items_size_id_foreign == item.Ticket_items_size_id_foreign);
                item.TotalQuantity = sameTicketItemSizeId.Sum(x => x.Quantity);
            }
        }
        private bool CanPressDone(object sender) => !IsBusy;

        /// <summary>
        /// Example: with _lastTotalOrders 5 and a list of 5, the title is left alone; a list of 4
        /// rewrites it to "Tickets: 4".
        /// </summary>
        private void RefreshTotalOrders(ObservableCollection<KDSTicket> _tickets)
        {
            if (_tickets != null)
            {

                if (_lastTotalOrders != _tickets.Count)
                {
                    _lastTotalOrders = _tickets.Count;
                    Title = string.Format("Tickets: {0}", _tickets.Count);
                }
            }

        }

        /// <summary>
        /// The IsDoneMode setter performs the list swap. Undo's can-execute depends on IsDoneMode,
        /// so both commands are re-evaluated afterwards.
        /// </summary>
        public void DoneTicketsView()
        {

            IsDoneMode = !IsDoneMode;
            UndoCommand.RaiseCanExecuteChanged();
            DoneCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Swaps the shown list between open and done tickets. Polling is stopped while the done
        /// list shows, so the server merge never runs against it, and it resumes on return.
        /// </summary>
        void DoneTickets(bool value)
        {
            if (!isInitialize)
            {
                if (value == true)
                {


                    DoneButtonLabel = "Undone";
                    refreshTimer.Stop();
                    //Save the current list as the Undone list
                    // The open list must be copied into UnDoneTickets before Tickets is replaced,
                    // or it is lost. The cache list object stays the same, and only its contents
                    // change.
                    _cacheData.UnDoneTickets.Clear();
                    _cacheData.UnDoneTickets.AddRange(Tickets);
                    //Set Done list  to show in List
                    Tickets = new ObservableCollection<KDSTicket>(_cacheData.DoneTickets);
                    Title = string.Format("Tickets: {0}", Tickets.Count);

                }
                else
                {
                    DoneButtonLabel = "Done";

                    //Save Done and set list to the Undone List (Reset Undone list)
                    // Whatever is still in the done view becomes the new DoneTickets. Tickets
                    // undone in that view (see UndoFromDoneMode) are dropped this way.
                    _cacheData.DoneTickets.Clear();
                    _cacheData.DoneTickets.AddRange(Tickets);
                    Tickets = new ObservableCollection<KDSTicket>(_cacheData.UnDoneTickets);
                    Title = string.Format("Tickets: {0}", Tickets.Count);

                    //Start Timer again
                    refreshTimer.Start();
                }
            }
        }
        /// <summary>
        /// Single entry point for the settings dialog, reached from the Settings command and from
        /// the failure paths. Cancelling the connection token stops OnNavigatedTo from adding its
        /// own alert. A missing "save" value leaves save false, so tickets reload only on an
        /// explicit save.
        /// </summary>
        private void ShowSettings()
        {
            //Got to page Setting without cancelation token abort do not show , but behaves strange
            if (!settingsTapped)
            {
                settingsTapped = true;
                if (connectionCancellationToken != null)
                    connectionCancellationToken.Cancel();
                try
                {
                    _dialogService.ShowDialog("SettingsDialog", new DialogParameters(), async param =>
                    {
                        settingsTapped = false;
                        param.Parameters.TryGetValue("save", out bool save);
                        if (save)
                            await InitializeTickets();

                    });
                }
                catch (Exception ex)
                {
                    settingsTapped = false;
                    Device.BeginInvokeOnMainThread(async () => await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK"));
                }

            }

        }
        /// <summary>
        /// Opens OrderItemsDialog with the tapped object. If the dialog returns an "Items" value,
        /// it is handled as a Done press on that value.
        /// </summary>
        private void ShowOrderItemDialog(object s)
        {
            try
            {


                var navParams = new DialogParameters
                    {
                        { "OrderItems", s}
                    };

                Device.BeginInvokeOnMainThread(() =>

                _dialogService.ShowDialog("OrderItemsDialog", navParams, param =>
                {
                    param.Parameters.TryGetValue("Items", out object Items);
                    if (Items != null)
                        PressDone(Items);

                }));


            }
            catch
            {
                // Only failures while the dialog call is being queued reach here; the dialog
                // itself runs later on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _pageDialogService.DisplayAlertAsync("Prepare", _cacheData.ErrorMessage, "OK");
                });

            }
        }
    }
}
