using UnityEngine;
using System;
using System.Xml.Serialization;

public class PlayerProfile : Singleton<PlayerProfile> {
	public PlayerProfile () {
	}

	public string downloadurl;
	
	/****************  STATCS ***************************************************/
	
	public int NumberOfUsersDestroyed;
	public int ServerPlayersDestroyed;
	
	public int NumberOfCollected;
	public int ServerNumberOfCollected;
	
	/// <summary>
	/// Points credited for each defeated user.
	/// </summary>
	public int PerUserPoint=150;
	//  Weapons
	public int Missile=10;
	public int Bullet=100;
	
	// Country
	public string playcountryname; // Play country name
	
	public string nfacebookid=string.Empty;//Hold user facebook id on UI
	
	public int currentHorseNumber;
	
	public PlayerDB playerdb {
		get;
		set;
	}
	
	public void SetFacebookProfile(string fbid,string username)
	{
		// If new fb id is not there
		if(playerdb==null)
			playerdb=new PlayerDB(0,string.Empty,string.Empty,string.Empty,100000d,10000d,10d);
		// A record already held is kept, so this compares against its stored facebookid.
		if(!string.Equals(playerdb.facebookid,fbid))
		{
			// reset uniq name
			playerdb.uniquename=string.Empty;
		}
		// Name, account id and unique name are announced in that order after the reset, so
		// listeners see the cleared unique name.
		EventSender.SendEvent<string>(playerdb.usernameaction,username);
		EventSender.SendEvent<string>(playerdb.facebookidaction,fbid);
		EventSender.SendEvent<string>(playerdb.uniquenameaction,playerdb.uniquename);
	}
}
