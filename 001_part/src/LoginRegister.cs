/*
 * Runs the game's networking on Player.IO. It authenticates a chosen identity and joins a room.
 * The resulting Client and Connection are kept in currentclient and pioconnection, and every Send
 * method and BigDB call afterwards goes through them. Choosing a lobby is a chain:
 * SimpleLobbyConnect joins a fixed room, LoadLobbyRoomInfos reads room occupancy from BigDB and
 * picks a lobby, and LobbyConnect joins that lobby, loads or creates the player's Leaderboard
 * record and raises the callbacks. handlemessage only queues incoming messages; Update drains the
 * queue each frame in MessageProcess and routes each message type to GamePlay. Player statistics
 * live in one Leaderboard object per user, keyed by the user id plus a fixed suffix, which several
 * methods load, fill and save.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using PlayerIOClient;
using XmlManagers;

public class LoginRegister : MonoBehaviour
{

    /// <summary>
    /// Identities that can be logged in with. The parameterless SimpleLobbyConnect falls back to
    /// the first entry, so the list must hold at least one entry whenever no player has connected
    /// yet.
    /// </summary>
    public  List<FakePlayerID> fakeplayers;
    /// <summary>
    /// User id of the current session. It is sent as userId to PlayerIO.Authenticate, forms the
    /// Leaderboard key (id followed by "lodcash") and is attached to several outgoing messages.
    /// ConnectAuto and both bingo-room joins reuse whatever value an earlier connect left here.
    /// </summary>
    public  string fbkey;


    /// <summary>
    /// Client from the last successful join. The leaderboard, room-info and record methods call
    /// BigDB through it, so at least one connect must have completed before they are used.
    /// </summary>
    [SerializeField]
    private Client currentclient;
    /// <summary>
    /// Connection to the room joined last. Each Send method checks it for null and drops the
    /// message when there is none. Each successful join replaces it and attaches handlemessage and
    /// Disconnection to the new connection.
    /// </summary>
    [SerializeField]
    Connection pioconnection;
    [SerializeField]
    Achievements achvts;
    public bool joinedroom;
    /// <summary>
    /// Last status text: a success string after authentication and after the join, or the error
    /// text after a failure.
    /// </summary>
    private string infomsg;
    private bool islock;
    /// <summary>
    /// Messages waiting for the next Update. handlemessage appends to this list, and MessageProcess
    /// empties it after dispatching everything in it.
    /// </summary>
    [SerializeField]
    private List<Message> msgList = new List<Message>();
    private string userid;


    /// <summary>
    /// Raised once LobbyConnect has handled the player's record and shown the main page. The empty
    /// lambda keeps it non-null, so subscribers can be added with +=.
    /// </summary>
    public System.Action successcallback = () =>
    {
    };

    /// <summary>
    /// Raised right after successcallback in LobbyConnect. Start subscribes LobbyConnectCallback to
    /// it, so a leaderboard request made before any connection existed is completed once the lobby
    /// is joined.
    /// </summary>
    public System.Action lobbyconnectcallback = () =>
    {
    };

    /// <summary>
    /// Rows filled by GetLeaderboardData. That call clears the list at once and refills it only
    /// when the BigDB reply arrives, so the list is empty in between.
    /// </summary>
    public List<BoardData> bdatas = new List<BoardData>();
   
   
    public List<string> roomengages= new List<string>();
    /// <summary>
    /// When true, every connect method points the client's multiplayer at a development server on
    /// localhost port 8184, after authenticating and before joining the room.
    /// </summary>
    public bool IsTestingLocal=false;


    /// <summary>
    /// Copy of pioconnection.Connected, refreshed every frame by Update; false while there is no
    /// connection.
    /// </summary>
    public bool IsConnect=false;
    /// <summary>
    /// Serializable so that fakeplayers can be edited in the Unity inspector. userid becomes fbkey
    /// and the authentication id; username is passed to the profile.
    /// </summary>
    [System.Serializable]
    public class FakePlayerID
    {
        public string userid;
        public string username;
        public string userpic;

    }
    /// <summary>
    /// LoadResources view whose lobbys list LoadLobbyRoomInfos filters; it is looked up again
    /// inside that method's BigDB callback.
    /// </summary>
    LoadResources rec;
    /// <summary>
    /// Identity from the last LobbyConnect or SimpleLobbyConnect. The room-info methods connect
    /// with this identity rather than taking a player argument.
    /// </summary>
    private FakePlayerID currentfakeplayer;

    /// <summary>
    /// Registers this instance as GameServer's loginregpage; the Send methods and
    /// LoadLobbyRoomInfos reach back to it through that singleton. runInBackground keeps Update,
    /// and with it message processing, running when the app loses focus.
    /// </summary>
    void Start()
    {
        Singleton<GameServer>.Instance.loginregpage = this;
        Application.runInBackground = true;
        xlist = new List<Vector3>();

        // Chained onto the default empty delegate, so raising lobbyconnectcallback also runs
        // LobbyConnectCallback.
        lobbyconnectcallback += LobbyConnectCallback;
    }

    /// <summary>
    /// Completes a pending LoadLeaderboard(handler) request. leaderboardhandlers is non-null only
    /// while a request is waiting, because LoadLeaderboard clears it after delivering.
    /// </summary>
    void LobbyConnectCallback()
    {
        if (leaderboardhandlers != null)
        {
            LoadLeaderboard();
        }
    }

    /// <summary>
    /// Invoke calls its target by method name. Renaming LoginGamePlayPageAssign without updating
    /// this string stops the call and gives no compile error.
    /// </summary>
    void OnEnable()
    {
        Invoke("LoginGamePlayPageAssign", 1f);
    }

    void LoginGamePlayPageAssign()
    {
    }

    void DownloadRoom()
    {
    }

    /// <summary>
    /// Reads the live connection state, unlike IsConnect, which is only refreshed once per frame.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            if (pioconnection != null)
                return pioconnection.Connected;
            else
                return  false;

        }
    }


    /// <summary>
    /// Chooses the lobby to join from BigDB occupancy rows and hands over to LobbyConnect. It reads
    /// up to 500 LobbyRoomInfos objects through the "users" index and treats a room as busy when
    /// its Users value is above 20. Busy rooms are then removed from the list that Clone returns
    /// for rec.lobbys. The first remaining room is joined after the current connection is dropped.
    /// </summary>
    public void LoadLobbyRoomInfos(FakePlayerID fakeplayer)
    {
        // gplay is needed by MessageProcess and Disconnection once a game room is joined, so it is
        // looked up here if no earlier path has done so.
        if (gplay == null)
        {

            gplay = Singleton<Displayer>.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
        }
        currentclient.BigDB.LoadRange("LobbyRoomInfos", "users",(object[]) null, null, null, 500, new PlayerIOClient.Callback<DatabaseObject[]>(avb =>
        {
            string currentroom = string.Empty;
            rec = Singleton<Displayer>.Instance.GetTargetViewer(typeof(LoadResources)) as LoadResources;

            List<string> belowrooms = new List<string>();
            foreach (DatabaseObject x in avb)
            {

                // A row without a Users field reads as 0 and therefore counts as free.
                int rounds = x.GetInt("Users", 0);
                currentroom = x.GetString("Room", string.Empty);
                // Stored room names carry the server-type prefix; removing it makes them
                // comparable with the plain names in rec.lobbys.
                currentroom = currentroom.Replace("SlitherHelicopterServer.", string.Empty);
                // Example: rows A with 25 users and B with 20 users give belowrooms [A]. B stays
                // free because the test is strictly greater than 20.
                if (rounds > 20)
                {
                    belowrooms.Add(currentroom);
                }
            }
            MyDebug.Log(rec.lobbys.Count);
            var clonerooms = rec.lobbys.Clone();
            // Each busy entry cancels at most one matching candidate. On a match both entries are
            // removed, i steps back so the element that moved into slot i is tested, and the inner
            // loop starts over. Example: lobbys [A, B, C] with busy [B] leaves [A, C], and A is
            // joined.
            for (int i = 0; i < clonerooms.Count; i++)
            {
                for (int j = 0; j < belowrooms.Count; j++)
                {
                    if (clonerooms[i].Equals(belowrooms[j]))
                    {
                        clonerooms.RemoveAt(i);
                        belowrooms.RemoveAt(j);
                        i--;
                        break;
                    }
                }

            }
            MyDebug.Log("Clone ROoms count " + clonerooms.Count);
            // With every lobby busy, the first one is joined all the same.
            currentroom = clonerooms.Count > 0 ? clonerooms[0] : rec.lobbys[0];


            // Refreshes the profile's username from the Leaderboard record, using currentclient,
            // the client of the room about to be left.
            Singleton<GameServer>.Instance.loginregpage.LoadUSerName();
            // The room connection is dropped here, before LobbyConnect authenticates again and
            // replaces pioconnection.
            pioconnection.Disconnect();
            // Joins as currentfakeplayer, the identity SimpleLobbyConnect stored before this
            // method was reached.
            LobbyConnect(currentfakeplayer, currentroom);
        }));
    }




    /// <summary>
    /// Finds a free two-player room and joins it through ConnectGameRoom. The current connection is
    /// dropped first, then up to 500 TwoRoomInfos rows are read. A room counts as busy when it has
    /// more than one user or its GameMode is 1. Busy names are removed from the list Clone returns
    /// for rec.tworooms, matching one for one as in LoadLobbyRoomInfos. When no room is left, no
    /// join is attempted and nothing is reported.
    /// </summary>
    public void LoadTwoRoomInfos()
    {
        Disconnect();
        MyDebug.Log("Two Rooms .........");
        currentclient.BigDB.LoadRange("TwoRoomInfos", "users",(object[]) null, null, null, 500, new PlayerIOClient.Callback<DatabaseObject[]>(avb =>
       { 
           MyDebug.Log("X datas "+avb.Length);
           MyDebug.Log("X datas " + avb.Length);
          string currentroom=string.Empty;
            LoadResources rec = Singleton<Displayer>.Instance.GetTargetViewer(typeof(LoadResources)) as LoadResources;
            
            List<string> belowrooms = new List<string>();
            foreach (DatabaseObject x in avb)
            {
                MyDebug.Log("Current Room " + x);
                int rounds = x.GetInt("Users", 0);
                int modedetail = x.GetInt("GameMode", 0);
                
                currentroom = x.GetString("Room", string.Empty);
                // The two-room and four-room tables both store names with this prefix.
                currentroom = currentroom.Replace("DerbyServer.", string.Empty);



                
                // Example: a room with 1 user and GameMode 0 stays free; a room with 2 users, or
                // with GameMode 1 at any user count, is busy.
                if (rounds >1)
                {
                    belowrooms.Add(currentroom);
                }
               
                if(modedetail==1)
                {
                    // The Any check stops a room that meets both tests from being listed twice; a
                    // second entry would cancel a second candidate with the same name.
                    if (!belowrooms.Any(r => r.Equals(currentroom)))
                    {
                        belowrooms.Add(currentroom);
                    }
                }
                
            }
            var clonerooms = rec.tworooms.Clone();
	        for(int i=0;i < clonerooms.Count;i++)
            { 
                  for(int j=0;j < belowrooms.Count;j++)
                { 
                        if(clonerooms[i].Equals(belowrooms[j]))	
                        {	
                               clonerooms.RemoveAt(i);	
                               belowrooms.RemoveAt(j);	
                               i--;
                               break;
                        }	
                }

            }
			
            // Joins the first free room. The empty handler means the outcome is not passed on to
            // any caller.
            if (clonerooms.Count > 0)
                ConnectGameRoom(currentfakeplayer, clonerooms[0], (x) => { });
		}));
        
    }
    
    
    /// <summary>
    /// Uses the same selection as LoadTwoRoomInfos, over FourRoomInfos and rec.fourrooms, with a
    /// busy limit of more than 40 users or GameMode 1. It joins through ConnectGamePlay and reports
    /// to connector: false when no room is free or the join fails, true once joined.
    /// </summary>
    public void LoadFourRoomInfos(System.Action<bool> connector)
    {
        // Calls pioconnection directly instead of going through Disconnect, so a connection must
        // already exist when this runs.
        pioconnection.Disconnect();
        
        MyDebug.Log("Four Rooms .........");
        currentclient.BigDB.LoadRange("FourRoomInfos", "users",(object[])null, null, null, 500, new PlayerIOClient.Callback<DatabaseObject[]>(avb =>
        {
            MyDebug.Log("X datas " + avb.Length);
            MyDebug.Log("X datas " + avb.Length);
            string currentroom = string.Empty;
            LoadResources rec = Singleton<Displayer>.Instance.GetTargetViewer(typeof(LoadResources)) as LoadResources;

            List<string> belowrooms = new List<string>();
            foreach (DatabaseObject x in avb)
            {
                MyDebug.Log("Current Room " + x);
                int rounds = x.GetInt("Users", 0);
                int modedetail = x.GetInt("GameMode", 0);

                currentroom = x.GetString("Room", string.Empty);
                currentroom = currentroom.Replace("DerbyServer.", string.Empty);

               

                // Example: 41 users marks the room busy; 40 users leaves it free unless its
                // GameMode is 1.
                if (rounds > 40)
                {
                    belowrooms.Add(currentroom);
                }

                if (modedetail == 1)
                {
                    if (!belowrooms.Any(r => r.Equals(currentroom)))
                    {
                        belowrooms.Add(currentroom);
                    }
                }
            }

            var clonerooms = rec.fourrooms.Clone();
            for (int i = 0; i < clonerooms.Count; i++)
            {
                for (int j = 0; j < belowrooms.Count; j++)
                {
                    if (clonerooms[i].Equals(belowrooms[j]))
                    {
                        clonerooms.RemoveAt(i);
                        belowrooms.RemoveAt(j);
                        i--;
                        break;
                    }
                }

            }
            // With every room busy the join fails, as a refused join does.
            if (clonerooms.Count == 0)
            {
                EventSender.SendEvent(connector, false);
                return;
            }
            MyDebug.Log("clonerooms[0]  " + clonerooms[0]);
            ConnectGamePlay(currentfakeplayer, clonerooms[0], connector);
        }));

    }




    /// <summary>
    /// Sends DestroyID with the player id. Incoming ReceiveDestroyID messages are routed to
    /// gplay.aiplayerdestroyaction in MessageProcess.
    /// </summary>
    public void DestroyPlayer(string playerid)
    {
        if(pioconnection!=null)
        {
            pioconnection.Send("DestroyID", playerid);
        }
    }

    /// <summary>
    /// Joins the named game room as fakeplayer and reports to handler: true after the join, false
    /// if authentication or the join fails. The room name is stored in connectgameplayroom so that
    /// ConnectAuto can rejoin it. After joining, it loads the Leaderboard record; when the record
    /// holds saved fields, the destroyed and collected counters are copied to the profile and to
    /// MainPage.
    /// </summary>
    public void ConnectGamePlay(FakePlayerID fakeplayer,string roomname, System.Action<bool> handler = null)
    {
        connectgameplayroom = roomname;

        MyDebug.Log("Starting");
        // A profile for a different id has its uniquename cleared and is switched to fakeplayer.
        // When no profile exists, one is set for fakeplayer. A profile already set for this id is
        // left as it is.
        if (Singleton<PlayerProfile>.Instance.playerdb != null && !string.Equals(Singleton<PlayerProfile>.Instance.playerdb.facebookid, fakeplayer.userid))
        {
            Singleton<PlayerProfile>.Instance.playerdb.uniquename = string.Empty;
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
        }
        else if (Singleton<PlayerProfile>.Instance.playerdb == null)
        {
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
        }
        fbkey = fakeplayer.userid;
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId",fbkey} };
         

        // The "public" connection is authenticated with only the userId entry of infos.
        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);


            // The room name is used as both the room id and the room type, and the room is created
            // as visible if it does not exist yet.
            client.Multiplayer.CreateJoinRoom(roomname, roomname, true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                // Handlers are attached to each new connection as it replaces the old one;
                // incoming messages are only queued at this point.
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;
                // LoadOrCreate returns an object even for a first-time id. This class treats Count
                // > 1 as the sign of a record that already holds saved fields.
                currentclient.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
                {
                    if (x != null)
                    {

                        if (x.Count > 1)
                        {
                            Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed");
                            Singleton<PlayerProfile>.Instance.ServerNumberOfCollected = x.GetInt("NumberOfCollected");
                            MainPage dx = Singleton<Displayer>.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
                            dx.serverdestroydata = Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed;
                            dx.serverdestroyobject = Singleton<PlayerProfile>.Instance.ServerNumberOfCollected;

                        }
                    }
                });
                // DownloadRoom is invoked by name one second later.
                Invoke("DownloadRoom", 1f);
                
                // Sent before the Leaderboard record arrives, so the handler cannot count on the
                // counters being loaded yet.
                EventSender.SendEvent(handler, true);

            }, delegate (PlayerIOError error)
            {

                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
                EventSender.SendEvent(handler, false);
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
            EventSender.SendEvent(handler, false);

        });

    }

    /// <summary>
    /// Joins the chosen lobby as fakeplayer, then loads or creates the player's Leaderboard record.
    /// An existing record supplies coins, chips, power-ups, win, loss and play counts, level and
    /// spins to the profile. A new record gets starting values (5000 coin, 100 chips, 10 power-ups,
    /// 5 spins, level 1, zero counters), which are saved and also applied locally. In both cases
    /// the loading and resource pages are hidden, MainPage is shown, and successcallback then
    /// lobbyconnectcallback are raised; errors are only logged and stored in infomsg.
    /// </summary>
    public void LobbyConnect(FakePlayerID fakeplayer,string roomname)
    {
        // Clearing playerdb first means the else-if branch below is the one that runs, so the
        // profile is set for this player through a single SetFacebookProfile call.
        Singleton<PlayerProfile>.Instance.playerdb = null;
        fbkey = fakeplayer.userid;
        currentfakeplayer = fakeplayer;
        MyDebug.Log("Starting");
        MyDebug.Log("Starting");
        if (Singleton<PlayerProfile>.Instance.playerdb != null && !string.Equals(Singleton<PlayerProfile>.Instance.playerdb.facebookid, fakeplayer.userid))
        {
            Singleton<PlayerProfile>.Instance.playerdb.uniquename = string.Empty;
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fbkey, fakeplayer.username);
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fbkey, fakeplayer.username);
        }
        else if (Singleton<PlayerProfile>.Instance.playerdb == null)
        {
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fbkey, fakeplayer.username);
        }

        
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", fbkey } };




        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);


            client.Multiplayer.CreateJoinRoom(roomname, roomname, true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;
                client.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
                {
                    if (x != null)
                    {
                        MyDebug.Log("X COUNTS " + x.Count);
                        if (x.Count > 1)
                        {
                            Singleton<PlayerProfile>.Instance.playerdb.AddCoin(x.GetDouble("coin"));
                            Singleton<PlayerProfile>.Instance.playerdb.AddChips(x.GetDouble("chips"));

                            Singleton<PlayerProfile>.Instance.playerdb.AddPowerUp(x.GetDouble("powerups"));

                            DateTime checktime = x.GetDateTime("DateTime");

                            double totalspan = (DateTime.Now - checktime).TotalDays;
                            int spinpacket = 0;
                            spinpacket = x.GetInt("NumberofSpins");
                            // Spins are counted in calendar days: the time of day is dropped
                            // before subtracting. Example: saved yesterday at 23:50 and loaded
                            // today at 00:10 gives 1 day, so spins are set to 5; saved earlier
                            // today gives 0, and the stored NumberofSpins is kept.
                            TimeSpan t = DateTime.Now.Date - checktime.Date;
                            double days = t.TotalDays;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofwin = x.GetInt("numberofwin");
                            Singleton<PlayerProfile>.Instance.playerdb.numberofloose = x.GetInt("numberofloose");
                            Singleton<PlayerProfile>.Instance.playerdb.numberofplay = x.GetInt("totalplay");
                            // Level falls back to 1 when the field is missing.
                            Singleton<PlayerProfile>.Instance.playerdb.Level = x.GetInt("Level", 1);

                            if (days > 0)
                            {
                                spinpacket = 5;
                                Singleton<PlayerProfile>.Instance.playerdb.spinamount = spinpacket;
                            }
                            else
                            {
                                Singleton<PlayerProfile>.Instance.playerdb.spinamount = spinpacket;
                            }
                            UpdateCoinSystem();
                            Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed");

                        }
                        else
                        {
                            DatabaseObject test = new DatabaseObject();

                            // Starting values for a new record. The same numbers are written to
                            // the record and added to the local profile, so the server and the
                            // profile start out equal.
                            x.Set("coin", 5000d);
                            x.Set("chips", 100d);
                            x.Set("powerups", 10d);
                            x.Set("Id", fbkey);
                            x.Set("Name", Singleton<PlayerProfile>.Instance.playerdb.username);
                            // DateTime is set to now, so the first spin check on a later calendar
                            // day resets spins to 5.
                            x.Set("DateTime", DateTime.Now);
                            x.Set("NumberofSpins", 5);
                            x.Set("numberofwin", 0);
                            x.Set("numberofloose", 0);
                            x.Set("totalplay", 0);
                            x.Set("Level", 1);
                            x.Set("PlayersDestroyed", 0);
                            x.Set("NumberOfCollected", 0);
                            x.Set("FBID", string.Empty);                         
                            
                            

                            Singleton<PlayerProfile>.Instance.playerdb.spinamount = 5;
                            x.Save();

                            Singleton<PlayerProfile>.Instance.playerdb.AddCoin(5000);
                            Singleton<PlayerProfile>.Instance.playerdb.AddChips(100);

                            Singleton<PlayerProfile>.Instance.playerdb.AddPowerUp(10);
                            Singleton<PlayerProfile>.Instance.playerdb.Level = 1;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofwin = 0;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofloose = 0;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofplay = 0;
                            Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = 0;
                        }

                        UpdateCoinSystem();
                        // The page switch comes only after the record has been handled, so
                        // MainPage opens with the loaded values.
                        Singleton<Displayer>.Instance.Hide(typeof(LoadingPage));
                        Singleton<Displayer>.Instance.Display(typeof(MainPage));
                        Singleton<Displayer>.Instance.Hide(typeof(LoadResources));
                        // successcallback is raised before lobbyconnectcallback, so a leaderboard
                        // request routed through LobbyConnectCallback runs after the success
                        // subscribers.
                        if (successcallback != null)
                            EventSender.SendEvent(successcallback);
                        EventSender.SendEvent(lobbyconnectcallback);
                    }
                });

              

            }, delegate (PlayerIOError error)
            {
                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });
            // This call sits after CreateJoinRoom is issued, not inside its callbacks, so it does
            // not wait for the join. UpdateCoinSystem runs again once the record has been handled.
            UpdateCoinSystem();
           

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });

    }


    /// <summary>
    /// Forwards to LoadFourRoomInfos, which does the room selection and joining.
    /// </summary>
    public void LoadFourRoom(System.Action<bool> connector)
    {
        LoadFourRoomInfos(connector);
    }


    /// <summary>
    /// Reconnects as the last lobby player, or as the first configured one when nobody has
    /// connected yet. LoadLeaderboard(handler) uses this when there is no client.
    /// </summary>
    public void SimpleLobbyConnect()
    {
        SimpleLobbyConnect(currentfakeplayer ?? fakeplayers[0], null);
    }

    /// <summary>
    /// First step of choosing a lobby. It drops any connection, joins the fixed SimpleLobby room to
    /// obtain a Client, then lets LoadLobbyRoomInfos choose and join the real lobby. handler
    /// receives 1 once SimpleLobby is joined and 0 if authentication or that join fails; the later
    /// lobby join reports nothing to it.
    /// </summary>
    public void SimpleLobbyConnect(FakePlayerID fakeplayer, System.Action<int> handler = null)
    {
        MyDebug.Log("SimpleLobbyConnect  @##### ");
        Disconnect();
        fbkey = fakeplayer.userid;
        currentfakeplayer = fakeplayer;
        MyDebug.Log("Starting");
        MyDebug.Log("Starting");
        if (Singleton<PlayerProfile>.Instance.playerdb != null && !string.Equals(Singleton<PlayerProfile>.Instance.playerdb.facebookid, fakeplayer.userid))
        {
            Singleton<PlayerProfile>.Instance.playerdb.uniquename = string.Empty;
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fbkey, fakeplayer.username);
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fbkey, fakeplayer.username);
        }
        else if (Singleton<PlayerProfile>.Instance.playerdb == null)
        {
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fbkey, fakeplayer.username);
        }


        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", fbkey } };


        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);


            client.Multiplayer.CreateJoinRoom("SimpleLobby", "SimpleLobby", true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;
                // Continues the chain. This connection is dropped again inside LoadLobbyRoomInfos
                // once the occupancy rows arrive.
                LoadLobbyRoomInfos(fakeplayer);
                if (handler != null)
                    EventSender.SendEvent(handler, 1);

            }, delegate (PlayerIOError error)
            {

                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
                if (handler != null)
                    EventSender.SendEvent(handler, 0);
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
            if (handler != null)
                EventSender.SendEvent(handler, 0);

        });

    }


	/// <summary>
	/// Joins the named lobby as fakeplayer and loads or creates the Leaderboard record as
	/// LobbyConnect does. Unlike LobbyConnect, it keeps an existing profile that already belongs to
	/// this id and also loads the collected counter and the stored FBID. It hides only the loading
	/// page: MainPage is not shown and no callback is raised.
	/// </summary>
	public void ConnectInLobby(FakePlayerID fakeplayer,string lobbyname, System.Action<string> handler = null)
	{

		MyDebug.Log("Starting");
		if (Singleton<PlayerProfile>.Instance.playerdb != null && !string.Equals(Singleton<PlayerProfile>.Instance.playerdb.facebookid, fakeplayer.userid))
		{
			Singleton<PlayerProfile>.Instance.playerdb.uniquename = string.Empty;
			Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
			Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
		}
		else if (Singleton<PlayerProfile>.Instance.playerdb == null)
		{
			Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
		}
		fbkey = fakeplayer.userid;
		Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId",fbkey} };

		PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
		{
			MyDebug.Log("Successfully connected to Player.IO");
			infomsg = "Successfully connected to Player.IO";
			if (IsTestingLocal)
				client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);

			client.Multiplayer.CreateJoinRoom(lobbyname, lobbyname, true, null, null, delegate (Connection connection)
			{
				MyDebug.Log("Joined Room.");
				infomsg = "Joined Room.";
				islock = false;
				pioconnection = connection;
				pioconnection.OnMessage += handlemessage;
				pioconnection.OnDisconnect += Disconnection;
				joinedroom = true;
				LoadVaultItem(client);
				currentclient = client;

				MyDebug.Log("Achievement  ");


				client.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
				{
					if (x != null)
					{
						MyDebug.Log("X COUNTS " + x.Count);
						if (x.Count > 1)
						{
							Singleton<PlayerProfile>.Instance.playerdb.AddCoin(x.GetDouble("coin"));
							Singleton<PlayerProfile>.Instance.playerdb.AddChips(x.GetDouble("chips"));

							Singleton<PlayerProfile>.Instance.playerdb.AddPowerUp(x.GetDouble("powerups"));

							DateTime checktime = x.GetDateTime("DateTime");

							double totalspan = (DateTime.Now - checktime).TotalDays;
							int spinpacket = 0;
							spinpacket = x.GetInt("NumberofSpins");
							TimeSpan t = DateTime.Now.Date - checktime.Date;
							double days = t.TotalDays;
							Singleton<PlayerProfile>.Instance.playerdb.numberofwin = x.GetInt("numberofwin");
							Singleton<PlayerProfile>.Instance.playerdb.numberofloose = x.GetInt("numberofloose");
							Singleton<PlayerProfile>.Instance.playerdb.numberofplay = x.GetInt("totalplay");
							Singleton<PlayerProfile>.Instance.playerdb.Level = x.GetInt("Level", 1);

							if (days > 0)
							{
								spinpacket = 5;
								Singleton<PlayerProfile>.Instance.playerdb.spinamount = spinpacket;
							}
							else
							{
								Singleton<PlayerProfile>.Instance.playerdb.spinamount = spinpacket;
							}
							UpdateCoinSystem();
							Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed",0);
							Singleton<PlayerProfile>.Instance.ServerNumberOfCollected = x.GetInt("NumberOfCollected", 0);
							MainPage dx = Singleton<Displayer>.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
							dx.serverdestroydata = Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed;
							dx.serverdestroyobject = Singleton<PlayerProfile>.Instance.ServerNumberOfCollected;
							object fbidtesting = null;
							// FBID may be absent from a record; nfacebookid changes only when the
							// field exists.
							if (x.TryGetValue("FBID",out fbidtesting))
							{
								Singleton<PlayerProfile>.Instance.nfacebookid = fbidtesting.ToString();
							}
						}
						else
						{
							DatabaseObject test = new DatabaseObject();

							x.Set("coin", 5000d);
							x.Set("chips", 100d);
							x.Set("powerups", 10d);
							x.Set("Id", fbkey);
							x.Set("Name", Singleton<PlayerProfile>.Instance.playerdb.username);
							x.Set("DateTime", DateTime.Now);
							x.Set("NumberofSpins", 5);
							x.Set("numberofwin", 0);
							x.Set("numberofloose", 0);
							x.Set("totalplay", 0);
							x.Set("Level", 1);
							x.Set("PlayersDestroyed", 0);
							x.Set("NumberOfCollected", 0);
							x.Set("FBID", string.Empty);



							Singleton<PlayerProfile>.Instance.playerdb.spinamount = 5;
							x.Save();

							Singleton<PlayerProfile>.Instance.playerdb.AddCoin(5000);
							Singleton<PlayerProfile>.Instance.playerdb.AddChips(100);

							Singleton<PlayerProfile>.Instance.playerdb.AddPowerUp(10);
							Singleton<PlayerProfile>.Instance.playerdb.Level = 1;
							Singleton<PlayerProfile>.Instance.playerdb.numberofwin = 0;
							Singleton<PlayerProfile>.Instance.playerdb.numberofloose = 0;
							Singleton<PlayerProfile>.Instance.playerdb.numberofplay = 0;
							Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = 0;
						}

						UpdateCoinSystem();

						Singleton<Displayer>.Instance.Hide(typeof(LoadingPage));

					}
				});

				
				
				

			}, delegate (PlayerIOError error)
			{

				MyDebug.Log("Error Joining Room: " + error.ToString());
				infomsg = error.ToString();
			});

		}, delegate (PlayerIOError error)
		{
			MyDebug.Log("Error connecting: " + error.ToString());
			infomsg = error.ToString();
		});

	}

    public void SaveLifeLine(int enemiescount)
    {
    }

    /// <summary>
    /// Rejoins connectgameplayroom with the current fbkey, without touching the profile or the
    /// Leaderboard record. Both fields must have been set by an earlier ConnectGamePlay or
    /// ConnectGameRoom; the outcome is only logged.
    /// </summary>
    public void ConnectAuto()
    {
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", fbkey } };

        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);


            client.Multiplayer.CreateJoinRoom(connectgameplayroom, connectgameplayroom, true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;
            }, delegate (PlayerIOError error)
            {

                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });
    }

    /// <summary>
    /// Last game room requested through ConnectGamePlay or ConnectGameRoom. It is set before
    /// authenticating, so it holds the name even when that join fails.
    /// </summary>
    private string connectgameplayroom;
    private bool IsTurn;

    /// <summary>
    /// GamePlay view that MessageProcess and Disconnection send events to; it is looked up on first
    /// need.
    /// </summary>
    GamePlay gplay;

    /// <summary>
    /// Joins the named game room as fakeplayer, like ConnectGamePlay, but nothing is reported to
    /// handler. After joining, it refreshes only ServerPlayersDestroyed from the Leaderboard
    /// record.
    /// </summary>
    public void ConnectGameRoom(FakePlayerID fakeplayer,string roomname, System.Action<string> handler=null)
    {
        connectgameplayroom = roomname;
        MyDebug.Log("Starting");
        if (Singleton<PlayerProfile>.Instance.playerdb != null && !string.Equals(Singleton<PlayerProfile>.Instance.playerdb.facebookid, fakeplayer.userid))
        {
            Singleton<PlayerProfile>.Instance.playerdb.uniquename = string.Empty;
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
        }
        else if (Singleton<PlayerProfile>.Instance.playerdb == null)
        {
            Singleton<PlayerProfile>.Instance.SetFacebookProfile(fakeplayer.userid, fakeplayer.username);
        }
        fbkey = fakeplayer.userid;
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId",fbkey} };

        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);

            client.Multiplayer.CreateJoinRoom(roomname, roomname, true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;

                MyDebug.Log("Achievement  ");

                MyDebug.Log("Daily Mission   ");


                Invoke("DownloadRoom", 1f);
                
                
                client.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
                {
                    if (x != null)
                    {
                        MyDebug.Log("X COUNTS " + x.Count);
                        if (x.Count > 1)
                        {
                            
                            Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed");


                            MyDebug.Log("CONNECT RROOOOOOOOOO  " + Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed);

                        }

                    }
                });
              

            }, delegate (PlayerIOError error)
            {

                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });

    }




    /// <summary>
    /// Logs in with a Google id into the fixed Lobby room and loads or creates the Leaderboard
    /// record as LobbyConnect does. The profile identity is not switched first, and only the
    /// loading page is hidden afterwards.
    /// </summary>
    public void ConnectByGooglePlus(string gid,string username,string email,string hresolurl, System.Action<string> handler=null)
    {

        MyDebug.Log("Starting");

        // Ids are marked with a "g" so that GetLeaderboardData can tell them apart from Facebook
        // ids. The test looks for a "g" anywhere in the id: "12345" becomes "g12345", while an id
        // that already contains a g is kept unchanged.
        if (gid.Contains("g"))
        {

        }
        else
        {
            gid = "g" + gid;
        }
        fbkey = gid;
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", gid } };
        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);

            client.Multiplayer.CreateJoinRoom("Lobby", "Lobby", true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;

                MyDebug.Log("Achievement  ");

                MyDebug.Log("Daily Mission   ");


                Invoke("DownloadRoom", 1f);



               
                client.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
                {
                    if (x != null)
                    {
                        MyDebug.Log("X COUNTS " + x.Count);

                        if (x.Count > 1)
                        {
                            Singleton<PlayerProfile>.Instance.playerdb.AddCoin(x.GetDouble("coin"));
                            Singleton<PlayerProfile>.Instance.playerdb.AddChips(x.GetDouble("chips"));

                            Singleton<PlayerProfile>.Instance.playerdb.AddPowerUp(x.GetDouble("powerups"));

                            DateTime checktime = x.GetDateTime("DateTime");

                            double totalspan = (DateTime.Now - checktime).TotalDays;
                            int spinpacket = 0;
                            spinpacket = x.GetInt("NumberofSpins");
                            TimeSpan t = DateTime.Now.Date - checktime.Date;
                            double days = t.TotalDays;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofwin = x.GetInt("numberofwin");
                            Singleton<PlayerProfile>.Instance.playerdb.numberofloose = x.GetInt("numberofloose");
                            Singleton<PlayerProfile>.Instance.playerdb.numberofplay = x.GetInt("totalplay");
                            Singleton<PlayerProfile>.Instance.playerdb.Level = x.GetInt("Level", 1);

                            if (days > 0)
                            {
                                spinpacket = 5;
                                Singleton<PlayerProfile>.Instance.playerdb.spinamount = spinpacket;
                            }
                            else
                            {
                                Singleton<PlayerProfile>.Instance.playerdb.spinamount = spinpacket;
                            }
                            UpdateCoinSystem();
                            Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed", 0);
                            MainPage dx = Singleton<Displayer>.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
                            dx.serverdestroydata = Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed;
                            // ServerNumberOfCollected is not reloaded on this path, so MainPage
                            // receives whatever value the profile already held.
                            dx.serverdestroyobject = Singleton<PlayerProfile>.Instance.ServerNumberOfCollected;
                            object fbidtesting = null;
                            if (x.TryGetValue("FBID",out fbidtesting))
                            {
                                Singleton<PlayerProfile>.Instance.nfacebookid = fbidtesting.ToString();
                            }
                        }
                        else
                        {
                            DatabaseObject test = new DatabaseObject();

                            x.Set("coin", 5000d);
                            x.Set("chips", 100d);
                            x.Set("powerups", 10d);
                            x.Set("Id", fbkey);
                            x.Set("Name", Singleton<PlayerProfile>.Instance.playerdb.username);
                            x.Set("DateTime", DateTime.Now);
                            x.Set("NumberofSpins", 5);
                            x.Set("numberofwin", 0);
                            x.Set("numberofloose", 0);
                            x.Set("totalplay", 0);
                            x.Set("Level", 1);
                            x.Set("PlayersDestroyed", 0);
                            x.Set("NumberOfCollected", 0);
                            x.Set("FBID", string.Empty);



                            Singleton<PlayerProfile>.Instance.playerdb.spinamount = 5;
                            x.Save();

                            Singleton<PlayerProfile>.Instance.playerdb.AddCoin(5000);
                            Singleton<PlayerProfile>.Instance.playerdb.AddChips(100);

                            Singleton<PlayerProfile>.Instance.playerdb.AddPowerUp(10);
                            Singleton<PlayerProfile>.Instance.playerdb.Level = 1;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofwin = 0;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofloose = 0;
                            Singleton<PlayerProfile>.Instance.playerdb.numberofplay = 0;
                            Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = 0;
                        }
                       
                        UpdateCoinSystem();
                        
                        Singleton<Displayer>.Instance.Hide(typeof(LoadingPage));

                     
                    }
                   
                });


            }, delegate (PlayerIOError error)
            {
                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });

    }

    /// <summary>
    /// Same flow as ConnectByGooglePlus, but for a Facebook id, which becomes fbkey unchanged. It
    /// also reloads the collected counter and returns early when no record comes back.
    /// </summary>
    public void ConnectByFb(string fbid, string username, string email, System.Action<string> handler = null)
    {
        MyDebug.Log("Starting");
        fbkey = fbid;
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", fbid } };
        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);

            client.Multiplayer.CreateJoinRoom("Lobby", "Lobby", true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;

                MyDebug.Log("Achievement  ");
                MyDebug.Log("Daily Mission   ");

                Invoke("DownloadRoom", 1f);

                client.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
                {
                    if (x == null)
                        return;

                    MyDebug.Log("X COUNTS " + x.Count);
                    PlayerProfile profile = Singleton<PlayerProfile>.Instance;

                    if (x.Count > 1)
                    {
                        profile.playerdb.AddCoin(x.GetDouble("coin"));
                        profile.playerdb.AddChips(x.GetDouble("chips"));
                        profile.playerdb.AddPowerUp(x.GetDouble("powerups"));

                        DateTime lastsaved = x.GetDateTime("DateTime");
                        double totalspan = (DateTime.Now - lastsaved).TotalDays;
                        int spins = x.GetInt("NumberofSpins");
                        double daysgone = (DateTime.Now.Date - lastsaved.Date).TotalDays;

                        profile.playerdb.numberofwin = x.GetInt("numberofwin");
                        profile.playerdb.numberofloose = x.GetInt("numberofloose");
                        profile.playerdb.numberofplay = x.GetInt("totalplay");
                        profile.playerdb.Level = x.GetInt("Level", 1);

                        // Same calendar-day rule as LobbyConnect: any new day since the saved
                        // DateTime resets spins to 5.
                        if (daysgone > 0)
                            spins = 5;
                        profile.playerdb.spinamount = spins;

                        UpdateCoinSystem();
                        profile.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed", 0);
                        profile.ServerNumberOfCollected = x.GetInt("NumberOfCollected", 0);
                        MainPage page = Singleton<Displayer>.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
                        page.serverdestroydata = profile.ServerPlayersDestroyed;
                        page.serverdestroyobject = profile.ServerNumberOfCollected;

                        object storedfbid = null;
                        if (x.TryGetValue("FBID", out storedfbid))
                            profile.nfacebookid = storedfbid.ToString();
                    }
                    else
                    {
                        DatabaseObject unused = new DatabaseObject();

                        x.Set("coin", 5000d);
                        x.Set("chips", 100d);
                        x.Set("powerups", 10d);
                        x.Set("Id", fbkey);
                        x.Set("Name", profile.playerdb.username);
                        x.Set("DateTime", DateTime.Now);
                        x.Set("NumberofSpins", 5);
                        x.Set("numberofwin", 0);
                        x.Set("numberofloose", 0);
                        x.Set("totalplay", 0);
                        x.Set("Level", 1);
                        x.Set("PlayersDestroyed", 0);
                        x.Set("NumberOfCollected", 0);
                        x.Set("FBID", string.Empty);

                        profile.playerdb.spinamount = 5;
                        x.Save();

                        profile.playerdb.AddCoin(5000d);
                        profile.playerdb.AddChips(100d);
                        profile.playerdb.AddPowerUp(10d);
                        profile.playerdb.Level = 1;
                        profile.playerdb.numberofwin = 0;
                        profile.playerdb.numberofloose = 0;
                        profile.playerdb.numberofplay = 0;
                        profile.ServerPlayersDestroyed = 0;
                    }

                    UpdateCoinSystem();
                    Singleton<Displayer>.Instance.Hide(typeof(LoadingPage));
                });

            }, delegate (PlayerIOError error)
            {
                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });
    }

    /// <summary>
    /// Drops the current connection and joins roomname with the existing fbkey; the UI is not
    /// changed.
    /// </summary>
    public void ConnectAutoBingoRoom(string roomname)
    {
        Disconnect();
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", fbkey } };

        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);

            client.Multiplayer.CreateJoinRoom(roomname, roomname, true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;
            }, delegate (PlayerIOError error)
            {
                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });
    }

    /// <summary>
    /// Same as ConnectAutoBingoRoom; once joined, it also switches the UI to the Lobby view and
    /// hides GamePlay and MenuPage.
    /// </summary>
    public void ConnectBingoRoom(string roomname)
    {
        Disconnect();
        Dictionary<string, string> infos = new Dictionary<string, string>() { { "userId", fbkey } };

        PlayerIO.Authenticate("your-playerio-game-id", "public", infos, null, delegate (Client client)
        {
            MyDebug.Log("Successfully connected to Player.IO");
            infomsg = "Successfully connected to Player.IO";
            if (IsTestingLocal)
                client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);

            client.Multiplayer.CreateJoinRoom(roomname, roomname, true, null, null, delegate (Connection connection)
            {
                MyDebug.Log("Joined Room.");
                infomsg = "Joined Room.";
                islock = false;
                pioconnection = connection;
                pioconnection.OnMessage += handlemessage;
                pioconnection.OnDisconnect += Disconnection;
                joinedroom = true;
                LoadVaultItem(client);
                currentclient = client;
                Singleton<Displayer>.Instance.Display(typeof(Lobby));
                Singleton<Displayer>.Instance.Hide(typeof(GamePlay));
                Singleton<Displayer>.Instance.Hide(typeof(MenuPage));
            }, delegate (PlayerIOError error)
            {
                MyDebug.Log("Error Joining Room: " + error.ToString());
                infomsg = error.ToString();
            });

        }, delegate (PlayerIOError error)
        {
            MyDebug.Log("Error connecting: " + error.ToString());
            infomsg = error.ToString();
        });
    }


    /// <summary>
    /// Passes a load-state string to handler when a handler is given.
    /// </summary>
    private void UpdateSetting(string loadstate, System.Action<string> handler=null)
    {
        if (handler != null)
            EventSender.SendEvent(handler, loadstate);
    }

    DatabaseObject vault;
    private void LoadVaultItem(Client clnt)
    {
    }

    /// <summary>
    /// OnDisconnect handler for every joined connection. It forwards to gplay.disconnectserver,
    /// looking gplay up first if needed.
    /// </summary>
    void Disconnection(object sender, string m)
    {
        if (gplay == null)
        {
            gplay = Singleton<Displayer>.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
        }

        EventSender.SendEvent(gplay.disconnectserver);
    }

    /// <summary>
    /// Only queues the message. Dispatch waits for MessageProcess in Update, so game handlers run
    /// in Unity's frame loop in arrival order.
    /// </summary>
    void handlemessage(object sender, PlayerIOClient.Message m)
    {
        msgList.Add(m);
    }

    /// <summary>
    /// Disconnects through the GameServer singleton, which Start pointed at this instance.
    /// </summary>
    void HideGamePlay()
    {
        Singleton<GameServer>.Instance.loginregpage.Disconnect();
    }


    //########################SEND AND RECEIVE##############################
    public void SendNoMatch(int textureid)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("NoMatch", textureid);
        }
    }

   
    /// <summary>
    /// TapIndex carries, in this order, the index, username, user id, node id and a position as
    /// three floats.
    /// </summary>
    public void SendClickNodeID(int mindex, int nodeid,float x,float y,float z)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("TapIndex", mindex, 
                Singleton<PlayerProfile>.Instance.playerdb.username,
                Singleton<GameServer>.Instance.loginregpage.fbkey, 
                nodeid,x,y,z);
        }
    }

    /// <summary>
    /// Answers GetDetail requests from MessageProcess and can also be called directly. It reads
    /// currentIndex from the WeaponSelect view, so that view must be registered with the Displayer.
    /// </summary>
    public void SendDetail()
    {
        MyDebug.Log("Send Detail XXXXXXXXXXXXXX    " + Singleton<PlayerProfile>.Instance.playerdb.username);
        if(pioconnection!=null)
        {
            WeaponSelect ws = Singleton<Displayer>.Instance.GetTargetViewer(typeof(WeaponSelect)) as WeaponSelect;
            pioconnection.Send("SendDetail", 
                Singleton<PlayerProfile>.Instance.playerdb.username, 
                Singleton<GameServer>.Instance.loginregpage.fbkey,
                ws.currentIndex,
                Singleton<PlayerProfile>.Instance.downloadurl);
        }
    }



    /// <summary>
    /// The winner is identified by username and user id.
    /// </summary>
    public void SendWinner()
    {
        if (pioconnection != null)
        {
            pioconnection.Send("SendWinner", Singleton<PlayerProfile>.Instance.playerdb.username, Singleton<GameServer>.Instance.loginregpage.fbkey);
        }
    }


  
    /// <summary>
    /// Sends four rotation components under HorRot, in the order received.
    /// </summary>
    public void SendHor(float x, float y, float z, float w)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("HorRot", x, y, z, w);
        }
    }

    /// <summary>
    /// The argument order (enemy id, bullet title, firer) matches how ReceiveMinusEnemyBroad is
    /// unpacked in MessageProcess.
    /// </summary>
    public void MinusEnemyCounter(string enemyid,string bullettitle,string playerfirer)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("MinusEnemyBroad", enemyid,bullettitle,playerfirer);
        }
    }

   

    /// <summary>
    /// Sends four rotation components under VerRot, in the order received.
    /// </summary>
    public void SendVer(float x, float y, float z, float w)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("VerRot", x, y, z, w);
        }
    }
    /// <summary>
    /// Sends OneOneUserLeft with a constant payload of 1.
    /// </summary>
    public void UserLeftOneOne()
    {
        if (pioconnection != null)
        {
            pioconnection.Send("OneOneUserLeft", 1);
        }
    }

    public void SendUsePowerUp()
    {
    }

    public void SendSimulate(int index, int dicestep, int choice)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("SendSimulate", index, dicestep, choice);
        }
    }
    /// <summary>
    /// Not assigned in this class; SendWin sends whatever callers store here.
    /// </summary>
    public string currentTurn;
    public void SendWin()
    {
        if (pioconnection != null)
        {
            pioconnection.Send("Win", currentTurn);
        }
    }

    /// <summary>
    /// Also sent from OnApplicationQuit.
    /// </summary>
    public void Leave()
    {
        if (pioconnection != null)
        {
            pioconnection.Send("Leave", 1);
        }
    }

    public void SendLifeBar(string conid, int maxcounter)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("LifeBar", conid, maxcounter);
        }
    }

    void WinnerDisconnect()
    {

    }






    //####################BASIC CLIENT, MESSAGE PROCESS######################
    void MessageProcess()
    {
        // Dispatches every queued message by its type string, then empties the queue. The argument
        // indexes read here must match the order in which the sender packs them. Game message
        // types go to gplay, which must have been looked up before such messages arrive; types not
        // listed are dropped.
        foreach (Message m in msgList)
        {
            switch (m.Type)
            {
                case "ReceiveDestroyID":
                    string xd = m.GetString(0);
                    EventSender.SendEvent(gplay.aiplayerdestroyaction, xd);
                    break;


                case "ReceiveLifeBar":
                    string cplayerid = m.GetString(0);
                    EventSender.SendEvent(gplay.playerlifebaraction,cplayerid, m.GetInt(1));
                    break;

                case "ReceivePlayerLife":
                    string pc = m.GetString(0);
                    EventSender.SendEvent(gplay.playerlifeaction, pc);
                    break;

                case "ReceiveMinusEnemyBroad":
                    string xcounter = m.GetString(0);

                    EventSender.SendEvent(gplay.receiveminusenemyaction, xcounter,m.GetString(1), m.GetString(2));
                    break;


                case "MissileFireReceive":

                    string id = m.GetString(0);
                    float ftime = m.GetFloat(1);
                    string playerfirer = m.GetString(2);


                    EventSender.SendEvent(gplay.aimissilefiredestroy, id, ftime, playerfirer);
                    break;

                case "BulletFireReceive":
                    

                    string bid = m.GetString(0);
                    float fidtime = m.GetFloat(1);
                    string bplayerfirer = m.GetString(2);


                    EventSender.SendEvent(gplay.aifiredestroy,bid,fidtime, bplayerfirer);
                    break;



                
                case "LeaveGame":
                    string cuser = m.GetString(0);

                    EventSender.SendEvent(gplay.aileaveaction, cuser);
                    break;

                // Player id, then position x, y, z, then four rotation components, passed straight
                // to PlayerPositionActionOperation.
                case "PlayerPosition":
                    string pplayerid = m.GetString(0);
                    float px = m.GetFloat(1);
                    float py = m.GetFloat(2);
                    float pz = m.GetFloat(3);

                    float prx = m.GetFloat(4);
                    float pry = m.GetFloat(5);
                    float prz = m.GetFloat(6);
                    float prw = m.GetFloat(7);
                    gplay.PlayerPositionActionOperation(pplayerid,px, py, pz, prx, pry, prz, prw);
                    break;

                // Player id, position x, y, z, an int landing value at index 4, and two strings at
                // indexes 5 and 6.
                case "SpawnPosition":
                    string playerid = m.GetString(0);
                    float x = m.GetFloat(1);
                    float y = m.GetFloat(2);
                    float z = m.GetFloat(3);
                    int slanding = m.GetInt(4);
                    gplay.SpawnActionOperation(playerid,x,y,z,slanding, m.GetString(5), m.GetString(6));
                    break;

                


                case "UpdateDetail":
                    string tile = m.GetString(0);
                    string desc = m.GetString(1);
                    break;

                // A GetDetail request is answered straight away with SendDetail.
                case "GetDetail":
                    SendDetail();
                    break;

                case "PlaneID":
                    break;


             



            }

        }
        // Cleared only after the loop, so each message queued before this frame is handled once.
        msgList.Clear();
    }


  


    /// <summary>
    /// The user id comes first, followed by position x, y, z and rotation rx, ry, rz, rw.
    /// </summary>
    public void SendPosition(float x, float y, float z, float rx,float ry,float rz,float rw)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("TargetPos", fbkey, x, y, z, rx, ry, rz, rw);
        }
    }


    /// <summary>
    /// Null or empty text is not sent.
    /// </summary>
    public void SendChat(string chattext)
    {
        if (pioconnection != null)
        {
            if (!string.IsNullOrEmpty(chattext))
                pioconnection.Send("Chat", Singleton<PlayerProfile>.Instance.playerdb.username,Singleton<GameServer>.Instance.loginregpage.fbkey, chattext);
        }
    }




    public void SendFire(float destroytime, string destroyid)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("BulletFireDestroy", destroytime, destroyid);
        }
    }

    public void SendMissileFire(float destroytime, string destroyid)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("MissileFireDestroy", destroytime, destroyid);
        }
    }

    /// <summary>
    /// Sends AIDestroy at once and schedules SendAIDestroyed by name one second later, so CubeBingo
    /// follows AIDestroy. If pioconnection is null by then, SendAIDestroyed sends nothing.
    /// </summary>
    public void BingoCubeDestroyed()
    {
        if (pioconnection != null)
        {
            Invoke("SendAIDestroyed", 1f);
           
            pioconnection.Send("AIDestroy", 1);
        }
    }

    public void SendAIDestroyed()
    {
        if (pioconnection != null)
        {
            pioconnection.Send("CubeBingo",Singleton<PlayerProfile>.Instance.playerdb.username, Singleton<GameServer>.Instance.loginregpage.fbkey);
        }
    }
    /// <summary>
    /// Every profile load and save in this class ends with a call here, which passes on to
    /// MainPage.NameInputAssign; MainPage must be registered with the Displayer.
    /// </summary>
    void UpdateCoinSystem()
    {

        MainPage mains = Singleton<Displayer>.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
        mains.NameInputAssign();
    }

    public void SendProgress(int waypointnumber)
    {

    }




    /// <summary>
    /// Created empty in Start.
    /// </summary>
    public List<Vector3> xlist;

    /// <summary>
    /// Each frame, the connection flag is refreshed first and then the message queue is drained.
    /// </summary>
    void Update()
    {

        if (pioconnection != null)
        {
            IsConnect = pioconnection.Connected;

        }
        else
        {
            IsConnect = false;
        }
        MessageProcess();
    }

    /// <summary>
    /// Does nothing without a connection. pioconnection keeps its reference afterwards, so the Send
    /// methods still pass their null check.
    /// </summary>
    public void Disconnect()
    {
        if (pioconnection != null)
        {
            pioconnection.Disconnect();
        }
    }

    public void SendLife(string player)
    {
        if (pioconnection != null)
        {
            pioconnection.Send("PlayerLife", player);
        }
    }

    public void SendMatchOver(int horsenumberwin)
    {
    }

   

    /// <summary>
    /// Writes the local profile back into the Leaderboard record: coin, chips and power-up
    /// balances, name, time, win, loss and play counts, level and FBID. NumberofSpins is not
    /// written, so it keeps its stored value. pioconnection must be non-null; when it is not
    /// connected, nothing is saved but UpdateCoinSystem still runs.
    /// </summary>
    public void UpdateCoinChipsData()
    {
        if(pioconnection.Connected)
        {


            currentclient.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
            {
                if (x != null)
                {
                    DatabaseObject test = new DatabaseObject();


                    x.Set("coin", Singleton<PlayerProfile>.Instance.playerdb.coinpouch.GetPouch.Value);
                    x.Set("chips", Singleton<PlayerProfile>.Instance.playerdb.ticketpouch.GetPouch.Value);
                    x.Set("powerups", Singleton<PlayerProfile>.Instance.playerdb.poweruppouch.GetPouch.Value);
                    x.Set("Id", fbkey);
                    x.Set("Name", Singleton<PlayerProfile>.Instance.playerdb.username);
                    // DateTime is refreshed on every save, which moves the daily spin reset to the
                    // next calendar day after this save.
                    x.Set("DateTime", DateTime.Now);
                    x.Set("numberofwin", Singleton<PlayerProfile>.Instance.playerdb.numberofwin);
                    x.Set("numberofloose", Singleton<PlayerProfile>.Instance.playerdb.numberofloose);
                    x.Set("totalplay", Singleton<PlayerProfile>.Instance.playerdb.numberofplay);
                    x.Set("Level", Singleton<PlayerProfile>.Instance.playerdb.Level);

                    // Each counter keeps the larger of the server and local values. Example:
                    // server 12 and local 9 saves 12; a tie saves the local value.
                    if(Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed>  Singleton<PlayerProfile>.Instance.NumberOfUsersDestroyed)
                    {
                        x.Set("PlayersDestroyed", Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed);
                    }
                    else
                    {
                        x.Set("PlayersDestroyed", Singleton<PlayerProfile>.Instance.NumberOfUsersDestroyed);
                    }

                    if(Singleton<PlayerProfile>.Instance.ServerNumberOfCollected> Singleton<PlayerProfile>.Instance.NumberOfCollected)
                    {
                        x.Set("NumberOfCollected", Singleton<PlayerProfile>.Instance.ServerNumberOfCollected);

                    }
                    else
                    {
                        x.Set("NumberOfCollected", Singleton<PlayerProfile>.Instance.NumberOfCollected);
                    }

                    x.Set("FBID", Singleton<PlayerProfile>.Instance.nfacebookid);
                    x.Save();

                    UpdateCoinSystem();
                }

            });
        }

        UpdateCoinSystem();

    }


    /// <summary>
    /// Reads up to 20 Leaderboard rows through the "coinchips" index into bdatas, with a missing
    /// coin or chips value read as 0 and a missing Id or Name read as empty.
    /// </summary>
    public void GetLeaderboardData()
    {

        bdatas.Clear();

      currentclient.BigDB.LoadRange("Leaderboard","coinchips",(object[]) null, null, null,20, new PlayerIOClient.Callback<DatabaseObject[]>(result =>
        {
            MyDebug.Log(result.ToString());
            string currentroom = string.Empty;
            foreach(DatabaseObject x in result)
            {
                MyDebug.Log(x.ToString());
                double dcoint = x.GetDouble("coin",0);
                double dchips = x.GetDouble("chips",0);
                string facebookid = x.GetString("Id", string.Empty);
                string cusername = x.GetString("Name",string.Empty);
                BoardData bmd = new BoardData();
                bmd.facebookid = facebookid;
                bmd.coin = dcoint;
                bmd.chips = dchips;
                bmd.username = cusername;
                // An Id without a "g" is taken as a Facebook id and given that service's
                // profile-picture address; ids marked by ConnectByGooglePlus get an empty image
                // address.
                if (!facebookid.Contains("g"))
                {
                    bmd.imageurl = "https://graph.facebook.com/" + facebookid + "/picture?type=large";
                }
                else
                {
                    bmd.imageurl = string.Empty;
                }
                bdatas.Add(bmd);


            }





        }));

    }

   

    /// <summary>
    /// Loads or creates the RoomInfos object keyed by the user id plus "dailymissions" and only
    /// logs it.
    /// </summary>
    public void LoadRooms()
    {
        currentclient.BigDB.LoadOrCreate("RoomInfos", fbkey + "dailymissions", delegate (DatabaseObject x)
        {
            if (x != null)
            {
                MyDebug.Log("X" + x);
            }
        });
    }


    /// <summary>
    /// Loads or creates the PlayerObjects entry under the same kind of key and saves it back
    /// unchanged.
    /// </summary>
    public void SetDailyMissions()
    {
        currentclient.BigDB.LoadOrCreate("PlayerObjects", fbkey + "dailymissions", delegate (DatabaseObject x)
        {
            if (x != null)
            {
                x.Save();

            }
        });
    }



    /// <summary>
    /// Copies the stored Name into the profile when the record holds saved fields; a new record
    /// leaves the name as it was.
    /// </summary>
    public void LoadUSerName()
    {
        currentclient.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
        {
            if (x != null)
            {
                MyDebug.Log("X COUNTS " + x.Count);
                if (x.Count > 1)
                {
                    Singleton<PlayerProfile>.Instance.playerdb.username = x.GetString("Name");
                    UpdateCoinSystem();
                }
            }
        });
    }


    /// <summary>
    /// Refreshes the destroyed and collected counters on the profile and on MainPage from the
    /// record, then disconnects. When the record has no saved fields, the connection stays open.
    /// </summary>
    public void LoadUpdateData()
    {
        currentclient.BigDB.LoadOrCreate("Leaderboard", fbkey + "lodcash", delegate (DatabaseObject x)
        {
            if (x != null)
            {
                MyDebug.Log("X COUNTS " + x.Count);

                if (x.Count > 1)
                {
                    Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed = x.GetInt("PlayersDestroyed");
                    Singleton<PlayerProfile>.Instance.ServerNumberOfCollected = x.GetInt("NumberOfCollected");
                    MainPage dx = Singleton<Displayer>.Instance.GetTargetViewer(typeof(MainPage)) as MainPage;
                    dx.serverdestroydata = Singleton<PlayerProfile>.Instance.ServerPlayersDestroyed;
                    dx.serverdestroyobject = Singleton<PlayerProfile>.Instance.ServerNumberOfCollected;
                    Disconnect();
                }
            }
        });
    }



    /// <summary>
    /// Pending receiver for a single leaderboard load. LoadLeaderboard(handler) sets it, and it is
    /// cleared after delivery.
    /// </summary>
    public System.Action<List<LeaderboardPacket>> leaderboardhandlers;
    /// <summary>
    /// Reads up to 100 rows through the "Rank" index. Each row becomes a LeaderboardPacket built
    /// from Name, FBID, Id and NumberOfCollected, with a missing FBID left empty. Only rows with a
    /// count above 0 are kept, and the list is delivered to leaderboardhandlers. A connected
    /// currentclient is needed; LoadLeaderboard(handler) arranges one when it is missing.
    /// </summary>
    public void LoadLeaderboard()
    {
        if(currentclient==null)
        {
            Debug.Log("Current CLient is null ");
        }
        currentclient.BigDB.LoadRange("Leaderboard", "Rank",(object[]) null, null, null, 100, new PlayerIOClient.Callback<DatabaseObject[]>(avb =>
        {
            string currentroom = string.Empty;
            
            List<LeaderboardPacket> LeaderboardPackets = new List<LeaderboardPacket>();
            foreach (DatabaseObject x in avb)
            {

                string cusername = x.GetString("Name");
                int numberofkilled = x.GetInt("NumberOfCollected");


                object facebookid = null;

                string fxid = string.Empty;
                if (x.TryGetValue("FBID",out facebookid))
                {
                    fxid = facebookid.ToString();
                }

                string googleid = x.GetString("Id");
                LeaderboardPacket lp = new LeaderboardPacket();

                lp.username = cusername;
                lp.fbid = fxid;
                lp.gplayid = googleid;
                lp.maxhit = numberofkilled;

                if(numberofkilled>0)
                {
                    LeaderboardPackets.Add(lp);
                }
                

            }
            // Delivered once, then cleared, so every later load needs a new handler, and
            // LobbyConnectCallback stops firing loads.
            EventSender.SendEvent(leaderboardhandlers, LeaderboardPackets);
            leaderboardhandlers = null;
        }
        ));

        
        

    }


    /// <summary>
    /// With no client yet, SimpleLobbyConnect starts the lobby chain. When LobbyConnect finishes,
    /// it raises lobbyconnectcallback, and LobbyConnectCallback finds the stored handler and calls
    /// LoadLeaderboard.
    /// </summary>
    public void LoadLeaderboard(System.Action<List<LeaderboardPacket>> handler)
    {
        leaderboardhandlers = handler;

        if(currentclient==null)
        {
             SimpleLobbyConnect(); 
        }
        else
        {
            LoadLeaderboard();
        }
    }



    /// <summary>
    /// Sends Leave on the current connection, if there is one, as the application quits.
    /// </summary>
    void OnApplicationQuit()
    {
        MyDebug.Log("Exit BBB");
        Leave();
    }

}
