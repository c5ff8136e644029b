/*
 * HTTP client contract: typed get and post calls, a SOAP post built from key-value pairs,
 * URL-encoded form posts, and four calls that return raw bytes.
 */
using System.Net;

namespace TalsaFen.Core.Services.Interfaces;

public interface IHttpService
{
    Task<T> Get<T>(string url);
    /// <summary>
    /// T appears in no parameter, so C# cannot infer it and callers must name it, even though only
    /// a status code comes back.
    /// </summary>
    Task<HttpStatusCode> Post<T>(string url, object value);
    Task<T> PostAsync<T>(string url, object jsonObject);
    Task<T> PostSOAPAsync<T>(string url, IEnumerable<KeyValuePair<string, string>> keyValuePairs);
    Task<HttpStatusCode> Delete(string url);
    Task<T> PostUrlEncoded<T>(string url, IDictionary<string, string> postData);
    Task<byte[]> GetFileAsync(string url);
    Task<byte[]> GetByteAsync(string url);
    Task<byte[]> GetFileWithPayloadAsync(string url, string payload);
    Task<byte[]> GetFileWithPostAsync(string url, string payload);
}
