/*
 * A lazily created single instance reads config.json from StreamingAssets on the first GetConfig
 * call and caches it. A missing file or bad JSON throws at that call.
 */
using System.IO;
using System.Text.Json;
using UnityEngine;

public class Configuration
{
    private static Configuration instance;
    public static Configuration Instance => instance ??= new Configuration();

    private Config config;

    public Config GetConfig()
    {
        if (config == null)
        {
            string path = Path.Combine(Application.streamingAssetsPath, "config.json");
            // Property names are matched case-sensitively by default, so the JSON keys must read
            // WebSocketServerAddress and AppstoreApiUrl.
            config = JsonSerializer.Deserialize<Config>(File.ReadAllText(path));
            Debug.Log($"Configuration loaded from {path}");
        }
        return config;
    }

    public class Config
    {
        public string WebSocketServerAddress { get; set; }
        public string AppstoreApiUrl { get; set; }
    }
}
