/*
 * Describes the JSON-RPC notifications read off the socket: a method name plus params that carry a
 * subscription number and an AppResult payload, mapped by exact property names.
 */
using System.Text.Json.Serialization;

public class JsonRpcWebsocketParams
{
    [JsonPropertyName("subscription")]
    public long Subscription { get; set; }

    [JsonPropertyName("result")]
    public AppResult Result { get; set; }
}


public class JsonRpcWebsocketResponse
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; }

    [JsonPropertyName("method")]
    public string Method { get; set; }

    [JsonPropertyName("params")]
    public JsonRpcWebsocketParams Params { get; set; }
}
