/*
 * Header data of one ticket, read from the server's JSON, that notifies bindings when its comment
 * changes.
 */
using System;
using Prism.Mvvm;

namespace Prepare_v2.Model
{
    public class OrderTicket : BindableBase
    {
        string _comment;

        public int Ticket_id { get; set; }
        public int AA { get; set; }
        public string Table_name { get; set; }
        public string Shift_name { get; set; }

        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                // CommentVisibility is computed from Comment, so it is raised by hand here for
                // bindings to refresh.
                RaisePropertyChanged(nameof(CommentVisibility));
            }
        }

        public bool CommentVisibility => !string.IsNullOrEmpty(Comment);
        public DateTime Start_time { get; set; }

        /// <summary>
        /// Minutes after Start_time when the card header turns red.
        /// </summary>
        public int Kitchen_type_minutes { get; set; }
    }
}
