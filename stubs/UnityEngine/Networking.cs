// Stand-in for Unity's web requests and asset bundles: a real HTTP GET, and bundles in a plain JSON format of this stand-in's own.
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
    public class DownloadHandler {
        public string text;
    }

    public class UnityWebRequest {
        static readonly HttpClient client = new HttpClient();

        string url;
        public bool isNetworkError, isHttpError;
        public string error;
        public readonly DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri) {
            return new UnityWebRequest { url = uri };
        }

        public AsyncOperation SendWebRequest() {
            AsyncOperation op = new AsyncOperation();
            Task.Run(async () => {
                try {
                    HttpResponseMessage response = await client.GetAsync(url);
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    isHttpError = (int)response.StatusCode >= 400;
                    if (isHttpError) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                } catch (Exception e) {
                    isNetworkError = true;
                    error = e.Message;
                }
                op.isDone = true;
            });
            return op;
        }

        // Unity's releases the request's native memory; this one holds none.
        public void Dispose() {
        }
    }

    public static class UnityWebRequestAssetBundle {
        public static UnityWebRequest GetAssetBundle(string uri) {
            return UnityWebRequest.Get(uri);
        }
    }

    public static class DownloadHandlerAssetBundle {
        public static AssetBundle GetContent(UnityWebRequest www) {
            return new AssetBundle(www.downloadHandler.text);
        }
    }
}

namespace UnityEngine {
    public class AssetBundleRequest : AsyncOperation {
        public Object[] allAssets;
    }

    // A bundle is a JSON list of assets: [{"type": "Game", "index": 0, "gameName": "...", ...}], each key but "type" a public field.
    public class AssetBundle : Object {
        readonly string json;

        internal AssetBundle(string json) {
            this.json = json;
        }

        public AssetBundleRequest LoadAllAssetsAsync() {
            JsonElement[] assets = JsonSerializer.Deserialize<JsonElement[]>(json);
            // In this stub the request completes at once with isDone already set, where Unity's
            // request loads over later frames.
            return new AssetBundleRequest { allAssets = assets.Select(Load).ToArray(), isDone = true };
        }

        static Object Load(JsonElement asset) {
            Type type = typeof(AssetBundle).Assembly.GetType(asset.GetProperty("type").GetString());
            Object o = (Object)Activator.CreateInstance(type);
            foreach (JsonProperty p in asset.EnumerateObject().Where(p => p.Name != "type")) {
                var field = type.GetField(p.Name);
                field.SetValue(o, p.Value.Deserialize(field.FieldType));
            }
            return o;
        }
    }
}
