/*
 * Sends JSON, form-encoded, XML and binary requests through one static HttpClient and maps the
 * responses to typed results. Most methods return default or null on a non-success status instead
 * of throwing. Get and Delete attach a bearer token read per request from the local-storage key
 * "AuthToken". A 401 on Get deletes that token and navigates to /settings. Every constructor call
 * replaces the shared static client, so all instances use the one created last.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Services.Interfaces;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;

namespace TalsaFen.Core.Services.Logic
{
	public class HttpService : IHttpService
	{
		private readonly ILocalStorageService _localStorage;
		private readonly NavigationManager _navigationManager;

		// Define a property to hold the HttpClient instance
		private static HttpClient ApiClient { get; set; }


		/// <summary>
		/// Each new instance rebuilds ApiClient for every instance, because the client is static.
		/// </summary>
		public HttpService(ILocalStorageService localStorage, NavigationManager navigationManager)
		{
			_localStorage = localStorage;

			// Initialize the HttpClient instance
			InitializeClient();

			_navigationManager = navigationManager;
		}

		// Method to initialize the HttpClient instance
		private static void InitializeClient()
		{
			// No BaseAddress is set, so a relative URL makes requests fail and callers must pass
			// absolute URLs.
			ApiClient = new HttpClient();
			ApiClient.DefaultRequestHeaders.Accept.Clear();
			ApiClient.DefaultRequestHeaders.Accept.Add(
				new MediaTypeWithQualityHeaderValue("application/json"));
		}

		public async Task<T> Get<T>(string url)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, url);
			try
			{
				// The header is added only when a token object is stored. Without one, the request
				// goes unauthenticated.
				if (await _localStorage.GetItemAsync<AuthenticationModel>("AuthToken") is { } tokenInfo)
					request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenInfo.access_token);
			}
			// The app's start and resume call this outside any page, where local storage cannot be read.
			catch (InvalidOperationException) { }
			// Network failures from SendAsync propagate, since nothing here catches them.
			HttpResponseMessage httpResponse = await ApiClient.SendAsync(request);
			if (httpResponse != null)
			{
				// Only 200 is deserialised. Other success codes such as 204 fall through and
				// return default.
				if (httpResponse.StatusCode == HttpStatusCode.OK)
				{
					using HttpContent content = httpResponse.Content;
					return await content.ReadFromJsonAsync<T>();
				}
				else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
				{
					// Removing the token first means any later Get after the redirect carries no
					// Authorization header.
					await _localStorage.RemoveItemAsync("AuthToken");
					_navigationManager.NavigateTo("/settings");
				}

				return default(T);
			}
			return default(T);
		}

		public async Task<HttpStatusCode> Post<T>(string url, object value)
		{
			// No Authorization header is added here. Only the status code is returned, and
			// transport exceptions propagate.
			var response = await ApiClient.PostAsync(url,
				new StringContent(JsonSerializer.Serialize(value),
				Encoding.UTF8, "application/json"));
			return response.StatusCode;
		}

		public async Task<HttpStatusCode> Delete(string url)
		{
			var request = new HttpRequestMessage(HttpMethod.Delete, url);
			// Unlike Get, this storage read is not wrapped, so a failure to read local storage
			// propagates from Delete.
			var tokenInfo = await _localStorage.GetItemAsync<AuthenticationModel>("AuthToken");
			if (tokenInfo != null)
			{
				// The bearer token goes on this request only, not on the shared client.
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenInfo.access_token);
			}
			var response = await ApiClient.SendAsync(request);
			return response.StatusCode;
		}

		public async Task<T> PostUrlEncoded<T>(string url, IDictionary<string, string> postData)
		{
			if (postData == null)
			{
				throw new ArgumentNullException("postData");
			}
			FormUrlEncodedContent content = new FormUrlEncodedContent(postData);
			try
			{
				// After clearing, the request carries exactly this one Content-Type header.
				content.Headers.Clear();
				content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
				HttpResponseMessage response = await ApiClient.PostAsync(url, content);
				switch (response.StatusCode)
				{
					// Only 200 yields a parsed body. 204 and every other status return default, so
					// the caller cannot tell them apart.
					case HttpStatusCode.OK:
						{
							using (HttpContent responseContent = response.Content)
							{
								return await responseContent.ReadFromJsonAsync<T>();
							}
						}
					case HttpStatusCode.NoContent:
						return default(T);
					default:
						return default(T);
				}
			}
			finally
			{
				if (content != null)
				{
					// Runs even when PostAsync throws, so the form content is released on every
					// path.
					content.Dispose();
				}
			}
		}


		public async Task<T> PostAsync<T>(string url, Object jsonObject)
		{
			// Every exception, including JSON errors, becomes default. For example, a 204 with T =
			// bool returns true, while a 500 returns false, the default for bool.
			try
			{
				var content = new StringContent(JsonSerializer.Serialize(jsonObject), Encoding.UTF8, "application/json");
				using (HttpResponseMessage response = await ApiClient.PostAsync(url, content))
				{
					if (response.IsSuccessStatusCode)
					{
						string responseData = await response.Content.ReadAsStringAsync();

						if (string.IsNullOrEmpty(responseData))
						{
							if (typeof(T) == typeof(bool))
							{
								return (T)(object)response.IsSuccessStatusCode;
							}
							return default;
						}

						// This uses default JsonSerializer options, which match property names
						// case-sensitively. ReadFromJsonAsync in Get uses web defaults, which
						// match case-insensitively.
						return JsonSerializer.Deserialize<T>(responseData);
					}
					else
					{
						return default;
					}
				}
			}
			catch (Exception)
			{
				return default;
			}
		}

		public async Task<T> PostSOAPAsync<T>(string url, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
		{
			try
			{
				var content = new FormUrlEncodedContent(keyValuePairs);
				HttpResponseMessage response = await ApiClient.PostAsync(url, content);

				// Throwing inside the try sends non-success statuses to the catch, so they too
				// return default.
				if (!response.IsSuccessStatusCode)
					throw new Exception($"Error: {response.StatusCode}");

				var responseContentString = await response.Content.ReadAsStringAsync();
				// XML that does not match T is also caught, and the call returns default.
				return DeserializeXml<T>(responseContentString);
			}
			catch (Exception)
			{
				return default;
			}
		}



		public async Task<byte[]> GetFileAsync(string url)
		{
			// Exceptions from GetAsync propagate, and every status other than 200 returns null.
			HttpResponseMessage response = await ApiClient.GetAsync(url);
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					{
						using (HttpContent content = response.Content)
						{
							return await content.ReadAsByteArrayAsync();
						}
					}
				case HttpStatusCode.NoContent:
					return null;
				default:
					return null;
			}
		}

		public async Task<byte[]> GetByteAsync(string url)
		{
			try
			{
				// A new client is used here instead of ApiClient, so no JSON Accept header is
				// sent. GetByteArrayAsync throws on a non-success status, which the catch turns
				// into null.
				var httpClient = new HttpClient();
				return await httpClient.GetByteArrayAsync(url);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task<byte[]> GetFileWithPayloadAsync(string url, string payload)
		{
			// new Uri(url) needs an absolute URL and throws UriFormatException otherwise. The JSON
			// payload travels as the body of a GET request.
			HttpRequestMessage requestMessage = new HttpRequestMessage
			{
				Method = HttpMethod.Get,
				RequestUri = new Uri(url),
				Content = new StringContent(payload, Encoding.UTF8, "application/json")
			};
			HttpResponseMessage response = await ApiClient.SendAsync(requestMessage);
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					{
						using (HttpContent content = response.Content)
						{
							return await content.ReadAsByteArrayAsync();
						}
					}
				case HttpStatusCode.NoContent:
					return null;
				default:
					return null;
			}
		}

		public async Task<byte[]> GetFileWithPostAsync(string url, string payload)
		{
			try
			{
				var content = new StringContent(payload, Encoding.UTF8, "application/json");
				HttpResponseMessage response = await ApiClient.PostAsync(url, content);

				switch (response.StatusCode)
				{
					case HttpStatusCode.OK:
						return await response.Content.ReadAsByteArrayAsync();

					case HttpStatusCode.NoContent:
						return null;

					default:
						return null;
				}
			}
			catch (HttpRequestException)
			{
				return null;
			}
		}

		/// <summary>
		/// The XML root must match T's serializer mapping, or Deserialize throws
		/// InvalidOperationException. PostSOAPAsync catches that, while direct callers receive it.
		/// </summary>
		public static T DeserializeXml<T>(string xml)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			// DOCTYPE declarations are skipped and no resolver is set, so external resources named
			// in the XML are not fetched.
			var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

			using (StringReader stringReader = new StringReader(xml))
			using (XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings))
			{
				return (T)serializer.Deserialize(xmlReader);
			}
		}


	}
}
