using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PlayerIOClient.Internal
{
    /// <summary>
    /// Shows a dialog page in a native web view. The page's first StringDictionary message is the
    /// result: it reaches the callback once, and the view is disposed.
    /// </summary>
    static class UWebViewDialog
    {
        public static void Show(string dialog, Dictionary<string, string> options, string apiToken, Action<Dictionary<string, string>> callback)
        {
            UWebView view = UWebView.Create();
            bool answered = false;
            view.Callback = delegate (UWebView.CallbackType type, string data)
            {
                if (type != UWebView.CallbackType.MessageFromPage || answered) return;
                answered = true;
                view.Dispose();
                callback(StringDictionary.DecodeStringDictionary(data));
            };
            var url = new StringBuilder(PlayerIOClient.PlayerIO.ApiEndpoint).Append("/dialog/").Append(Uri.EscapeDataString(dialog));
            url.Append("?bridge=").Append(view.JSBridgeString).Append("&token=").Append(Uri.EscapeDataString(apiToken ?? ""));
            foreach (var option in options)
                url.Append("&").Append(Uri.EscapeDataString(option.Key)).Append("=").Append(Uri.EscapeDataString(option.Value ?? ""));
            view.Navigate(url.ToString());
        }
    }

    /// <summary>
    /// The engine object that a web page addresses by Path to hand back a dialog result.
    /// </summary>
    class __PlayerIO_UnityInterop : MonoBehaviour
    {
        private static __PlayerIO_UnityInterop instance;

        public static __PlayerIO_UnityInterop Get()
        {
            if (instance == null)
                instance = new GameObject("__PlayerIO_UnityInterop").AddComponent<__PlayerIO_UnityInterop>();
            return instance;
        }

        public string Path { get { return "/" + gameObject.name; } }

        public void JavascriptPlayerIOCallback(string result)
        {
            Dialogs.JavascriptPlayerIOCallback(result);
        }
    }

    /// <summary>
    /// Receives the native web view's events, which the device sends to this object by name.
    /// </summary>
    class __PlayerIO_UWebView_CallbackReceiver : MonoBehaviour
    {
        public UWebView Owner;

        public void PageLoaded(string url) { Owner.TriggerEvent(UWebView.CallbackType.PageLoaded, url); }
        public void MessageFromPage(string message) { Owner.TriggerEvent(UWebView.CallbackType.MessageFromPage, message); }

        void Update() { Owner.OnUpdate(); }
        void OnGUI() { Owner.OnGUI(); }
    }
}
