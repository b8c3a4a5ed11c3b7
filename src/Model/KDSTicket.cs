using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prepare_v2.Model
{
    /// <summary>
    /// One card of the display: a ticket with the items this post prepares.
    /// </summary>
    public class KDSTicket : BindableBase
    {
        public OrderTicket OrderTicket { get; set; }
        public ObservableCollection<OrderTicketItem> OrderTicketItems { get; set; } = new ObservableCollection<OrderTicketItem>();
        public OrderTicketItem FirstOrderTicketItem => OrderTicketItems.FirstOrDefault();
        public bool AllItemsDone => OrderTicketItems.All(x => x.TicketPost.Done || x.TicketPost.Canceled);

        /// <summary>
        /// Whole minutes since the ticket started.
        /// </summary>
        public int GetKitchenTypeMinutes => (int)(DateTime.Now - OrderTicket.Start_time.ToLocalTime()).TotalMinutes;

        public Color GetHeaderColor => AllItemsDone ? Color.Gray : GetKitchenTypeMinutes < OrderTicket.Kitchen_type_minutes ? Color.Green : Color.Red;

        public void RefreshGetHeaderColor()
        {
            RaisePropertyChanged(nameof(GetKitchenTypeMinutes));
            RaisePropertyChanged(nameof(GetHeaderColor));
        }
    }
}
