/*
 * Posts JSON-RPC 2.0 requests to the appstore URL taken from configuration in Awake, and returns
 * the parsed response. Every instance shares one static HttpClient.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using static SimpleJRPC;

public class HttpRequestNode : MonoBehaviour
{
    public string _appstoreApiUrl;
    private static readonly HttpClient httpClient = new HttpClient();

    void Awake()
    {
        _appstoreApiUrl = Configuration.Instance.GetConfig().AppstoreApiUrl;
    }

    public async Task<JsonRpcResponse> SendJsonRpcRequestAsync(string method, object parameters)
    {
        // Each request gets a fresh Guid as its id.
        var request = new JsonRpcRequest<object>("2.0", method, Guid.NewGuid(), parameters);
        var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");

        HttpResponseMessage httpResponse = await httpClient.PostAsync(_appstoreApiUrl, content);
        // A non-success HTTP status throws HttpRequestException before the body is read.
        httpResponse.EnsureSuccessStatusCode();

        var response = JsonSerializer.Deserialize<JsonRpcResponse>(await httpResponse.Content.ReadAsStringAsync());
        // An error object in the body becomes an exception naming the method, code and message, so
        // callers see only successful results.
        if (response.Error != null)
        {
            throw new Exception($"{method}: JSON-RPC error {response.Error.Code}: {response.Error.Message}");
        }
        return response;
    }
}
