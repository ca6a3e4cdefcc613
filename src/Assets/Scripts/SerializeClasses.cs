/*
 * JSON shapes for a key submission, sent as a "request" object holding a "mnemonic" field.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace InitData
{
    public class SubmitKeyPayload
    {
        [JsonPropertyName("request")]
        public SubmitKey submitKey { get; set; }
    }
    
    public class SubmitKey
    {
        [JsonPropertyName("mnemonic")]
        public string mnemonic { get; set; }
    }
}
