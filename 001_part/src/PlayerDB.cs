/*
 * Keeps one player's profile in memory and saves it as a JSON string under the PlayerPrefs key
 * LocalDB. Coin, chip and power-up balances live in Pouch objects. The public Add and Minus
 * methods do not change them directly: they send the amount through the pouch's increment or
 * decrement delegate, which InitialiseEvent wires to private handlers that update the pouch, raise
 * the caller's callback and call Serialize. Profile strings change through the public Action
 * fields, whose handlers store the value, hashing passwords, and save. Profile pictures download
 * as coroutines on the LoadResources viewer and are kept as a Sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// A counter: Increment and Decrement change the held value by an amount, GetPouch reads it, and
/// GetPouchType tells which balance it is.
/// </summary>
public interface IPouch<T>
{
    void Increment(T t);
    void Decrement(T t);

    T GetPouch
    {
        get;
    }
    POUCHTYPE GetPouchType
    {
        get;
    }
}


public class PlayerDB : System.IDisposable
{
    /// <summary>
    /// JSON field names used by Serialize and getLocalPlayerDB; renaming one leaves data saved
    /// earlier under the old name unread.
    /// </summary>
    private const string MoneyKey = "Money";
    private const string ChipsKey = "Chips";
    private const string UserKey = "UserId";
    private const string RcodeKey = "Rcode";
    private const string PointKey = "Point";
    private const string RpointKey = "Rpoint";
    private const string NameKey = "UserName";
    private const string EmailKey = "Email";
    private const string PasswordKey = "Password";
    private const string FbIDKey = "FBKey";
    private const string Remember = "Remember";
    private const string uniquenamekey = "UniqueName";
    private const string powerupkey = "Powerup";
    public readonly int userid;
    public string point;
    public string rpoints;
    /// <summary>
    /// money, ticket and powerup are the interface views of the same objects that InitialiseEvent
    /// casts into coinpouch, ticketpouch and poweruppouch.
    /// </summary>
    public IPouch<double?> money;
    public IPouch<double?> ticket;
    public IPouch<double?> powerup;
    public string roomPointValue;
    public string minEntryValue;
    public string jsondata;
    public int numberofplay;
    public int numberofwin;
    public int numberofloose;
    Sprite playersprite;
    public Pouch<double?> coinpouch;
    public Pouch<double?> ticketpouch;
    public Pouch<double?> poweruppouch;
    public int spinamount;
    public string nfacebookid = string.Empty;
    public string isRemember = "0";
    public int Level = 1;
    public readonly string rcode = string.Empty;
    public string username = string.Empty;
    public string emaild = string.Empty;
    public string password = string.Empty;
    public string facebookid = string.Empty;
    /// <summary>
    /// Each Action starts as an empty lambda, so it can be invoked before any handler is added; the
    /// constructors add the private handlers below.
    /// </summary>
    public Action<string> usernameaction = (string a) => { };
    public Action<string> passwordaction = (string a) => { };
    public Action<string> emailaction = (string a) => { };
    public Action<string> facebookidaction = (string a) => { };
    public Action<string> uniquenameaction = (string a) => { };
    public string uniquename
    {
        get;
        set;
    }
    #region Parameterized Ctro
    public PlayerDB()
    {
        // The pouches must exist before InitialiseEvent runs, because it casts them and subscribes
        // to their delegates; a null cast result would throw on the first +=.
        money = new Pouch<double?>(POUCHTYPE.MONEY);
        ticket = new Pouch<double?>(POUCHTYPE.TICKET);
        powerup = new Pouch<double?>(POUCHTYPE.POWERUP);
        InitialiseEvent();
        usernameaction += UserNameAction;
        emailaction += EmailAction;
        passwordaction += PasswordAction;
        facebookidaction += FacebookIDAction;
        uniquenameaction += UniqueNameAction;
    }
    public PlayerDB(int _userid, string _rcode, string _point, string _rpoints, double? coinamount, double? chipamount, double? powerupamount)
    {
        this.money = new Pouch<double?>(POUCHTYPE.MONEY);
        this.ticket = new Pouch<double?>(POUCHTYPE.CHIPS);
        this.powerup = new Pouch<double?>(POUCHTYPE.POWERUP);
        InitialiseEvent();
        this.userid = _userid;
        this.rcode = _rcode;
        this.point = _point;
        this.rpoints = _rpoints;
        usernameaction += UserNameAction;
        emailaction += EmailAction;
        passwordaction += PasswordAction;
        facebookidaction += FacebookIDAction;
        MyDebug.Log("Coin Amount " + coinamount + " Chips Amount " + chipamount);
        // Sends a zero increment with an empty callback through each pouch's delegate, which
        // InitialiseEvent has wired to the handlers that update the balance and save; a null
        // balance plus zero becomes 0.
        EventSender.SendEvent<double?, System.Action>(coinpouch.incrementevent, 0, (() =>
        {
        }));
        EventSender.SendEvent<double?, System.Action>(ticketpouch.incrementevent, 0, (() =>
        {
        }));
        EventSender.SendEvent<double?, System.Action>(poweruppouch.incrementevent, 0, (() =>
        {
        }));
        uniquenameaction += UniqueNameAction;
    }
    #endregion
    public Sprite PlayerPic
    {
        get
        {
            return this.playersprite;
        }
    }
    public string GetCoin
    {
        get
        {
            // A null balance is shown as 0; Utils.MaxThreeSignificantDigits does the formatting.
            return Utils.MaxThreeSignificantDigits(coinpouch.GetPouch ?? 0);

        }
    }
    public string GetTicket
    {
        get
        {
            return Utils.MaxThreeSignificantDigits(ticketpouch.GetPouch ?? 0);

        }
    }


    public string GetPowerUP
    {
        get
        {
            return Utils.MaxThreeSignificantDigits(poweruppouch.GetPouch ?? 0);

        }
    }

    #region Money operation

    public void MinusCoin(double d)
    {
        double? value1 = d;

        // The subscribed DecrementCoinAction subtracts the amount, raises this Serialize callback
        // and saves again; a result below zero makes Pouch throw before the balance changes.
        EventSender.SendEvent<double?, System.Action>(coinpouch.decrementevent, d, (() =>
        {
            Serialize();
        }));
    }
    public void MinusChips(double d)
    {
        double? value1 = d;

        EventSender.SendEvent<double?, System.Action>(ticketpouch.decrementevent, d, (() =>
        {
            Serialize();
        }));
    }
    public void AddCoin(double d)
    {
        double? value1 = d;

        // Same path as MinusCoin, but through the increment delegate and IncrmentCoinAction.
        EventSender.SendEvent<double?, System.Action>(coinpouch.incrementevent, value1, (() =>
        {
            Serialize();
        }));
    }

    public void AddPowerUp(double d)
    {
        double? value1 = d;

        EventSender.SendEvent<double?, System.Action>(poweruppouch.incrementevent, value1, (() =>
        {
            // GetPouch.Value assumes a non-null balance, which holds after an increment by a
            // non-null amount.
            MyDebug.Log(poweruppouch.GetPouch.Value.ToString());
            Serialize();
        }));
    }
    public void MinusPowerUp(double d)
    {
        double? value1 = d;
        EventSender.SendEvent<double?, System.Action>(poweruppouch.decrementevent, value1, (() =>
        {
            Serialize();
        }));
    }
    public void AddChips(double d)
    {
        double? value1 = d;

        // Chips are kept in the ticket pouch.
        EventSender.SendEvent<double?, System.Action>(ticketpouch.incrementevent, value1, (() =>
        {
            Serialize();
        }));
    }

    #endregion

    #region Handle Events
    void FacebookIDAction(string obj)
    {
        facebookid = obj;
        // The picture download runs as a coroutine, so the save below happens before the sprite
        // arrives; isRemember is set after Serialize and is only written by the next save.
        DownloadImage(obj);
        Serialize();

        isRemember = "1";
    }
    void UniqueNameAction(string obj)
    {
        uniquename = obj;
        Serialize();
    }
    void PasswordAction(string obj)
    {
        // Each call makes a new salt, so the same password gives a different string every time and
        // can't be matched by string equality.
        password = HashPassword(obj);
        Serialize();
    }
    void EmailAction(string obj)
    {
        emaild = obj;
        Serialize();
    }
    void UserNameAction(string obj)
    {
        username = obj;
        Serialize();
    }

    /// <summary>
    /// The password is kept only as a salted PBKDF2 hash ("salt:hash", both base64), so the copy
    /// saved in the player preferences does not give it away.
    /// </summary>
    static string HashPassword(string value)
    {
        // 16 random salt bytes and a 32-byte PBKDF2 SHA-256 output at 100000 iterations take 24
        // and 44 base64 characters, giving a 69-character string with the colon.
        byte[] salt = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        byte[] hash = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(value, salt, 100000, System.Security.Cryptography.HashAlgorithmName.SHA256, 32);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }

    #endregion

    #region Money Value Changed

    /// <summary>
    /// Wired to poweruppouch.incrementevent: it updates the balance through the interface, raises
    /// the caller's callback via EventSender, then saves; if Increment throws, neither the callback
    /// nor the save runs.
    /// </summary>
    void IncPowerUpAction(double? obj, Action handler = null)
    {
        powerup.Increment(obj);
        if (handler != null) EventSender.SendEvent(handler);
        Serialize();
    }
    void DecPowerUpAction(double? obj, Action handler = null)
    {
        powerup.Decrement(obj);
        if (handler != null) EventSender.SendEvent(handler);
        Serialize();
    }
    void InitialiseEvent()
    {
        // The as-casts recover the concrete Pouch so its public delegate fields can be subscribed.
        coinpouch = money as Pouch<double?>;
        ticketpouch = ticket as Pouch<double?>;
        poweruppouch = powerup as Pouch<double?>;
        coinpouch.incrementevent += IncrmentCoinAction;
        ticketpouch.incrementevent += IncrementChipAction;
        coinpouch.decrementevent += DecrementCoinAction;
        ticketpouch.decrementevent += DecrementChipAction;

        poweruppouch.incrementevent += IncPowerUpAction;
        poweruppouch.decrementevent += DecPowerUpAction;

    }

    void DecrementCoinAction(double? obj, Action handler = null)
    {
        // Pouch.Decrement throws when the result would be negative, leaving the balance unchanged,
        // so the callback and the save are skipped.
        money.Decrement(obj);
        if (handler != null) EventSender.SendEvent(handler);
        Serialize();
    }
    void DecrementChipAction(double? obj, Action handler = null)
    {
        ticket.Decrement(obj);
        if (handler != null) EventSender.SendEvent(handler);
        Serialize();
    }
    void IncrementChipAction(double? obj, Action handler = null)
    {
        ticket.Increment(obj);
        if (handler != null) EventSender.SendEvent(handler);
        Serialize();
    }
    void IncrmentCoinAction(double? obj, Action handler = null)
    {
        money.Increment(obj);
        if (handler != null) EventSender.SendEvent(handler);
        Serialize();
    }
    #endregion

    #region IDisposable implementation

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    public void Dispose()
    {
        // Dispose only suppresses finalization, so once it is called the finalizer below, which
        // removes the subscriptions, does not run.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="PlayerDB"/> class.
    /// </summary>
    ~PlayerDB()
    {
        // The finalizer recasts the pouches and removes the coin, chip and profile handlers before
        // calling Dispose.
        coinpouch = money as Pouch<double?>;
        ticketpouch = ticket as Pouch<double?>;
        coinpouch.incrementevent -= IncrmentCoinAction;
        ticketpouch.incrementevent -= IncrementChipAction;
        coinpouch.decrementevent -= DecrementCoinAction;
        ticketpouch.decrementevent -= DecrementChipAction;
        usernameaction -= UserNameAction;
        emailaction -= EmailAction;
        passwordaction -= PasswordAction;
        facebookidaction -= FacebookIDAction;
        Dispose();
    }



    #endregion

    #region Data Load Cache
    /// <summary>
    /// Builds one JSON object from the current state and overwrites the whole LocalDB entry.
    /// Balances are written only when non-null and the unique name only when non-empty, so those
    /// keys may be absent. The password field holds what is stored, which after PasswordAction is
    /// the salt:hash string.
    /// </summary>
    public void Serialize()
    {
        Pouch<double?> val = (money as Pouch<double?>);
        JSONObject obj = new JSONObject();
        obj.AddField(PasswordKey, password.ToString());
        if (money != null)
        {
            if (money.GetPouch != null)
            {
                obj.AddField(MoneyKey, money.GetPouch.Value.ToString());
            }
        }

        if (ticket != null)
        {
            if (ticket.GetPouch != null)
            {
                obj.AddField(ChipsKey, ticket.GetPouch.Value.ToString());
            }
        }

        obj.AddField(UserKey, userid.ToString());

        if (ticket != null)
        {
            if (powerup.GetPouch != null)
            {
                obj.AddField(powerupkey, powerup.GetPouch.Value.ToString());
            }
        }

        obj.AddField(NameKey, username.ToString());
        obj.AddField(EmailKey, emaild.ToString());
        if (!string.IsNullOrEmpty(uniquename))
        {
            obj.AddField(uniquenamekey, uniquename.ToString());
        }
        obj.AddField(FbIDKey, facebookid.ToString());
        obj.AddField(Remember, isRemember);

        string str_json = obj.print(false);
        // Every save replaces the previous LocalDB string; PlayerPrefs keeps it in memory until
        // Unity writes preferences to disk.
        PlayerPrefs.SetString("LocalDB", str_json);

        MyDebug.Log("Player Data is saved");
    }

    private string DeSerializePlayerProfile
    {
        get
        {
            // Returns an empty string when nothing has been saved.
            return PlayerPrefs.GetString("LocalDB", string.Empty);
        }
    }
    /// <summary>
    /// Returns a new PlayerDB filled from LocalDB, or null when nothing is saved. Only email,
    /// password, remember flag, Facebook id, user name and, if present, unique name are copied;
    /// balances, user id and rcode are not read. Fields are set directly rather than through the
    /// Action fields, so the stored hash is not hashed again and nothing is saved.
    /// </summary>
    public PlayerDB getLocalPlayerDB()
    {
        string data = DeSerializePlayerProfile;
        MyDebug.Log("LOCAL DB " + (string.IsNullOrEmpty(data) ? "empty" : "loaded"));

        if (!string.IsNullOrEmpty(data))
        {
            JSONObject obj = new JSONObject(data, false);
            PlayerDB res = new PlayerDB();
            // GetField is used without HasField for the keys that Serialize always writes.
            res.emaild = obj.GetField(EmailKey).str;
            res.password = obj.GetField(PasswordKey).str;
            res.isRemember = obj.GetField(Remember).str;
            res.facebookid = obj.GetField(FbIDKey).str;
            res.username = obj.GetField(NameKey).str;
            if (obj.HasField(uniquenamekey))
            {
                res.uniquename = obj.GetField(uniquenamekey).str;
            }
            return res;
        }
        return null;
    }
    #endregion

    #region PropertPic
    public void DownloadImage(string fbid)
    {
        // A null or empty id is skipped; PassData is called with no callback.
        if (!string.IsNullOrEmpty(fbid))
        {
            PassData(fbid, null);
        }
    }
    public void PassData(string fbid, System.Action callback = null)
    {

        // Ids containing the letter g return at once, so no picture is set and the callback is not
        // raised.
        if (fbid.Contains("g"))
        {
            // In Case Of Google Plus
            return;
        }
        var profilefacebookpicurl = "https://graph.facebook.com/" + fbid + "/picture?type=large";
        // PlayerDB is not a MonoBehaviour, so the LoadResources viewer hosts the download
        // coroutine.
        var tar = (((LoadResources)Displayer.Instance.GetTargetViewer(typeof(LoadResources))));
        tar.StartCoroutine(Utils.DownloadImage(profilefacebookpicurl, (obj) =>
        {
            Texture2D tex2d = obj as Texture2D;
            // A texture 16 pixels wide or narrower counts as a failed download and is replaced by
            // the LoadResources avatar; a 200-pixel-wide picture becomes a sprite with a centered
            // pivot at 128 pixels per unit.
            if (tex2d != null && tex2d.width > 16)
            {
                var texcreate = tex2d;
                playersprite = Sprite.Create(texcreate, new Rect(0f, 0f, texcreate.width, texcreate.height), new Vector2(0.5f, 0.5f), 128);

                // The callback is raised in both branches, after playersprite is set.
                if (callback != null)
                {
                    EventSender.SendEvent(callback);
                }
            }
            else
            {
                var loadres = ((LoadResources)Displayer.Instance.GetTargetViewer(typeof(LoadResources)));
                playersprite = loadres.avatar;
                if (callback != null)
                {
                    EventSender.SendEvent(callback);
                }
            }
        }));
    }
    public void PassDataG(string imageurldirect, System.Action callback = null)
    {

        // Same as PassData, but it downloads from the given URL as is, with no id check.
        var profilefacebookpicurl = imageurldirect;
        var tar = (((LoadResources)Displayer.Instance.GetTargetViewer(typeof(LoadResources))));
        tar.StartCoroutine(Utils.DownloadImage(profilefacebookpicurl, (obj) =>
        {
            Texture2D tex2d = obj as Texture2D;
            if (tex2d != null && tex2d.width > 16)
            {
                var texcreate = tex2d;
                playersprite = Sprite.Create(texcreate, new Rect(0f, 0f, texcreate.width, texcreate.height), new Vector2(0.5f, 0.5f), 128);

                if (callback != null)
                {
                    EventSender.SendEvent(callback);
                }
            }
            else
            {
                var loadres = ((LoadResources)Displayer.Instance.GetTargetViewer(typeof(LoadResources)));
                playersprite = loadres.avatar;
                if (callback != null)
                {
                    EventSender.SendEvent(callback);
                }
            }
        }));
    }
    public void LoadTextureImage(Image img)
    {
        // Unlike PassData, this sets the Image directly and uses 256 pixels per unit; on a failed
        // download it shows the avatar without changing playersprite.
        if (!string.IsNullOrEmpty(facebookid))
        {
            if (facebookid.Contains("g"))
            {
                return;
            }
            var profilefacebookpicurl = "https://graph.facebook.com/" + facebookid + "/picture?type=large";
            var tar = (((LoadResources)Displayer.Instance.GetTargetViewer(typeof(LoadResources))));
            tar.StartCoroutine(Utils.DownloadImage(profilefacebookpicurl, (obj) =>
            {
                Texture2D tex2d = obj as Texture2D;
                if (tex2d != null && tex2d.width > 16)
                {
                    var texcreate = tex2d;
                    playersprite = Sprite.Create(texcreate, new Rect(0f, 0f, texcreate.width, texcreate.height), new Vector2(0.5f, 0.5f), 256);
                    img.sprite = playersprite;
                }
                else
                {
                    var loadres = ((LoadResources)Displayer.Instance.GetTargetViewer(typeof(LoadResources)));
                    img.sprite = loadres.avatar;
                }
            }));
        }
    }

    #endregion
}

/// <summary>
/// Holds one value of T, null until the first change; both delegates start as empty lambdas, so
/// invoking them is valid before anyone subscribes.
/// </summary>
public class Pouch<T> : IPouch<T>
{
    protected T _t;
    POUCHTYPE pouchtype = POUCHTYPE.NONE;
    public System.Action<T, System.Action> incrementevent = (T a, System.Action b) => { };
    public System.Action<T, System.Action> decrementevent = (T a, System.Action b) => { };
    public Pouch(POUCHTYPE pcht)
    {
        pouchtype = pcht;
    }

    void IPouch<T>.Increment(T t)
    {
        // Picks the typed overload by the runtime type of t: for T double? a boxed value reports
        // double, so only the double branch runs. A null t throws on GetType, and other types are
        // ignored.
        if (t.GetType() == typeof(int))
            Increment(t as int?);
        if (t.GetType() == typeof(decimal))
            Increment(t as decimal?);
        if (t.GetType() == typeof(float))
            Increment(t as float?);
        if (t.GetType() == typeof(double))
            Increment(t as double?);
    }
    void IPouch<T>.Decrement(T t)
    {
        if (t.GetType() == typeof(int))
            Decrement(t as int?);
        if (t.GetType() == typeof(decimal))
            Decrement(t as decimal?);
        if (t.GetType() == typeof(float))
            Decrement(t as float?);
        if (t.GetType() == typeof(double))
            Decrement(t as double?);
        MyDebug.Log("Decrement  T value " + _t);

    }

    public T GetPouch
    {
        get { return _t; }
    }

    public POUCHTYPE GetPouchType
    {
        get { return pouchtype; }
    }


    protected void Increment(int? _a)
    {
        // A null current value counts as zero; adding a null amount gives a null result through
        // lifted arithmetic.
        int? valsa = (_t as int?) ?? 0;
        valsa = valsa + (int?)_a;
        // Boxing then unboxing turns the local nullable back into T, which works only when T
        // matches this overload's type.
        _t = (T)(object)valsa;
    }
    protected void Increment(decimal? _a)
    {
        decimal? valsa = (_t as decimal?) ?? 0;
        valsa = valsa + (decimal?)_a;
        _t = (T)(object)valsa;
    }
    protected void Increment(float? _a)
    {
        float? valsa = (_t as float?) ?? 0;
        valsa = valsa + (float?)_a;
        _t = (T)(object)valsa;
    }
    protected void Increment(double? _a)
    {
        double? valsa = (_t as double?) ?? 0;
        valsa = valsa + (double?)_a;
        _t = (T)(object)valsa;
    }



    protected void Decrement(int? _a)
    {
        int? valsa = (_t as int?) ?? 0;
        valsa = valsa - (int?)_a;

        // A negative result throws before _t is assigned, so the balance keeps its old value: 5
        // minus 7 gives -2 and throws, leaving 5. A result of exactly 0 is stored.
        if (valsa < 0)
        {
            valsa = 0;
            throw new System.Exception("Value be less then zero so sort out this quick ");
        }
        _t = (T)(object)valsa;
    }
    protected void Decrement(double? _a)
    {
        double? valsa = (_t as double?) ?? 0;
        valsa = valsa - (double?)_a;
        MyDebug.Log("XXXXXXX " + valsa + "  , Avalie " + _a.Value);

        if (valsa < 0)
        {
            valsa = 0;
            throw new System.Exception("Value be less then zero so sort out this quick ");
        }
        _t = (T)(object)valsa;
    }
    protected void Decrement(decimal? _a)
    {
        decimal? valsa = (_t as decimal?) ?? 0;
        valsa = valsa - (decimal?)_a;
        if (valsa < 0)
        {
            valsa = 0;
            throw new System.Exception("Value be less then zero so sort out this quick ");
        }
        _t = (T)(object)valsa;
    }
    protected void Decrement(float? _a)
    {
        float? valsa = (_t as float?) ?? 0;
        valsa = valsa - (float?)_a;
        if (valsa < 0)
        {
            valsa = 0;
            throw new System.Exception("Value be less then zero so sort out this quick ");
        }
        _t = (T)(object)valsa;
    }

}
