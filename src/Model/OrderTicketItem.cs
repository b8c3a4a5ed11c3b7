using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prepare_v2.Model
{
    public class OrderTicketItem : BindableBase
    {
        decimal _quantity;
        decimal _totalQuantity;
        string _comment;
        bool _selected;
        List<TicketPost> _otherTicketPosts = new List<TicketPost>();

        public int Ticket_item_id { get; set; }
        public int Ticket_items_size_id { get; set; }
        public int Ticket_items_size_id_foreign { get; set; }
        public string Name { get; set; }

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                SetProperty(ref _quantity, value);
                RaisePropertyChanged(nameof(GetName));
            }
        }

        /// <summary>
        /// Quantity of every item with the same size ids over all the shown tickets.
        /// </summary>
        public decimal TotalQuantity { get => _totalQuantity; set => SetProperty(ref _totalQuantity, value); }

        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                RaisePropertyChanged(nameof(HasComment));
            }
        }

        public bool HasComment => !string.IsNullOrEmpty(Comment);
        public List<string> Preferences { get; set; } = new List<string>();
        public string GetPreferencesList => string.Join(", ", Preferences);
        public bool HasPreferences => Preferences.Any();
        public string GetName => $"{Quantity:0.##} x {Name}";
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }

        /// <summary>
        /// The item's state at this post.
        /// </summary>
        public TicketPost TicketPost { get; set; } = new TicketPost();

        /// <summary>
        /// The item's state at the other posts that prepare it.
        /// </summary>
        public List<TicketPost> OtherTicketPosts
        {
            get => _otherTicketPosts;
            set
            {
                SetProperty(ref _otherTicketPosts, value);
                RaisePropertyChanged(nameof(BulletColor));
            }
        }

        /// <summary>
        /// Green when no other post still waits on the item, red while one does.
        /// </summary>
        public Color BulletColor => OtherTicketPosts.Any(x => !x.Done && !x.Canceled) ? Color.Red : Color.Green;

        public void RefreshBulletColor() => RaisePropertyChanged(nameof(BulletColor));
    }
}
