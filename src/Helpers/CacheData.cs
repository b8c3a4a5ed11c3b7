/*
 * Holds state shared between the service and its callers: the lists of done and not-done cards,
 * whether the last server call got through, when tickets were last fetched successfully, and the
 * fixed message texts shown to the user.
 */
using System;
using System.Collections.Generic;
using Prepare_v2.Model;

namespace Prepare_v2.Helpers
{
    /// <summary>
    /// State shared by the view models and the services.
    /// </summary>
    public class CacheData
    {
        public List<KDSTicket> UnDoneTickets { get; } = new List<KDSTicket>();
        public List<KDSTicket> DoneTickets { get; } = new List<KDSTicket>();
        public bool ConnectionExist { get; set; }
        public DateTime? LastTicketRefresh { get; set; }

        public string ErrorMessage => "Something went wrong. Check the settings.";
        public string NoConnectionServer => "No connection to the server. Check the server IP and port.";
        public string DeliverNotDoneMessage => "Some items are still being prepared at another post. Deliver them anyway?";
        public string PostNoExist => "There is no post with KDS code {0}.";
    }
}
