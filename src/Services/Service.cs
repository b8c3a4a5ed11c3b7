/*
 * Calls the KDS server's endpoints through the repository, with each call routed through Send.
 * Send builds the URL from the stored address and port, records in CacheData whether the server
 * answered, and turns any exception into a null response. Ticket fetches ask only for changes
 * since the last successful fetch, the post lookup stores the post's type in Settings, and
 * delivered or undone items count as done only when the server answers true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prepare_v2.Helpers;
using Prepare_v2.Interfaces;
using Prepare_v2.Model;

namespace Prepare_v2.Services
{
    /// <summary>
    /// Calls the restaurant's KDS server at the address and port of the settings.
    /// </summary>
    public class Service : IService
    {
        readonly IGenericRepository _repository;
        readonly CacheData _cacheData;

        public Service(IGenericRepository repository, CacheData cacheData)
        {
            _repository = repository;
            _cacheData = cacheData;
        }

        public async Task<bool> ConnectionExist(CancellationToken cancellationToken)
            => (await Send(url => _repository.GetAsyncCanc<object>(url + "api/connection", cancellationToken)))?.IsSuccess == true;

        public async Task<ObservableCollection<KDSTicket>> GetKDSTickets(string kdsCode, DateTime? lastRefresh)
        {
            // The time is taken before the request is sent. Tickets changed while the request runs
            // are therefore asked for again on the next fetch rather than missed.
            var now = DateTime.Now;
            // The first fetch has no filter. Later ones send the round-trip "o" timestamp, which
            // keeps the offset and fractional seconds, escaped for the query string.
            var since = lastRefresh == null ? "" : "?since=" + Uri.EscapeDataString(lastRefresh.Value.ToString("o"));
            var response = await Send(url => _repository.GetAsync<ObservableCollection<KDSTicket>>(url + $"api/posts/{kdsCode}/tickets{since}"));
            if (response?.IsSuccess == true)
                _cacheData.LastTicketRefresh = now;
            return response?.Data;
        }

        public async Task<bool> PrintingPostExist(string kdscode)
        {
            var response = await Send(url => _repository.GetAsync<JObject>(url + $"api/posts/{kdscode}"));
            if (response?.IsSuccess != true)
                return false;
            // Kds_type from the server's JSON is stored as text, replacing the "0" default of
            // Settings.KdsType.
            Settings.KdsType = response.Data["Kds_type"].ToString();
            return true;
        }

        public Task<bool> TicketItemDelivered(List<OrderTicketItem> ticketItems, string kdsCode, bool printOrder, DateTime startTime)
            => Post($"api/posts/{kdsCode}/delivered", new { Ticket_item_ids = ticketItems.Select(x => x.Ticket_item_id), Print = printOrder, Start_time = startTime });

        public Task<bool> UnDoneTicket(List<OrderTicketItem> ticketItems, string kdsCode)
            => Post($"api/posts/{kdsCode}/undone", new { Ticket_item_ids = ticketItems.Select(x => x.Ticket_item_id) });

        async Task<bool> Post(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await Send(url => _repository.PostAsync<bool>(url + path, content));
            return response?.IsSuccess == true && response.Data;
        }

        /// <summary>
        /// Returns null when the server can't be reached; either way ConnectionExist follows.
        /// </summary>
        async Task<ResponseMessage<T>> Send<T>(Func<string, Task<ResponseMessage<T>>> call)
        {
            try
            {
                // The base URL ends with a slash, so each caller appends its path without a
                // leading one.
                var response = await call($"http://{Settings.ServerAddress}:{Settings.ServerPort}/");
                _cacheData.ConnectionExist = true;
                return response;
            }
            catch (Exception)
            {
                _cacheData.ConnectionExist = false;
                return null;
            }
        }
    }
}
