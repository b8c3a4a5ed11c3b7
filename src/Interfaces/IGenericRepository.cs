/*
 * Declares asynchronous get and post calls by URI, each wrapping a result of type T in
 * ResponseMessage; T must have a parameterless constructor.
 */
using Prepare_v2.Helpers;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Prepare_v2.Interfaces
{
    public interface IGenericRepository
    {
        Task<ResponseMessage<T>> GetAsync<T>(string uri, bool useToken = false) where T : new();

        /// <summary>
        /// Same shape as GetAsync, but also takes a CancellationToken.
        /// </summary>
        Task<ResponseMessage<T>> GetAsyncCanc<T>(string uri, CancellationToken cancellationToken, bool useToken = false) where T : new();

        Task<ResponseMessage<T>> PostAsync<T>(string uri, StringContent content, bool useToken = false) where T : new();
    }
}
