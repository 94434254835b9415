// Stand-in for the game engine's platform services (UnityEngine): time, application settings,
// preferences, log, input, web requests and the device's Java bridge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>The device this runs as; a desktop player unless a run says otherwise.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetString(string key, string value) { lock (values) values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { lock (values) return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { lock (values) values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { lock (values) return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void DeleteAll() { lock (values) values.Clear(); }
    }

    public static class Debug
    {
        /// <summary>Where log lines go; the console unless a run sends them elsewhere.</summary>
        public static Action<string> Output = Console.Error.WriteLine;
        public static void Log(object message) { Output(message == null ? "Null" : message.ToString()); }
        /// <summary>
        /// Prefixes the level as text. Unity leaves the message as it is and marks warnings and
        /// errors by log type instead.
        /// </summary>
        public static void LogWarning(object message) { Output("Warning: " + message); }
        public static void LogError(object message) { Output("Error: " + message); }
    }

    /// <summary>The flight input: axes that the typed commands set.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        /// <summary>
        /// An axis that was never set reads 0 in this stub. Unity throws for an axis name that is
        /// not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) { lock (axes) return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static void SetAxis(string axisName, float value) { lock (axes) axes[axisName] = value; }
    }

    /// <summary>A web request run off the main thread. Only this machine (loopback) is reached; any
    /// other host fails at once, as it would on a device without network.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !isLoopback(uri))
            {
                error = "Cannot resolve destination host";
                done = true;
                return;
            }
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers.Where(h => h.Value != null))
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Interlocked.Increment(ref Engine.requestsInFlight);
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { error = e.GetBaseException().Message; }
                finally { done = true; Interlocked.Decrement(ref Engine.requestsInFlight); }
            });
        }

        static bool isLoopback(Uri uri)
        {
            IPAddress address;
            return uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address));
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !done; } }

        /// <summary>The image's size from a PNG header; data that is no image gives the engine's
        /// 8x8 placeholder.</summary>
        public Texture2D texture
        {
            get
            {
                // Only PNG sizes are read and no pixels are decoded, so a JPEG also comes out as
                // 8x8 here. Unity's WWW decodes both JPEG and PNG.
                byte[] b = bytes;
                bool png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
                int w = png ? b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19] : 8;
                int h = png ? b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] : 8;
                return new Texture2D(w, h) { name = url };
            }
        }
    }

    /// <summary>The device's Java objects: the classes the library names, answering as the device's
    /// own code would. PlayCodeStorage keeps its codes; UWebView records what it is told.</summary>
    public class AndroidJavaObject
    {
        public static readonly Dictionary<string, string> PlayCodes = new Dictionary<string, string>();
        public static readonly List<string> Calls = new List<string>();
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            lock (Calls) Calls.Add(className + "(" + string.Join(",", args) + ")");
        }

        public void Call(string methodName, params object[] args)
        {
            lock (Calls) Calls.Add(className + "." + methodName + "(" + string.Join(",", args) + ")");
            if (className == "com.playerio.PlayCodeStorage" && methodName == "setPlayCodes")
                lock (PlayCodes) PlayCodes[className] = (string)args[0];
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Call(methodName, args);
            if (className == "com.playerio.PlayCodeStorage" && methodName == "getPlayCodes")
                lock (PlayCodes) return (ReturnType)(object)(PlayCodes.TryGetValue(className, out string codes) ? codes : "");
            // Any other call is only recorded and returns the type's default. Unity calls the Java
            // method and returns its result.
            return default(ReturnType);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        /// <summary>Static calls; the web view's cookies come back empty.</summary>
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            // Ignores the class, method and arguments and records nothing, so a string result is
            // always this fixed text. Unity runs the named Java static method.
            object result = typeof(ReturnType) == typeof(string) ? (object)"A" : null;
            return (ReturnType)result;
        }
    }
}
