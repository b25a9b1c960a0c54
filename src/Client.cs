/*
 * Wraps one HttpClient that calls a JSON API authenticated by an x-api-key header. Each public API
 * method pairs a verb and a relative path with request and response types, then hands off to
 * CreateResponse. For GET and DELETE, the request's properties become a query string through
 * ToQueryString. For POST and PUT, the request is sent as a JSON body using the shared serializer
 * options. A 200 body is deserialized into the response type, and every other outcome throws
 * BeldezoClientException. Player ids looked up by unique id are cached for the lifetime of the
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Player;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Template;
using Beldezo.Net.Client.Protocol.RequestAndResponse.Token;
using Beldezo.Net.Client.Protocol.DTO;

namespace Beldezo.Net.Client.Http {
    public class Client: IClient {
        /// <summary>
        /// Each Client owns one HttpClient, whose base address and default headers are set once in
        /// the constructor and shared by every request.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Filled only by GetPlayerIdForUniqueId and only with non-empty ids; entries are never
        /// removed, and the concurrent dictionary lets overlapping async calls read and write it.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _playerUidToPid = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Response fields match regardless of case, and enums are written and read as camelCase
        /// strings; the true flag also accepts integer enum values when reading.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions {
            PropertyNameCaseInsensitive = true,
            Converters = {new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true)}
        };

        /// <summary>
        /// Every API path is relative, so Uri resolution applies: a baseUrl without a trailing
        /// slash drops its last segment when a path such as token/mint is appended.
        /// </summary>
        public Client(string apiKey, string baseUrl) {
            _client.BaseAddress = new Uri(baseUrl);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Add("x-api-key", apiKey);
            _client.DefaultRequestHeaders.Add("Accept", "application/json");
        }


        #region API METHODS

        /// <summary>
        /// Creates a new asset.
        /// </summary>
        /// <exception cref="BeldezoClientException"></exception>
        public Task<TokenMintResponse> TokenMint<TProps>(TokenMintRequest<TProps> request) where TProps : IProps =>
            CreateResponse<TokenMintRequest<TProps>, TokenMintResponse>("post", "token/mint", request);

        /// <summary>
        /// Mutations use PUT, so the request travels as a JSON body rather than as query
        /// parameters.
        /// </summary>
        public Task<TokenMutateResponse> TokenMutate(TokenMutateRequest request) =>
            CreateResponse<TokenMutateRequest, TokenMutateResponse>("put", "token/mutate", request);


        /// <summary>
        /// Burn an asset.
        /// </summary>
        /// <exception cref="BeldezoClientException"></exception>
        public async Task<TokenBurnResponse> TokenBurn(TokenBurnRequest request) =>
            await CreateResponse<TokenBurnRequest, TokenBurnResponse>("post", "token/burn", request);
            
        /// <summary>
        /// Creates a new token template.
        /// </summary>
        /// <exception cref="BeldezoClientException"></exception>
        public Task<TemplateCreateResponse> TemplateCreate<TProps>(TemplateCreateRequest<TProps> request) where TProps : IProps =>
            CreateResponse<TemplateCreateRequest<TProps>, TemplateCreateResponse>("post", "template/create", request);

        public Task<TemplateMutateResponse> TemplateMutate(TemplateMutateRequest request) =>
            CreateResponse<TemplateMutateRequest, TemplateMutateResponse>("put", "template/mutate", request);

        /// <summary>
        /// Same endpoint as TemplateGetListTyped; only the type the response body is deserialized
        /// into differs.
        /// </summary>
        public Task<TemplateGetResponse> TemplateGetList(TemplateGetRequest request) =>
            CreateResponse<TemplateGetRequest, TemplateGetResponse>("get", "template/get-all", request);

        public Task<TemplateGetResponse<TProps>> TemplateGetListTyped<TProps>(TemplateGetRequest request) where TProps : IProps =>
            CreateResponse<TemplateGetRequest, TemplateGetResponse<TProps>>("get", "template/get-all", request);

        public Task<PlayerCreateResponse> PlayerCreate(PlayerCreateRequest request) =>
            CreateResponse<PlayerCreateRequest, PlayerCreateResponse>("post", "player/create", request);

        /// <summary>
        /// Fetch player inventory.
        /// </summary>
        /// <exception cref="BeldezoClientException"></exception>
        public Task<PlayerGetInventoryResponse> PlayerGetInventory(PlayerGetInventoryRequest request) => CreateResponse<PlayerGetInventoryRequest, PlayerGetInventoryResponse>("get", "player/get-inventory", request);

        /// <summary>
        /// A cached id skips the network call entirely. A null or empty result is not cached, so
        /// the next call with the same unique id sends the request again.
        /// </summary>
        public async Task<string> GetPlayerIdForUniqueId(string uniqueId) {
            if (_playerUidToPid.ContainsKey(uniqueId))
                return _playerUidToPid[uniqueId];
            var res = await CreateResponse<PlayerGetIdRequest, PlayerGetIdResponse>("get", "player/get-id", new PlayerGetIdRequest(uniqueId));
            if(!string.IsNullOrEmpty(res?.PlayerId))
                _playerUidToPid[uniqueId] = res.PlayerId;
            // Returns null when the response body deserializes to null.
            return res?.PlayerId;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends the request with the given verb and returns the body deserialized as TResponse.
        /// Any status other than 200 throws BeldezoClientException, including other 2xx codes.
        /// </summary>
        async Task<TResponse> CreateResponse<TRequest, TResponse>(string method, string path, TRequest request) {
            // Stays null if method is none of the four handled verbs, which leads to the "No api
            // response" exception below.
            HttpResponseMessage res = null;
            // The elapsed time logged below covers only sending the request and receiving the
            // response, not reading the body.
            var sw = Stopwatch.StartNew();
            string queryString = null;
            switch (method) {
                case "get": {
                    // Produces, for example, template/get-all?name=value from the request's
                    // non-null properties.
                    queryString = FormatPathWithParams(path, request);
                    res = await _client.GetAsync(queryString);
                    break;
                }
                case "post":
                    Console.WriteLine("Request");
                    // A separate JsonContent is built only to log the serialized body;
                    // PostAsJsonAsync serializes the request again for the actual send.
                    Console.WriteLine(await JsonContent.Create(request, options: _jsonSerializerOptions).ReadAsStringAsync());
                    res = await _client.PostAsJsonAsync(path, request, _jsonSerializerOptions);
                    break;
                case "put":
                    res = await _client.PutAsJsonAsync(path, request, _jsonSerializerOptions);
                    break;
                case "delete": {
                    queryString = FormatPathWithParams(path, request);
                    res = await _client.DeleteAsync(queryString);
                    break;
                }
            }
            Console.WriteLine("{0} {1} - time {2} milliseconds", method, queryString ?? path, sw.ElapsedMilliseconds);
            if (res == null) {
                Console.WriteLine("No api response");
                throw new BeldezoClientException("No api response");
            }
            // Disposes the response on every exit path, including each throw below.
            using (res)
            switch (res.StatusCode) {
                case System.Net.HttpStatusCode.OK:
                    Console.WriteLine("Response");
                    Console.WriteLine(await res.Content.ReadAsStringAsync());
                    // This works after the ReadAsStringAsync above because the default send has
                    // already buffered the content, so it can be read a second time.
                    return await res.Content.ReadFromJsonAsync<TResponse>(_jsonSerializerOptions);
                case System.Net.HttpStatusCode.InternalServerError:
                    ErrorResponse err;
                    try {
                        // Uses default options, so field names match case-sensitively here. A body
                        // that is not JSON falls through to default, which rethrows with the
                        // status code and the raw text.
                        err = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                    } catch (JsonException) {
                        goto default;
                    }
                    Console.WriteLine("InternalServerError: {0}", err?.message);
                    throw new BeldezoClientException(err?.message);
                default:
                    Console.WriteLine("Invalid api response code. StatusCode={0}", res.StatusCode);
                    var str = await res.Content.ReadAsStringAsync();
                    Console.WriteLine(str);
                    throw new BeldezoClientException($"Invalid api response code. StatusCode={res.StatusCode}, {str}");
            }
        }
        /// <summary>
        /// When every property is null, the result ends in a bare "?", for example
        /// player/get-inventory?.
        /// </summary>
        private static string FormatPathWithParams<TRequest>(string path, TRequest request) => $"{path}?{request.ToQueryString()}";
        
        #endregion
    }
}
