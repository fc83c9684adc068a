using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using FenreNia.Integration.ApiClient.Enums;
using FenreNia.Integration.OperationResult;
using NLog;

namespace FenreNia.Integration.ApiClient
{
    /// <summary>
    /// JSON over HTTP relative to a base address. Calls never throw: a failed call is an error
    /// result whose StatusDetails[0] is the response body.
    /// </summary>
    public class ApiClient
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly HttpClient _httpClient;
        private readonly ILogger _logger;
        private ApiClientAuthenticationType _authenticationType = ApiClientAuthenticationType.None;
        private string _token;

        public ApiClient(string baseUrl, ILogger logger)
        {
            _logger = logger;
            _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/") };
        }

        public void SetTokenAuthentication(string token)
        {
            _authenticationType = ApiClientAuthenticationType.Token;
            _token = token;
        }

        public Task<OperationResultScalar<T>> PostAsync<T>(string path, object body)
        {
            return SendAsync<T>(ApiClientHttpMethod.POST, path, body);
        }

        public Task<OperationResultScalar<T>> GetScalarAsync<T>(string path)
        {
            return SendAsync<T>(ApiClientHttpMethod.GET, path, null);
        }

        private async Task<OperationResultScalar<T>> SendAsync<T>(ApiClientHttpMethod method, string path, object body)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method.ToString()), path))
                {
                    if (_authenticationType == ApiClientAuthenticationType.Token)
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                    }

                    if (method.HasContent())
                    {
                        string json = body == null ? "{}" : JsonSerializer.Serialize(body, body.GetType());
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }

                    _logger?.Trace($"{method} {path}");
                    using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            _logger?.Error($"{method} {path}: {(int)response.StatusCode} {responseBody}");
                            return OperationResultScalar<T>.CreateError(
                                $"{(int)response.StatusCode} {response.ReasonPhrase}", new List<string> { responseBody });
                        }

                        return OperationResultScalar<T>.CreateSuccessful(JsonSerializer.Deserialize<T>(responseBody, JsonOptions));
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                return OperationResultScalar<T>.CreateError(e);
            }
        }
    }
}
