using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// The start page: holds the scene's room lists and the default avatar, and signs the player in
/// once LoginRegister is up.
/// </summary>
public class LoadResources : TargetBaseViewer<LoadResources>
{
	public List<string> lobbys = new List<string>();
	public List<string> tworooms = new List<string>();
	public List<string> fourrooms = new List<string>();
	public Sprite avatar;

	IEnumerator Start()
	{
		while (GameServer.Instance.loginregpage == null)
		{
			yield return null;
		}
		LoginRegister login = GameServer.Instance.loginregpage;
		// The picture others see comes with SendDetail.
		PlayerProfile.Instance.downloadurl = login.fakeplayers[0].userpic;
		login.SimpleLobbyConnect(login.fakeplayers[0]);
	}

	/// <summary>
	/// Signs in with Facebook; on success the account becomes the player's and the session moves
	/// to it.
	/// </summary>
	public void FacebookLogin()
	{
		FB.LogInWithReadPermissions(new List<string>() { "public_profile" }, result =>
		{
			if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
			{
				MyDebug.Log("Facebook login failed " + result.Error);
				return;
			}
			string fbid = result.AccessToken.UserId;
			string username = PlayerProfile.Instance.playerdb != null ? PlayerProfile.Instance.playerdb.username : fbid;
			// A new record, as LobbyConnect makes, that ConnectByFb fills from the account's.
			PlayerProfile.Instance.playerdb = null;
			PlayerProfile.Instance.SetFacebookProfile(fbid, username);
			PlayerProfile.Instance.nfacebookid = fbid;
			PlayerPrefs.SetInt("FbLogin", 1);
			MainPage main = Displayer.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
			main.loginouttext.text = "Logout";
			GameServer.Instance.loginregpage.ConnectByFb(fbid, username, string.Empty);
		});
	}
}
