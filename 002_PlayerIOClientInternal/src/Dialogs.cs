/*
 * Shows named dialogs and sends their results to a caller's callback. Web players do this through
 * script evaluated in the hosting page. A global callback function is installed once, and each
 * dialog is started with a fresh callback id. The page later sends the result back as an encoded
 * string to JavascriptPlayerIOCallback, which finds the callback by that id in the static
 * savedCallbacks table. On iPhone and Android the work goes to UWebViewDialog, and any other
 * platform gets a PlayerIOError. Strings placed into script are escaped by jsonEncode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
#pragma warning disable 1591 //Ignore missing xmldoc

namespace PlayerIOClient.Internal
{
    internal class Dialogs
    {
        /// <summary>
        /// Pending web-player callbacks, keyed by a 32-character lowercase hex id. An entry is
        /// removed when its result arrives, so each callback runs at most once.
        /// </summary>
        private static Dictionary<string, Action<Dictionary<string, string>>> savedCallbacks = new Dictionary<string, Action<Dictionary<string, string>>>();
        /// <summary>
        /// Static, so it is shared by all dialogs. It is set once the global callback function has
        /// been sent to the page, which means that function is sent only once per process.
        /// </summary>
        private static bool addedCallbackGlue = false;

        public static __PlayerIO_UnityInterop Get()
        {
            return __PlayerIO_UnityInterop.Get();
        }

        public static void ShowDialog(String dialog, Dictionary<string, string> options, string apiToken, Action<Dictionary<string, string>> callback)
        {
            // The platform dialog paths get an empty map instead of null.
            if (options == null) options = new Dictionary<string, string>();
            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                    {
                        // Web players need the evaluator because every step of the dialog is a
                        // script string run in the page.
                        if (PlayerIO.JavaScriptEvaluator == null) { throw new InvalidOperationException("A valid javascript evaluator (i.e. UnityEngine.Application.ExternalEval) is required for WebPlayers."); }
                        javascriptDialog(dialog, options, apiToken, callback);
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    {
                        UWebViewDialog.Show(dialog, options, apiToken, callback);
                        break;
                    }
                default:
                    {
                        throw new PlayerIOError(ErrorCode.GeneralError,
                            "Can't show dialog '" + dialog + "', the dialog system is not available on "
                            + UnityEngine.Application.platform.ToString() + ".");
                    }
            }
        }

        private static void javascriptDialog(string dialog, Dictionary<string, string> arguments, string apiToken, Action<Dictionary<string, string>> callback)
        {
            Guid callbackID = Guid.NewGuid();
            // Removing dashes and lowercasing the GUID gives a 32-hex-digit id that needs no
            // escaping inside the single-quoted script arguments below.
            string cb = callbackID.ToString().Replace("-", "").ToLower();
            savedCallbacks[cb] = callback;

            if (!addedCallbackGlue)
            {
                StringBuilder initializeCallback = new StringBuilder();
                // The page function encodes the result object in the A:len:key:len:value form that
                // StringDictionary decodes, with the callback id added as one more key. It then
                // tries SendMessage on every embed and object element, swallowing errors from
                // elements that don't accept it.
                initializeCallback.AppendLine("window.___PlayerIO_Unity3D_Callback___ = function(unityPath, callbackId, result){");
                initializeCallback.AppendLine("var resultStr = 'A';");
                initializeCallback.AppendLine("result['___PlayerIO_Unity3D_CallbackID___'] = callbackId;");
                initializeCallback.AppendLine("for(var x in result){resultStr+=':'+x.length+':'+x+':'+result[x].length+':'+result[x]};");
                initializeCallback.AppendLine("\tfor(var tag in {embed:1,object:1}){");
                initializeCallback.AppendLine("\t\tvar list=document.getElementsByTagName(tag);");
                initializeCallback.AppendLine("\t\tfor(var i=0;i!=list.length;i++){");
                initializeCallback.AppendLine("\t\t\ttry{list[i].SendMessage(unityPath,'JavascriptPlayerIOCallback',resultStr)}catch(e){};");
                initializeCallback.AppendLine("\t\t}");
                initializeCallback.AppendLine("\t}");
                initializeCallback.AppendLine("}");
                PlayerIO.JavaScriptEvaluator(initializeCallback.ToString());
                addedCallbackGlue = true;
            }

            StringBuilder sb = new StringBuilder();

            // This closure passes the receiver object's path and this dialog's id to the global
            // function, so the reply reaches JavascriptPlayerIOCallback carrying the right id.
            String sendCallbackJavascript = "function(r){window.___PlayerIO_Unity3D_Callback___('" + Get().Path + "','" + cb + "',r)}";
            sb.AppendLine("if(!document.getElementById('yahooscript')){alert('When using yahoologin:auto, the containing html page must include the yahoo.js script')};");
            // If the page's dialog object exists, the dialog opens now. Otherwise the same
            // arguments, led by the method name, are pushed onto a global waiting-calls array,
            // which is created if absent.
            sb.AppendLine("if(window.Yahoo){");
            sb.AppendLine("\twindow.Yahoo._.dialog(" + jsonEncode(dialog) + "," + getJavascriptLiteral(arguments) + "," + jsonEncode(apiToken) + "," + sendCallbackJavascript + ");");
            sb.AppendLine("}else{");
            sb.AppendLine("\tif(!window.Yahoo_WaitingCalls){window.Yahoo_WaitingCalls=[]};");
            sb.AppendLine("\twindow.Yahoo_WaitingCalls.push(['_.dialog'," + jsonEncode(dialog) + "," + getJavascriptLiteral(arguments) + "," + jsonEncode(apiToken) + "," + sendCallbackJavascript + "])");
            sb.AppendLine("}");

            PlayerIO.JavaScriptEvaluator(sb.ToString());
        }

        /// <summary>
        /// Receives the page's encoded result. If the callback id key is missing, the indexer
        /// throws KeyNotFoundException. An unknown id, such as one already answered, is ignored.
        /// The id key is removed before the callback sees the map.
        /// </summary>
        public static void JavascriptPlayerIOCallback(string input)
        {
            Dictionary<string, string> d = StringDictionary.DecodeStringDictionary(input);
            string cbid = d["___PlayerIO_Unity3D_CallbackID___"];
            Action<Dictionary<string, string>> callback;
            if (savedCallbacks.TryGetValue(cbid, out callback))
            {
                d.Remove("___PlayerIO_Unity3D_CallbackID___");
                savedCallbacks.Remove(cbid);
                callback(d);
            }
        }

        private static String getJavascriptLiteral(Dictionary<string, string> options)
        {
            // Builds an object literal with every key and value as an escaped string; a null or
            // empty map gives {}. A comma is added before each pair except when the builder still
            // holds only the opening brace, so two pairs come out as {"a":"1","b":"2"}.
            StringBuilder jsLiteral = new StringBuilder("{");
            if (options != null)
            {
                foreach (KeyValuePair<string, string> kvp in options)
                {
                    jsLiteral.Append(jsLiteral.Length == 1 ? "" : ",").Append(jsonEncode(kvp.Key)).Append(":").Append(jsonEncode(kvp.Value));
                }
            }
            jsLiteral.Append("}");
            return jsLiteral.ToString();
        }

        private static String jsonEncode(String input)
        {
            if (input == null) return "null";
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            for (int i = 0; i < input.Length; i++)
            {
                switch (input[i])
                {
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\"':
                    case '\\': sb.Append('\\'); sb.Append(input[i]); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\b': sb.Append("\\b"); break;
                    default:
                        if (input[i] >= ' ' && input[i] <= '~') sb.Append(input[i]);
                        else
                        {
                            // Each half of a surrogate pair gets its own escape, which a script
                            // joins back into the one character.
                            char[] hex = new char[4];
                            int num = (int)input[i];
                            for (int j = 0; j < 4; j++)
                            {
                                int digit = num % 16;
                                hex[3 - j] = (char)(digit < 10 ? '0' + digit : 'A' + (digit - 10));
                                num >>= 4;
                            }
                            sb.Append("\\u");
                            sb.Append(hex);
                        }
                        break;
                }
            }
            sb.Append("\"");
            return sb.ToString();
        }
    }
}
