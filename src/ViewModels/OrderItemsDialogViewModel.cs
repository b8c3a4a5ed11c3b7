/*
 * Backs a Prism dialog. When opened it takes the card passed as "OrderItems". Done closes the
 * dialog with that card as "Items"; Close closes it with no parameters.
 */
using System;
using Prepare_v2.Model;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Prepare_v2.ViewModels
{
    /// <summary>
    /// Lists every item of a card; Done finishes the card.
    /// </summary>
    public class OrderItemsDialogViewModel : BindableBase, IDialogAware
    {
        KDSTicket _ticket;
        private DelegateCommand _doneCommand;
        private DelegateCommand _closeCommand;

        public event Action<IDialogParameters> RequestClose;

        public KDSTicket Ticket { get => _ticket; set => SetProperty(ref _ticket, value); }
        /// <summary>
        /// The opener tells Done from Close by whether "Items" is present.
        /// </summary>
        public DelegateCommand DoneCommand => _doneCommand ?? (_doneCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogParameters { { "Items", Ticket } })));
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogParameters())));

        public bool CanCloseDialog() => true;

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // If the parameter is missing or is not a KDSTicket, Ticket becomes null.
            parameters.TryGetValue("OrderItems", out KDSTicket ticket);
            Ticket = ticket;
        }
    }
}
