/*
 * Sends GET and POST requests through one shared HttpClient with a ten-second timeout and wraps
 * each response as a ResponseMessage. The JSON body is deserialized only for a success status.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prepare_v2.Helpers;
using Prepare_v2.Interfaces;

namespace Prepare_v2.Services
{
    public class GenericRepository : IGenericRepository
    {
        /// <summary>
        /// Shared by all instances. A request that runs past ten seconds ends in an exception,
        /// which Service.Send turns into a lost connection.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public Task<ResponseMessage<T>> GetAsync<T>(string uri, bool useToken = false) where T : new() => GetAsyncCanc<T>(uri, CancellationToken.None, useToken);

        public async Task<ResponseMessage<T>> GetAsyncCanc<T>(string uri, CancellationToken cancellationToken, bool useToken = false) where T : new()
            => await Read<T>(await client.GetAsync(uri, cancellationToken));

        public async Task<ResponseMessage<T>> PostAsync<T>(string uri, StringContent content, bool useToken = false) where T : new()
            => await Read<T>(await client.PostAsync(uri, content));

        static async Task<ResponseMessage<T>> Read<T>(HttpResponseMessage response) where T : new()
        {
            var body = await response.Content.ReadAsStringAsync();
            return new ResponseMessage<T>
            {
                IsSuccess = response.IsSuccessStatusCode,
                StatusCode = response.StatusCode,
                Data = response.IsSuccessStatusCode && body.Length > 0 ? JsonConvert.DeserializeObject<T>(body) : new T()
            };
        }
    }
}
