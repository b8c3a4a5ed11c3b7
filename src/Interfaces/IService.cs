/*
 * Declares the asynchronous calls for KDS tickets: a connection check, fetching tickets by KDS
 * code, a printing-post check, and marking ticket items delivered or undone.
 */
using Prepare_v2.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Prepare_v2.Interfaces
{
    public interface IService
    {
        Task<bool> ConnectionExist(CancellationToken cancellationToken);

        /// <summary>
        /// lastRefresh is nullable, so callers may pass null.
        /// </summary>
        Task<ObservableCollection<KDSTicket>> GetKDSTickets(string kdsCode, DateTime? lastRefresh);

        Task<bool> PrintingPostExist(string kdscode);

        Task<bool> TicketItemDelivered(List<OrderTicketItem> ticketItems, string kdsCode, bool printOrder, DateTime startTime);

        Task<bool> UnDoneTicket(List<OrderTicketItem> ticketItems, string kdsCode);
    }
}
