/*
 * Encodes a string map as text of the form A:len:key:len:value, with every length counted in
 * characters, and decodes that form back. The page script in Dialogs produces this format, and
 * UWebView reads native cookie lists in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PlayerIOClient.Internal
{
    internal class StringDictionary
    {
        /*
         * A => String Dictionary
         * B => String Array
         */
        private static string MarkerStringDictionary = "A";
        private static string MarkerStringArray = "B";

        /// <summary>
        /// Skips the marker and its colon, then reads length-prefixed strings alternately as key
        /// and value. A trailing key with no value is dropped, and a repeated key keeps its last
        /// value. Any failure, null input included, returns a map holding only an error entry. For
        /// A:1:a:2:xy it reads a, then xy, and returns {a: xy}.
        /// </summary>
        public static Dictionary<string, string> DecodeStringDictionary(string input)
        {
            try
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                string currentKey = null;
                int i = 2;
                while (i < input.Length)
                {
                    int split = input.IndexOf(":", i);
                    int length = Int32.Parse(input.Substring(i, split - i));
                    string value = input.Substring(split + 1, length);
                    // Because the lengths are explicit, keys and values may contain colons; the
                    // next search starts past the value and the colon after it.
                    i = split + 1/* : */ + length + 1/* : */;
                    if (currentKey == null)
                    {
                        currentKey = value;
                    }
                    else
                    {
                        dictionary[currentKey] = value;
                        currentKey = null;
                    }
                }
                return dictionary;
            }
            catch (Exception exception)
            {
                var returnValue = new Dictionary<string, string>();
                returnValue.Add("error", exception.ToString());
                return returnValue;
            }
        }

        public static string EncodeStringDictionary(Dictionary<string, string> input)
        {
            StringBuilder returnValue = new StringBuilder(MarkerStringDictionary);
            if (input != null)
            {
                foreach (KeyValuePair<string, string> kvp in input)
                {
                    // Pairs with a null key or value are skipped, and a null or empty map encodes
                    // as just A.
                    if (kvp.Key != null && kvp.Value != null)
                    {
                        returnValue.Append(":").Append(kvp.Key.Length).Append(":").Append(kvp.Key);
                        returnValue.Append(":").Append(kvp.Value.Length).Append(":").Append(kvp.Value);
                    }
                }
            }

            return returnValue.ToString();
        }
    }
}
