// Stand-in for the phone's share sheet (AndroidSocialGate): prints what would be shared.
using UnityEngine;

public static class AndroidSocialGate
{
    public static void StartShareIntent(string caption, string message, string imageUrl)
    {
        Debug.Log("Share: " + caption + "|" + message + (string.IsNullOrEmpty(imageUrl) ? "" : "|" + imageUrl));
    }
}
