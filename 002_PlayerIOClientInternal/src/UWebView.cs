/*
 * An abstract native web view for Unity on iPhone and Android, with one nested implementation per
 * platform that Create chooses. Each instance creates a uniquely named GameObject carrying a
 * callback receiver component. The object's full scene path goes to the native side so events can
 * be addressed to it. The receiver calls TriggerEvent, which forwards each event to the Callback
 * delegate. Dispose destroys the receiver object and lets the subclass release its native view.
 */
using PlayerIOClient;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PlayerIOClient.Internal
{
    internal abstract class UWebView : IDisposable
    {
        public enum CallbackType { PageLoaded = 0, MessageFromPage = 1 }

        protected readonly string CallbackReceiverPath;
        protected readonly GameObject CallbackReceiver;

        /// <summary>
        /// Must be set before native events arrive; TriggerEvent calls it without a null check, so
        /// a null Callback throws there.
        /// </summary>
        public CallbackDelegate Callback;

        public abstract String JSBridgeString { get; }

        public static bool IsSupported
        {
            get
            {
                switch (UnityEngine.Application.platform)
                {
                    case UnityEngine.RuntimePlatform.IPhonePlayer:
                    case UnityEngine.RuntimePlatform.Android:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// parent only sets where the receiver object sits in the scene hierarchy. Any platform
        /// other than iPhone or Android throws ApplicationException. Since IsSupported lists the
        /// same two platforms, the not-supported message is the one that is thrown.
        /// </summary>
        public static UWebView Create(GameObject parent = null)
        {
            UWebView returnValue = null;
            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    {
                        returnValue = new UWebViewIOS(parent);
                        break;
                    }
                case RuntimePlatform.Android:
                    {
                        returnValue = new UWebViewAndroid_JSBridge(parent);
                        break;
                    }
            }
            if (returnValue != null) return returnValue;
            if (IsSupported)
            {
                throw new ApplicationException("UWebView is marked as supported, but shouldn't be in " + UnityEngine.Application.platform);
            }
            else
            {
                throw new ApplicationException("UWebView is not supported in the current environment. Only supported in iOS and Android");
            }
        }


        protected UWebView(GameObject parent)
        {
            // The GUID in the name keeps every receiver distinct, so native code addressing it by
            // path reaches this instance only.
            CallbackReceiver = new GameObject("UWebView-" + Guid.NewGuid().ToString().Replace("-", ""));
            if (parent != null)
            {
                CallbackReceiver.transform.parent = parent.transform;
            }
            var c = CallbackReceiver.AddComponent<__PlayerIO_UWebView_CallbackReceiver>();
            // The component keeps this view as Owner, so events it receives can reach
            // TriggerEvent.
            c.Owner = this;
            GameObject g = CallbackReceiver;
            // Builds the path from this object up to the root by prepending parent names. A
            // receiver named UWebView-abc under an object named Canvas gives /Canvas/UWebView-abc.
            CallbackReceiverPath = "/" + g.name;
            while (g.transform.parent != null)
            {
                g = g.transform.parent.gameObject;
                CallbackReceiverPath = "/" + g.name + CallbackReceiverPath;
            }
        }

        internal void TriggerEvent(CallbackType type, String data)
        {
            Callback(type, data);
        }

        public abstract void Navigate(String url);
        public abstract void UpdateDisplay(int top, int left, int width, int height, bool webViewVisible, bool loadingVisible);

        public abstract Dictionary<string, string> GetCookies(string domain);

        internal virtual void OnUpdate() { }
        internal virtual void OnGUI() { }

        protected abstract void Cleanup();

        public void Dispose()
        {
            // Unity's equality treats a destroyed object as null, so once the destroy has taken
            // effect, a later Dispose skips Cleanup.
            if (CallbackReceiver != null)
            {
                GameObject.Destroy(CallbackReceiver);
                Cleanup();
            }
        }

        public delegate void CallbackDelegate(CallbackType type, String arguments);

        private class UWebViewIOS : UWebView
        {
            /// <summary>
            /// Native handle from the iOS plugin. It becomes IntPtr.Zero after Cleanup, and
            /// Navigate and UpdateDisplay check for zero and then do nothing.
            /// </summary>
            private IntPtr webview;

            public UWebViewIOS(GameObject parent = null) : base(parent)
            {
                // The native view is given the receiver's scene path so it can send events back to
                // that object.
                webview = __PlayerIO_UWebView_IOS_Init(CallbackReceiverPath);
            }

            public override String JSBridgeString
            {
                get
                {
                    return "uwebviewios";
                }
            }

            public override void Navigate(String url)
            {
                if (webview != IntPtr.Zero)
                {
                    __PlayerIO_UWebView_IOS_Navigate(webview, url);
                }
            }

            public override void UpdateDisplay(int top, int left, int width, int height, bool webViewVisible, bool loadingVisible)
            {
                if (webview != IntPtr.Zero)
                {
                    __PlayerIO_UWebView_IOS_UpdateDisplay(webview, top, left, width, height, webViewVisible, loadingVisible);
                }
            }

            protected override void Cleanup()
            {
                __PlayerIO_UWebView_IOS_Cleanup(webview);
                webview = IntPtr.Zero;
            }

            public override Dictionary<string, string> GetCookies(string domain)
            {
                if (!domain.StartsWith("http"))
                {
                    domain = "https://" + domain;
                    if (!domain.EndsWith("/")) domain += "/";
                }
                String unparsedCookies = __PlayerIO_UWebView_IOS_GetCookies(domain);
                // Cookies come back from native code in the StringDictionary format. A string that
                // fails to decode yields a map with only an error entry.
                return StringDictionary.DecodeStringDictionary(unparsedCookies);
            }

            #region Invocations of the webview native library
            /// <summary>
            /// The __Internal name binds these declarations to functions linked statically into the
            /// iOS player instead of a separately loaded library.
            /// </summary>
            [DllImport("__Internal")]
            private static extern IntPtr __PlayerIO_UWebView_IOS_Init(String gameObject);

            [DllImport("__Internal")]
            private static extern void __PlayerIO_UWebView_IOS_Navigate(IntPtr instance, String url);

            [DllImport("__Internal")]
            private static extern int __PlayerIO_UWebView_IOS_UpdateDisplay(IntPtr instance, int top, int left, int width, int height, bool webViewVisible, bool loadingVisible);

            [DllImport("__Internal")]
            private static extern String __PlayerIO_UWebView_IOS_GetCookies(String domain);

            [DllImport("__Internal")]
            private static extern void __PlayerIO_UWebView_IOS_Cleanup(IntPtr instance);
            #endregion
        }

        private class UWebViewAndroid_JSBridge : UWebView
        {
            /// <summary>
            /// Set by the constructor and cleared by Cleanup; each method checks it before calling
            /// into Java.
            /// </summary>
            private AndroidJavaProxy webView;
            public UWebViewAndroid_JSBridge(GameObject parent = null) : base(parent)
            {
                webView = new AndroidJavaProxy();
                // The receiver path is the single constructor argument given to the Java class, so
                // Java code can address events to this view's receiver.
                webView.Setup("com.playerio.UWebView", CallbackReceiverPath);
            }


            public override string JSBridgeString
            {
                get
                {
                    return "uwebviewandroidjsbridge";
                }
            }



            public override void Navigate(string url)
            {
                if (webView != null)
                {
                    webView.Call("Navigate", url);
                }
            }

            public override void UpdateDisplay(int top, int left, int width, int height, bool webViewVisible, bool loadingVisible)
            {
                if (webView != null)
                {
                    // The six values go to the Java method as its argument list, in the order the
                    // signature declares them.
                    webView.Call("UpdateDisplay", top, left, width, height, webViewVisible, loadingVisible);
                }
            }

            protected override void Cleanup()
            {
                // The receiver is destroyed only at the end of the frame, so a second Dispose in the
                // same frame comes here again.
                if (webView != null)
                {
                    webView.Call("Cleanup");
                }
                // Clearing the proxy makes later Navigate, UpdateDisplay and Cleanup calls do nothing.
                webView = null;
            }

            public override Dictionary<string, string> GetCookies(string domain)
            {
                // A static Java call that does not use webView, so cookies can still be read after
                // Cleanup has cleared the proxy.
                String unparsedCookies = AndroidJavaProxy.CallStatic<String>("com.playerio.UWebView", "GetCookies", domain);
                return StringDictionary.DecodeStringDictionary(unparsedCookies);
            }
        }
    }
}
#pragma warning restore 1591 //Ignore missing xmldoc
