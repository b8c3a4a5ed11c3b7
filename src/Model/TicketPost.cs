using Prism.Mvvm;

namespace Prepare_v2.Model
{
    /// <summary>
    /// The state of a ticket item at one post.
    /// </summary>
    public class TicketPost : BindableBase
    {
        bool _done;
        bool _canceled;

        public bool Done { get => _done; set => SetProperty(ref _done, value); }

        public bool Canceled { get => _canceled; set => SetProperty(ref _canceled, value); }
    }
}
