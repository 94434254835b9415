/*
 * Keeps an in-memory log in two forms: one running string trimmed to its last 1000 characters, and
 * a list of the 50 most recent entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MyDebug
{
    public static string logreport = string.Empty;

    public static List<string> logstring = new List<string>();

    /// <summary>
    /// Log feeds both buffers, while LogB feeds only the list; each add past 50 drops the oldest
    /// entry, so the list stays at 50.
    /// </summary>
    public static void Log(object obj)
    {
        // ToString is called on obj, so a null argument throws.
        logreport += obj.ToString();
        logreport = Truncate(logreport, 1000);
        logstring.Add(obj.ToString());
        if (logstring.Count > 50)
        {
            logstring.RemoveAt(0);
        }
    }
    public static void LogB(object obj)
    {
        logstring.Add(obj.ToString());
        if (logstring.Count > 50)
        {
            logstring.RemoveAt(0);
        }
    }
    public static void LogError(object v)
    {
     
    }
    public static string Truncate(string value, int maxLength)
    {
        // Null or empty input comes back as an empty string.
        if (string.IsNullOrEmpty(value)) return string.Empty;
        // Strings over maxLength keep their last maxLength characters, so 1050 becomes 1000.
        return value.Length <= maxLength ? value : value.Remove(0, value.Length - maxLength);
      
    }
}
