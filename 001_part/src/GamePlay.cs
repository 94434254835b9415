/*
 * Runs the multiplayer gameplay screen. Start subscribes handlers to the public Action fields, so
 * other code can invoke them with a player key. Each handler compares that key with the local
 * fbkey from GameServer's LoginRegister: other keys act on the matching AI in ais, and the local
 * key changes maxcounter, the local life count. While hidedobject is active, FixedUpdate fires
 * bullets automatically, spawns troop waves and retargets troops. Show resets the round, and the
 * first death sets isdead so the result screen and Leave are scheduled only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

	public class GamePlay : TargetBaseViewer<GamePlay>
	{
		/// <summary>
		/// Each Action starts as an empty lambda, so invoking it before Start has added handlers
		/// does nothing instead of throwing.
		/// </summary>
		public System.Action disconnectserver = () => { };
		/// <summary>
		/// The handler added in Start matches this four-argument signature, so it binds to the
		/// private four-parameter SpawnActionOperation overload, not the public seven-parameter
		/// one.
		/// </summary>
		public System.Action<string, float, float, float> spawnaction = (a, b, d, f) => { };
		public System.Action<string, float, string> aifiredestroy = (a, b, d) => { };
		public System.Action<string, float, string> aimissilefiredestroy = (a, b, d) => { };
		public System.Action<string> aileaveaction = (a) => { };
		public System.Action<string, string, string> receiveminusenemyaction = (a, b, d) => { };
		public System.Action<string> playerlifeaction = (a) => { };
		public System.Action<string, int> playerlifebaraction = (a, b) => { };
		public System.Action<string> aiplayerdestroyaction = (a) => { };
		/// <summary>
		/// Remote players' aircraft, matched by aiid. SpawnActionOperation adds them, leave and
		/// destroy events remove them, and FixedUpdate prunes destroyed entries.
		/// </summary>
		public List<AI> ais = new List<AI>();
		/// <summary>
		/// Local life: 10 is full. A bullet hit costs 1 and a missile hit costs 10, so one missile
		/// from full life brings it to 0.
		/// </summary>
		public int maxcounter = 10;
		public List<Text> players = new List<Text>();
		public System.Action<int> playerscoreaction = (a) => { };
		public GameObject destroy1, destroy2, destroy3;
	
		[SerializeField]
		private List<GameObject> hideobjects;
		[SerializeField]
		private HelicopterControl helicontrols;
		public GameObject aiprefab;
		[SerializeField]
		private Button missilebutton;
		[SerializeField]
		private BulletButton bltbtn;
		[SerializeField]
		private Text bulletText;
		[SerializeField]
		private Text missileText;
		[SerializeField]
		private Text totalUserKilled;
		public Button rewardbtn;
		/// <summary>
		/// Set by BulletHandler from bltbtn. While it is true, FixedUpdate keeps firing bullets.
		/// </summary>
		public bool checkbulletenable;
		public int playerdestroyer = 0;
		[SerializeField]
		private GameObject playerparent;
		public Text playerscore;
		/// <summary>
		/// After a local hit, isfire ignores further hits for this many seconds.
		/// </summary>
		public float waittime = 0.5f;
		bool isfire = false;
		/// <summary>
		/// Time.time of the last troop-spawn check and of the last closest-troop search.
		/// </summary>
		private float aicheckactivate, searchtime;
		private GameObject troopenemy;
		private TroopAI trai;
		public GameObject troopprefab;
		public List<TroopAI> troopai = new List<TroopAI> ();
		/// <summary>
		/// Set when the death sequence starts, so later hits or destroy events cannot start it
		/// again. Show clears it.
		/// </summary>
		private bool isdead;
		void Start ()
		{
			spawnaction += SpawnActionOperation;
			bltbtn.handler += BulletHandler;
			missilebutton.onClick.AddListener (MissileOperation);
			aifiredestroy += AIFireOperation;
			aimissilefiredestroy += AIMissileFireOperation;
			aileaveaction += AILeaveActionOperation;
			disconnectserver += ConnectDisconncetionAuto;
			rewardbtn.onClick.AddListener (RewardOperation);
			receiveminusenemyaction += ReceiveMinusAction;
			playerlifeaction += PlayerLifeOperation;
			playerlifebaraction += PlayerLifeBarAction;
			Utils.BuildTransformList (playerparent, players);
			aiplayerdestroyaction += AIDestroyPlayerAction;
			playerscoreaction += PlayerScoreAction;
		}

		void PlayerScoreAction (int playerscorea)
		{
			playerscore.text = playerscorea.ToString();
			playerscore.gameObject.GetComponent<Animation>().Play();
		}
	
		/// <summary>
		/// A remote id removes that aircraft. The local id starts the death sequence, but only
		/// while this screen is shown and no death has started yet.
		/// </summary>
		void AIDestroyPlayerAction (string obj)
		{
			// The result screen appears after 1 s and Leave runs after 2 s, so the screen is
			// already up when the session ends.
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (obj)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (obj)) {
						Destroy (ais [v].gameObject);
						ais.RemoveAt (v);
					}
				}

			} else {
				if (hidedobject.activeSelf && !isdead) {
					isdead = true;
					SoundManager.instance.LeaveGamePlaySound ();
					HelicopterControl.instance.SpawnDestroyer ();
					Invoke ("ResultScreenShow", 1f);
					Invoke ("LeaveUser", 2f);
				}
			}
		}
		/// <summary>
		/// Called only through Invoke by name, so renaming it silently stops the call.
		/// ShowResultScreen does the same work.
		/// </summary>
		void ResultScreenShow ()
		{
			base.Hide ();
			Singleton<Displayer>.Instance.Display (typeof(ResultScreen));
		}

		/// <summary>
		/// Ends the hit cooldown started in ReceiveMinusAction.
		/// </summary>
		void ResetIsFire ()
		{
			isfire = false;
		}
		/// <summary>
		/// Sets a remote aircraft's life bar to the value that player broadcast. The local key is
		/// ignored because the local bar is set directly.
		/// </summary>
		void PlayerLifeBarAction (string playerid, int maxounter)
		{
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (playerid)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (playerid)) {
						ais [v].FillLifeBar (maxounter);
					}
				}
			}
		}
		/// <summary>
		/// Only the local key refills life to 10. The new value is broadcast through SendLifeBar
		/// and shown on the local bar.
		/// </summary>
		void PlayerLifeOperation (string playerid)
		{
			if (Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (playerid)) {
				maxcounter = 10;
				Singleton<GameServer>.Instance.loginregpage.SendLifeBar (Singleton<GameServer>.Instance.loginregpage.fbkey, maxcounter);
				HelicopterControl.instance.FillLifeBar (10);
			}
		}
		/// <summary>
		/// Example with maxcounter at 3: a "Bullet" hit gives 2, which is broadcast and shown. A
		/// missile hit gives -7 instead, which skips the bar update and starts the death sequence,
		/// passing playerbullet to SendLife.
		/// </summary>
		void ReceiveMinusAction (string namea, string bulletmissile, string playerbullet)
		{
			// Any hit within waittime of the previous one is dropped entirely, missiles included.
			if (!isfire) {

							
			if (Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (namea)) {
				isfire = true;
				Invoke ("ResetIsFire", waittime);
				// Any value other than exactly "Bullet" counts as a missile.
				if (bulletmissile.Equals ("Bullet")) {
					MyDebug.Log ("Counter -------- ");
					maxcounter -= 1;
				} else {
					maxcounter -= 10;
				}
				// Counts of 0 or below are neither broadcast nor shown. The death branch below
				// handles them instead.
				if (maxcounter > 0) {
					Singleton<GameServer>.Instance.loginregpage.SendLifeBar (Singleton<GameServer>.Instance.loginregpage.fbkey, maxcounter);
					HelicopterControl.instance.FillLifeBar (maxcounter);
				}
				// The death sequence starts only while the screen is shown, and isdead stops it
				// from repeating when several hits arrive.
				if (maxcounter < 1 && hidedobject.activeSelf && !isdead) {
					isdead = true;
					SoundManager.instance.LeaveGamePlaySound ();
					Invoke ("ShowResultScreen", 1.5f);
					Singleton<GameServer>.Instance.loginregpage.SendLife (playerbullet);
					Invoke ("LeaveUser", 2f);
				}

			}

			}
		}
		/// <summary>
		/// Starts the same death sequence when maxcounter is already below 1, but without SendLife
		/// and with the helicopter's destroyer effect.
		/// </summary>
		public void DestroyResultScreen ()
		{
			if (maxcounter < 1 && hidedobject.activeSelf && !isdead) {
				isdead = true;
				SoundManager.instance.LeaveGamePlaySound ();
				Invoke ("ShowResultScreen", 1.5f);
				Invoke ("LeaveUser", 2f);
				HelicopterControl.instance.SpawnDestroyer ();

			}
		}
		void ShowResultScreen ()
		{
			base.Hide ();
			Singleton<Displayer>.Instance.Display (typeof(ResultScreen));
		}
		void LeaveUser ()
		{
			Singleton<GameServer>.Instance.loginregpage.Leave ();
		}
		/// <summary>
		/// Disables the button before requesting the rewarded ad, so it cannot be pressed again
		/// meanwhile.
		/// </summary>
		void RewardOperation ()
		{
			rewardbtn.interactable = false;
			AdsManager.instance.LoadRewardedVideoAd ();
		}
		/// <summary>
		/// Removes a departed remote player's aircraft. The local key is ignored.
		/// </summary>
		void AILeaveActionOperation (string playerida)
		{
			MyDebug.Log ("Leave User " + playerida);
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (playerida)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (playerida)) {
						Destroy (ais [v].gameObject);
						ais.RemoveAt (v);
					}
				}
			}
		}
		/// <summary>
		/// Reconnects only while the gameplay screen is shown, after a 0.5 s delay.
		/// </summary>
		void ConnectDisconncetionAuto ()
		{
			if (hidedobject.activeSelf) {
				MyDebug.Log ("AUTO CONNECT SERCVEREERERER  ");
				Invoke ("AutoConnect", 0.5f);
			}
		}
		void AutoConnect ()
		{
			Singleton<GameServer>.Instance.loginregpage.ConnectAuto ();
		}
		/// <summary>
		/// Replays a remote player's bullet shot on that player's AI, passing destroytime and
		/// destroyenemy through unchanged.
		/// </summary>
		void AIFireOperation (string userid, float destroytime, string destroyenemy)
		{
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (userid)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (userid)) {
				
						ais [v].FireBullet (destroytime, destroyenemy);
					}
				}
			}
		}
		void AIMissileFireOperation (string userid, float destroytime, string destroyenemy)
		{
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (userid)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (userid)) {
						ais [v].FireMissile (destroytime, destroyenemy);
					}
				}
			}
		}

		/// <summary>
		/// isAmomissile is set even when no missiles are left. In that case only the button sound
		/// plays and the count stays the same. The text is refreshed either way.
		/// </summary>
		void MissileOperation ()
		{
			HelicopterControl.instance.isAmomissile = true;
			if (PlayerProfile.Instance.Missile > 0) {
				helicontrols.MissileFire ();
				PlayerProfile.Instance.Missile -= 1;
				SoundManager.instance.PlayMissile ();
			} else {
				SoundManager.instance.PlayButton ();
			}
			missileText.text = PlayerProfile.Instance.Missile.ToString ();
			// AmoMissileOff sets isAmomissile back to false 0.2s later.
			Invoke ("AmoMissileOff", 0.2f);
		}
		void AmoMissileOff ()
		{
			HelicopterControl.instance.isAmomissile = false;
		}
		/// <summary>
		/// Despite its name, this holds the time of the last automatic bullet shot.
		/// </summary>
		private float missilefiretime;
		[SerializeField]
		private float frequency;
		void FixedUpdate ()
		{
			// All per-step work runs only while the gameplay screen is shown.
			if (hidedobject.activeSelf) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v] == null) {
						ais.RemoveAt (v);
					}
				}
				if (checkbulletenable) {
					// With frequency 0.2, at most one bullet fires per 0.2 s, checked at
					// FixedUpdate steps.
					if (Time.time - missilefiretime > frequency) {
						missilefiretime = Time.time;
						FireBullet ();
					}
				}

				//ais check activation
				SpawnRandomAI ();
			
				// Every 5 s, the troop nearest the helicopter is found and every troop is passed
				// it through ClosestEnemyOperation.
				if (Time.time - searchtime > 5f) {
					searchtime = Time.time;
					if (troopai.Count > 0) {
						FindClosestTroopAI ();
						for (int f = 0; f < troopai.Count; f++) {
							if (troopenemy != null 
								) {
								troopai [f].ClosestEnemyOperation (trai);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Destroyed troops compare equal to null through Unity's object equality and are filtered
		/// out first. If no live troop remains, troopenemy and trai keep their previous values.
		/// </summary>
		void FindClosestTroopAI ()
		{
			if (troopai.Count > 0) {
				List<TroopAI> temp = (from x in troopai
				                      where x != null
				                      select x).ToList ();
				List<GameObject> tempo = new List<GameObject> ();
				for (int ab = 0; ab < temp.Count; ab++) {
					tempo.Add (temp [ab].gameObject);
				}
				if (tempo.Count > 0) {
						
					troopenemy = Utils.FindClosestEnemy (tempo, HelicopterControl.instance.gameObject);

					if (troopenemy != null) {
						trai = troopenemy.GetComponent<TroopAI> ();
					}
				}
			}
		}
		/// <summary>
		/// Checks at most once every 10 s whether a new troop wave is needed.
		/// </summary>
		void SpawnRandomAI ()
		{
			if (Time.time - aicheckactivate > 10f) {
				aicheckactivate = Time.time;
				SpawnAITroop ();
			}
		}
		/// <summary>
		/// A wave of 5 troops spawns only when no troops and no remote aircraft remain and the
		/// result screen is hidden.
		/// </summary>
		void SpawnAITroop ()
		{
			for (int v = 0; v < troopai.Count; v++) {
				if (troopai [v] == null) {
					troopai.RemoveAt (v);
				}
			}
			if (troopai.Count == 0 && ais.Count == 0) {
				ResultScreen rs = Singleton<Displayer>.Instance.GetTargetViewer (typeof(ResultScreen)) as ResultScreen;
				var dist = Vector3.zero;
				for (int v = 0; v < 5; v++) {
					// Each troop gets a random angle on a ring around the helicopter at the same
					// height. The radius (v + 2) * 50 gives 100, 150, 200, 250 and 300 units. For
					// example, angle 0 with v = 0 places the troop at offset (0, 0, 100).
					float randomrange = UnityEngine.Random.Range (0f, 2f * Mathf.PI);
					dist = new Vector3 (Mathf.Sin (randomrange), 0f, Mathf.Cos (randomrange));
					dist *= (v + 2) * 50;
					if (!rs.hidedobject.activeSelf) {
						GameObject troop = Instantiate (troopprefab, HelicopterControl.instance.transform.position + new Vector3 (dist.x, 0, dist.z), troopprefab.transform.rotation) as GameObject;
						TroopAI trio = troop.GetComponent<TroopAI> ();
						trio.gameObject.SetActive (true);
						troopai.Add (trio);
					}
				}
			}
		}
		
		/// <summary>
		/// Resets the round: 10 missiles, 50 bullets, zero kills, full life and isdead cleared.
		/// Leftover troops are destroyed, and the menus are hidden after 1 s.
		/// </summary>
		protected override void Show (GamePlay gplay)
		{
			base.Show (this);
			foreach (var v in hideobjects) {
				v.SetActive (true);
			
			}
			// Resetting this makes the first automatic shot wait one full frequency interval.
			missilefiretime = Time.time;
			Singleton<PlayerProfile>.Instance.Missile = 10;
			Singleton<PlayerProfile>.Instance.Bullet = 50;
			Singleton<PlayerProfile>.Instance.NumberOfUsersDestroyed = 0;
			Singleton<PlayerProfile>.Instance.NumberOfCollected = 0;
			missileText.text = PlayerProfile.Instance.Missile.ToString ();
			bulletText.text = PlayerProfile.Instance.Bullet.ToString ();
			playerdestroyer = 0;
			totalUserKilled.text = "0";
			Invoke ("HideMenu", 1f);
			HelicopterControl.instance.ResetPosition ();
			maxcounter = 10;
			isdead = false;
			for (int v = 0; v < troopai.Count; v++) {
				if (troopai [v] != null) {
					Destroy (troopai [v].gameObject);
				}
			}
			// The list is cleared after the objects are destroyed, so it holds no stale
			// references.
			troopai.Clear ();

		}



		#region hide button menu;
		void HideMenu ()
		{
			Singleton<Displayer>.Instance.Hide (typeof(WeaponSelect));
			Singleton<Displayer>.Instance.Hide (typeof(MainPage));

		}

		#endregion
		/// <summary>
		/// The parameter shadows the isfire field, so only checkbulletenable changes here.
		/// </summary>
		void BulletHandler (bool isfire)
		{
			checkbulletenable = isfire;
		}

		/// <summary>
		/// Refreshes the kill, missile and bullet texts from PlayerProfile.
		/// </summary>
		public void UpdateKillText ()
		{
			totalUserKilled.text = PlayerProfile.Instance.NumberOfUsersDestroyed.ToString ();
			missileText.text = PlayerProfile.Instance.Missile.ToString ();
			bulletText.text = PlayerProfile.Instance.Bullet.ToString ();
		}
	 
		/// <summary>
		/// Fires only while bullets remain; otherwise the button sound plays. The count text is
		/// refreshed either way.
		/// </summary>
		void FireBullet ()
		{
			if (PlayerProfile.Instance.Bullet > 0) {
				helicontrols.Fire ();
				PlayerProfile.Instance.Bullet -= 1;
				SoundManager.instance.PlayBullet ();
			} else {
				SoundManager.instance.PlayButton ();
			}
			bulletText.text = PlayerProfile.Instance.Bullet.ToString ();
		}

		/// <summary>
		/// Moves and turns a remote aircraft toward the received position and the rotation's x, y,
		/// z, w components.
		/// </summary>
		public void PlayerPositionActionOperation (string key, float x, float y, float z, float rx, float ry, float rz, float rw)
		{
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (key)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (key)) {
						ais [v].MoveTowardsTarget (x, y, z);
						ais [v].RotateTowardsTarget (rx, ry, rz, rw);
					}
				}
			}
		}

		/// <summary>
		/// A known key updates that aircraft's name and image. An unknown remote key creates a new
		/// aircraft with full life, and the Any check keeps a key from getting two aircraft.
		/// </summary>
		public void SpawnActionOperation (string key, float x, float y, float z, 
		                                  int planeid, string namea, string url)
		{
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (key)) {
				for (int v = 0; v < ais.Count; v++) {
					if (ais [v].aiid.Equals (key)) {
						ais [v].DrawProfileNameAndImage (url, namea);
					}
				}
			}
			if (!Singleton<GameServer>.Instance.loginregpage.fbkey.Equals (key) && !ais.Any (m => m.aiid.Equals (key))) {
				GameObject newai = Instantiate (aiprefab, new Vector3 (x, y, z), Quaternion.identity) as GameObject;
				newai.SetActive (true);
				AI aip = newai.GetComponent<AI> ();
				aip.transform.position = new Vector3 (x, y, z);
				aip.aiid = key;
				ais.Add (aip);
				aip.targetPos = new Vector3 (1, aip.targetPos.y, 0);
				aip.ActivatePlaneMode (planeid);
				aip.DrawProfileNameAndImage (url, namea);
				aip.FillLifeBar (10);
	            
			}
		}

		private void SpawnActionOperation (string key, float x, float y, float z)
		{

			
		}
		void Button1Operation ()
		{

		}
		void Button2Operation ()
		{

		}

		void Button3Operation ()
		{

		}
		void Button4Operation ()
		{

		}
		/// <summary>
		/// Reverses Show by deactivating every object in hideobjects.
		/// </summary>
		protected override void Hide ()
		{
			base.Hide ();
			foreach (var v in hideobjects) {
				v.SetActive (false);
			
			}
			
		}
		
	}
