/*
 * Holds the JSON-RPC message shapes: a generic request whose lower-case property names serialize
 * as the protocol's keys, and a response with result data or an error.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

public class SimpleJRPC
{
    public class JsonRpcRequest<T>
    {
        public string jsonrpc { get; set; }
        public string method { get; set; }
        public T @params { get; set; }
        public Guid id { get; set; }

        public JsonRpcRequest(string jsonrpc, string method, Guid id, T @params)
        {
            this.jsonrpc = jsonrpc;
            this.method = method;
            this.id = id;
            this.@params = @params;
        }
    }

    public class JsonRpcResponse
    {
        [JsonPropertyName("jsonrpc")]
        public string JsonRpc { get; set; }

        [JsonPropertyName("result")]
        public JsonRpcResult Result { get; set; }

        [JsonPropertyName("error")]
        public JsonRpcError Error { get; set; }

        [JsonPropertyName("id")]
        public JsonElement? Id { get; set; }
    }

    public class JsonRpcResult
    {
        /// <summary>
        /// Data stays a raw JsonElement, for callers to convert to the shape they expect.
        /// </summary>
        [JsonPropertyName("data")]
        public JsonElement Data { get; set; }
    }

    public class JsonRpcError
    {
        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
