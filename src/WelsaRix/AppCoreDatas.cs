/*
 * Holds the app's shared runtime state as one MonoBehaviour reached through a static Instance:
 * player profile, VIP and subscription flags, wallet, privacy rules, server time and download
 * folders. Awake registers the first instance and creates the download directories. SetPlayerInfos
 * is the main entry point: it copies a Dancercard into the fields through property setters, so
 * PlayerChanged events fire along the way, then rebuilds high scores, unlocked avatars and
 * favorites. Several properties don't keep their own copy and instead read from and write through
 * DatasManager, DNAManager or IAPManager. Setters that persist data save at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace WelsaRix
{
    public class AppCoreDatas : MonoBehaviour
    {
        public readonly int connectionProtocolVersion = 37;

        // HOUSTON
        [HideInInspector]
        public List<string> freeCategoryList = new List<string>();
        [HideInInspector]
        public string FTUE_CATEGORY_ID;
        [HideInInspector]
        public string FTUE_CATEGORY_TRACKING_ID = "FTUE";
        [HideInInspector]
        public List<WebViewType> webViewLinks = new List<WebViewType>();
        /// <summary>
        /// Starts as the local clock when the component is created and is later replaced through
        /// the Date setter; SetExpirationDate and the VIP tracking call both read it.
        /// </summary>
        private DateTime _date = DateTime.Now;
        private double _serverTime;

        // System
        [HideInInspector]
        public string googleID = "";
        [HideInInspector]
        public string gameCenterID = "";
        [HideInInspector]
        public string firstPartyUserName = "";
        [HideInInspector]
        public string houstonTier = "";
        [HideInInspector]
        public string CSTS_Url = "";

        // Game settings
        public bool ghostOn = false;
        public bool inputFirst = false;

        // Download paths
        [HideInInspector]
        public string downloadTempPath;
        [HideInInspector]
        public string downloadContentPath;
        [HideInInspector]
        public string downLoadPathAvatars;
        [HideInInspector]
        public string downloadRessourceFolderPathFlags;
        [HideInInspector]
        public string downloadPathFlag256;
        [HideInInspector]
        public string downloadPathFlag128;

        [HeaderAttribute("Video preview handler")]
        public VideoPreviewHandler videoPreviewHandler;

        /// <summary>
        /// Kept private and exposed only through the HoustonDatasReloadTime property.
        /// </summary>
        private const float _houstonDatasReloadTime = 600.0f;
        public const float coverDestroyRefreshTime = 0.5f;
        public const float coverDestroyDragDelayTime = 2.0f;
        public const int coverMaxCount = 35;
        public const int avatarMaxCount = 25;
        public const int BASE_AVATAR_ID = 376;

        /// <summary>
        /// Set by the first Awake that runs; later copies of the component leave it unchanged.
        /// </summary>
        private static AppCoreDatas _instance;
        // HellaDatas
        private int _nbAdFreePlay = 0;
        private bool _noCoinsInShop = false;
        private DataProtectionRules _dataProtectionRule = DataProtectionRules.Nothing;
        private int _playerAge = 0;
        private GDPRSettings _gdprSettings = null;
        private bool _isNewPlayer = false;
        private string _authToken;
        private string _songToken;
        private long _suggestedRoomNumber;
        [HideInInspector]
        public long roomNumber = 0;
        [HideInInspector]
        public string devicePaired;

        private bool _TU6PlayerDetected;
        private bool _isRoomVIP;
        private bool _isPlayerVIP;

        // IAP
        public bool _gracePeriod = false;
        public bool _accountHoldPeriod = false;
        public bool _subscriptionWillCancel = false;
        public bool _winbackOffer = false;
        public DateTime _renewwalDate;

        private bool _controlEnable = false;
        private SongStart _songStart;
        private XpInfo _xpInfo = new XpInfo();
        private XpInfo _previousXPInfo;
        private int _playerRank = 0;
        private int _nbPlayerMap = 0;
        private DatasManager.PlayerSaveJSON _playerSaveJSON;

        // PRE LOBBY
        private string _ABTestingPop;

        private CoinRegenParams _coinRegenParams;
        public int regenCoinGained = 0;

        // Rewarded videos
        private VideoReward _videoReward = new VideoReward();
        private int _howMuchVideoLeft = 0;

        // GDPR
        private bool _autoCompensate = false;

        // DUANCE CARD VARIABLES
        private string _playerName = "";
        private string _publicId = "";
        // MASTER
        private bool _playerIsMaster = true;
        private DateTime _expirationDate;
        // Dancer
        private int _avatarId = BASE_AVATAR_ID;
        private int _playerLevel = 99;
        private int _averageScore = 0;
        private int _totalDances = 0;
        private int _biggestGroupDancedIn = 0;
        private int _totalSongsPlayed = 0;
        private int _totalStars = 0;
        private int _danceStreak = 0;
        private int _kCalBurned = 0;
        public class HighScore
        {
            public int highestScore;
            public int starsNumber;
            public string songTitle = "";
            public string artistName = "";
        }
        public HighScore highScore;
        private string _flagID = "FR_c";
        /// <summary>
        /// Always merged into the unlocked avatar list by _ManageUnlockedAvatars, whatever the
        /// server sends.
        /// </summary>
        private int[] _baseAvatar = { 67, 239, 371, 376, 380};
        private List<int> _unlockedAvatars = new List<int>();
        private List<Highscore> _listHighScore = new List<Highscore>();
        private string _playerColor = "";
        private int _masterAvatarID;
        private string _masterName;
        private string _masterCountry;
        private int _masterLevel = 0;

        private List<string> _favoriteSongIds = new List<string>();
        private Wallet _playerWallet = new Wallet();

        private bool _payedForGame = false;

        // Set the level cap for the player.
        public int maxLevel = 0;

        public readonly int scoreLevelTransformStar = 2000;
        public readonly int maxStars = 5;

        /// <summary>
        /// Before any Awake has run, _instance is null and the getter searches the scene with
        /// FindObjectOfType on every call, without storing the result.
        /// </summary>
        public static AppCoreDatas Instance
        {
            get
            {
                if (_instance == null)
                {
                    return FindObjectOfType<AppCoreDatas>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only the first instance to wake sets the download paths and creates the folders; a
        /// second component returns at once and keeps its default field values.
        /// </summary>
        private void Awake()
        {
            if(_instance != null)
            {
                return;
            }
            _instance = this;

            // highScore must exist before SetPlayerInfos runs, because _ComputeHighScore writes
            // into it without checking for null.
            highScore = new HighScore();
            downloadTempPath = Application.temporaryCachePath;
            downloadContentPath = Application.persistentDataPath + "/DLC/";
            downLoadPathAvatars = Application.persistentDataPath + "/DLC/AvatarData/";
            downloadRessourceFolderPathFlags = "Flags/flags";
            downloadPathFlag128 = "128/";

            // The cover folder is created here, but its path is kept only in this local variable.
            string downLoadpathCovers = Application.persistentDataPath + "/DLC/SongBigCover/";

            FileManager.CreateDirectory(downloadTempPath);
            FileManager.CreateDirectory(downloadContentPath);
            FileManager.CreateDirectory(downLoadPathAvatars);
            FileManager.CreateDirectory(downLoadpathCovers);

            Debug.Log("AppCoreDatas: download temp path: " + downloadTempPath);
            Debug.Log("AppCoreDatas: download content path: " + downloadContentPath);
            Debug.Log("AppCoreDatas: downLoad avatars path: " + downLoadPathAvatars);
        }

        /// <summary>
        /// Stored in the DatasManager save data rather than in a field here, and every set writes
        /// the save at once.
        /// </summary>
        public bool IsGPGAllowed
        {
            get { return DatasManager.Instance.playerSaveJson.isGPGAllowed; }
            set
            {
                DatasManager.Instance.playerSaveJson.isGPGAllowed = value;
                DatasManager.Instance.SavePlayerInfo();
            }
        }

        /// <summary>
        /// Reads and writes the tracking record owned by DNAManager; the setter saves the whole
        /// record through DatasManager after changing the counter.
        /// </summary>
        public int AdCounter
        {
            get { return DNAManager.Instance.trackingInfo.adCounter; }
            set
            {
                var tracking = DNAManager.Instance.trackingInfo;
                tracking.adCounter = value;
                DatasManager.Instance.SaveTrackingInfo(tracking);
            }
        }

        public int NbAdFreePlay
        {
            get { return _nbAdFreePlay; }
            set { _nbAdFreePlay = value; }
        }

        public bool NoCoinsInShop
        {
            get { return _noCoinsInShop; }
            set { _noCoinsInShop = value; }
        }

        public DataProtectionRules DataProtectionRule
        {
            get { return _dataProtectionRule; }
            set { _dataProtectionRule = value; }
        }

        /// <summary>
        /// True only under COPPA with an age below 13. The age starts at 0, so a COPPA rule set
        /// before any age arrives already counts as under 13.
        /// </summary>
        public bool IsPlayerBelow13COPPA
        {
            get
            {
                return _playerAge < 13 && _dataProtectionRule == AppCoreDatas.DataProtectionRules.COPPA;
            }
        }

        public int PlayerAge
        {
            get { return _playerAge; }
            set { _playerAge = value; }
        }

        public GDPRSettings gdprSettings
        {
            get { return _gdprSettings; }
            set { _gdprSettings = value; }
        }

        public bool IsNewPlayer
        {
            get { return _isNewPlayer; }
            set { _isNewPlayer = value; }
        }

        public string AuthenToken
        {
            get { return _authToken; }
            set { _authToken = value; }
        }

        public string SongToken
        {
            get { return _songToken; }
            set { _songToken = value; }
        }

        public void ManageGdpr()
        {
            Debug.Log("AppcoreDatas: Privacy policy is GDPR");
        }

        /// <summary>
        /// Logs the age and then tags the FAQ link so that under-13 COPPA players get the
        /// restricted page.
        /// </summary>
        public void ManageCoppa()
        {
            Debug.Log("AppcoreDatas: Privacy policy is COPPA age " + _playerAge);
            _ProcessFaqUrlBelow13COPPA();
        }

        /// <summary>
        /// GetFAQLink returns the entry stored in webViewLinks, so appending to its urlLink changes
        /// the shared list. The Contains check means repeated calls add the suffix at most once.
        /// Example: "...faq?x=1" becomes "...faq?x=1&amp;ageRestricted", and a second call leaves
        /// it as it is.
        /// </summary>
        void _ProcessFaqUrlBelow13COPPA()
        {
            WebViewType faqUrl = GetFAQLink;
            if (faqUrl == null)
                return;

            const string ageRestricted = "&ageRestricted";
            if (!faqUrl.urlLink.Contains(ageRestricted) && IsPlayerBelow13COPPA)
            {
                faqUrl.urlLink += ageRestricted;
            }

            Debug.Log("AppcoreDatas: faq url is " + faqUrl.urlLink);
        }

        public long PendingRoomNumber
        {
            set { _suggestedRoomNumber = value; }
            get { return _suggestedRoomNumber; }
        }

        /// <summary>
        /// A VIP player overrides the room flag, so this reads true whenever IsPlayerVIP is true,
        /// whatever was stored for the room. The setter stores only the room flag and sends
        /// RoomVIPUpdated even when the value does not change.
        /// </summary>
        public bool IsRoomVIP
        {
            get
            {
                if (_isPlayerVIP) return _isPlayerVIP;

                return _isRoomVIP;
            }
            set
            {
                _isRoomVIP = value;
                EventManager.Instance.SendEvent(EventSignal.RoomVIPUpdated, value);
            }
        }

        public bool IsPlayerVIP
        {
            get { return _isPlayerVIP; }
            // The tracking call to DNAManager goes out only when the value actually changes, and
            // it receives Date and the current _expirationDate. The PlayerVIPUpdated event is sent
            // on every set.
            set
            {
                if (_isPlayerVIP != value)
                {
                    DNAManager.Instance.SendContextVip(Date, _expirationDate, value);
                }
                _isPlayerVIP = value;
                EventManager.Instance.SendEvent(EventSignal.PlayerVIPUpdated, value);
            }
        }

        public bool GracePeriodPopup
        {
            get { return _gracePeriod; }
        }

        public bool AccountHoldPeriod
        {
            get { return _accountHoldPeriod; }
        }

        public bool SubscriptionWillCancel
        {
            get { return _subscriptionWillCancel; }
        }

        /// <summary>
        /// Needs both the CANCEL state seen by ProcessSubRenewwalSpecialState and the IAP manager's
        /// intro-price eligibility.
        /// </summary>
        public bool WinbackOffer
        {
            get { return _winbackOffer && IAPManager.Instance.WinbackOfferIntroPriceEligible; }
        }
        
        public DateTime RenewwalDate
        {
            get { return _renewwalDate; }
        }
        
        /// <summary>
        /// A null renewal or an empty status leaves every flag as it was. The date must parse in
        /// the exact "yyyy-MM-dd HH:mm:ss" form; otherwise the method logs an error and returns
        /// before it sets any flag. Each recognised status only turns its flag on, so flags set by
        /// an earlier call stay true here. An unknown status updates _renewwalDate and nothing
        /// else.
        /// </summary>
        public void ProcessSubRenewwalSpecialState(RenewalData renewalData)
        {
            if (renewalData == null || string.IsNullOrEmpty(renewalData.status))
            {
                Debug.Log("AppCoreDatas: No renewal status");
                return;
            }

            try
            {
                _renewwalDate = DateTime.ParseExact(renewalData.last_status_update_date, "yyyy-MM-dd HH:mm:ss", new CultureInfo("fr-FR"));
                Debug.Log($"AppCoreDatas: Renewal status {renewalData.status} date {_renewwalDate}");
            }
            catch (Exception)
            {
                Debug.LogError("AppCoreDatas: Renewal status date bad format " + renewalData.last_status_update_date);
                return;
            }

            if (renewalData.status == "ENTER_GRACE_PERIOD")
            {
                Debug.Log("AppCoreDatas: We are on GRACE PERIOD");
                _gracePeriod = true;
            }
            else if (renewalData.status == "ENTER_ACCOUNT_ON_HOLD")
            {
                Debug.Log("AppCoreDatas: We are on ACCOUNT HOLD");
                _accountHoldPeriod = true;
            }
            else if (renewalData.status == "CANCEL")
            {
                _subscriptionWillCancel = true;

                if (!IsPlayerVIP)
                {
                    _winbackOffer = true;

                    Debug.Log("AppCoreDatas: WINBACK OFFER enabled");
                }
            }
        }

        public SongStart SongStartValue
        {
            get { return _songStart; }
            set { _songStart = value; }
        }

        public XpInfo XPInfoValue
        {
            get { return _xpInfo; }
        }

        public XpInfo PreviousXPInfoValue
        {
            get { return _previousXPInfo; }
        }

        /// <summary>
        /// Keeps the previous XP record so callers can compare the old and new values through
        /// PreviousXPInfoValue; two calls in a row lose the older of the two.
        /// </summary>
        public void SetXPInfo(XpInfo xpInfo)
        {
            _previousXPInfo = _xpInfo;
            _xpInfo = xpInfo;
        }

        public CoinRegenParams CoinRegenValue
        {
            get { return _coinRegenParams; }
            set { _coinRegenParams = value; }
        }
        
        public bool AutoCompensate
        {
            get { return _autoCompensate; }
            set { _autoCompensate = value; }
        }

        public VideoReward VideoRewardValue
        {
            get { return _videoReward; }
            set { _videoReward = value; }
        }

        public int HowMuchVideoLeft
        {
            get { return _howMuchVideoLeft; }
            set { _howMuchVideoLeft = value; }
        }

        /// <summary>
        /// Linear scan that returns the first link whose URL contains "faq" in lowercase, since the
        /// match is case-sensitive; null when there is none.
        /// </summary>
        public WebViewType GetFAQLink
        {
            get
            {
                for (int i = 0; i < webViewLinks.Count; i++)
                {
                    WebViewType link = webViewLinks[i];
                    if (link.urlLink.Contains("faq"))
                    {
                        return link;
                    }
                }

                return null;
            }
        }

        [HideInInspector]
        public void SetHoustonTier(string tier)
        {
            houstonTier = tier.ToLower();
            Debug.Log("AppCoreData: Tier is " + houstonTier);
        }

        public double ServerTime
        {
            get { return _serverTime; }
            set { _serverTime = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                Debug.Log("AppCoreDatas: The date is " + _date);
            }
        }

        public float HoustonDatasReloadTime
        {
            get { return _houstonDatasReloadTime; }
        }

        public DatasManager.PlayerSaveJSON PlayerSaveJSON
        {
            get { return _playerSaveJSON; }
            set { _playerSaveJSON = value; }
        }

        /// <summary>
        /// Reads from and writes to the DatasManager save data. A null or empty ID is ignored, but
        /// SavePlayerInfo still runs in that case. A different non-empty ID replaces the old one
        /// after the old value is logged.
        /// </summary>
        public string PlayerID
        {
            get { return DatasManager.Instance.playerSaveJson.playerID; }
            set
            {
                var datasManager = DatasManager.Instance;
                if (String.IsNullOrEmpty(value))
                {
                    Debug.Log("AppCoreData: the received DCID is null, we don't save it");
                }
                else
                {
                    Debug.Log("<color=blue>Save DC Id: " + value + "</color>");
                    var previousDCID = datasManager.playerSaveJson.playerID;
                    if (value != previousDCID)
                    {
                        Debug.Log("<color=blue>Previous DC Id was: " + previousDCID + "</color>");
                    }
                    datasManager.playerSaveJson.playerID = value;
                }
                datasManager.SavePlayerInfo();
            }
        }

        /// <summary>
        /// Persisted like IsGPGAllowed: every set writes the save immediately.
        /// </summary>
        public bool showPrivacyForSubsc
        {
            get { return DatasManager.Instance.playerSaveJson.showPrivacyForSubsc; }
            set
            {
                DatasManager.Instance.playerSaveJson.showPrivacyForSubsc = value;
                DatasManager.Instance.SavePlayerInfo();
            }
        }

        public string PublicID
        {
            get { return _publicId; }
            set { _publicId = value; }
        }

        /// <summary>
        /// Like AvatarID, PlayerLevel and FlagID, every set sends PlayerChanged with no payload,
        /// even when the value is unchanged.
        /// </summary>
        public string PlayerName
        {
            get { return _playerName; }
            set
            {
                _playerName = value;
                EventManager.Instance.SendEvent(EventSignal.PlayerChanged, null);
            }
        }

        public bool PlayerIsMaster
        {
            get { return _playerIsMaster; }
            set { _playerIsMaster = value; }
        }

        public bool TU6PlayerDetected
        {
            get { return _TU6PlayerDetected; }
            set { _TU6PlayerDetected = value; }
        }

        public int AvatarID
        {
            get { return _avatarId; }
            set
            {
                _avatarId = value;
                EventManager.Instance.SendEvent(EventSignal.PlayerChanged, null);
            }
        }

        public int PlayerLevel
        {
            get { return _playerLevel; }
            set
            {
                _playerLevel = value;
                EventManager.Instance.SendEvent(EventSignal.PlayerChanged, null);
            }
        }

        public string FlagID
        {
            get { return _flagID; }
            set
            {
                _flagID = value;
                EventManager.Instance.SendEvent(EventSignal.PlayerChanged, null);
            }
        }

        /// <summary>
        /// Takes the first two characters of the flag ID, so "FR_c" gives "FR". A flag ID shorter
        /// than two characters makes Substring throw.
        /// </summary>
        public string CountryCode
        {
            get { return _flagID.Substring(0, 2); }
        }

        public bool ControlEnable
        {
            get { return _controlEnable; }
            set { _controlEnable = value; }
        }

        public List<int> UnlockedAvatars
        {
            get { return _unlockedAvatars; }
            set
            {
                _unlockedAvatars = value;
            }
        }

        public string ABTestingPop
        {
            get { return _ABTestingPop; }
            set
            {
                _ABTestingPop = value;
            }
        }
        
        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
        }

        /// <summary>
        /// Uses the later of the two timestamps, which are in milliseconds, and converts it to
        /// seconds from the Unix epoch. It then shifts the result by the gap between Date and the
        /// current UTC time. Example: expiration 5000 and renewal 3000 give 5 seconds after the
        /// epoch, and if Date is 30 seconds ahead of UTC now, the result is 35 seconds after the
        /// epoch. Returns true only when a date was derived. When both inputs are zero, the date is
        /// set to OLE Automation value 0 and the method returns false. Any exception also returns
        /// false.
        /// </summary>
        public bool SetExpirationDate(double expirationDate, double renewalDate)
        {
            double expirationTimestamp = 0;
            
            try
            {            
                if (expirationDate != 0 || renewalDate != 0)
                {
                    expirationTimestamp = expirationDate > renewalDate ? expirationDate : renewalDate;
                    expirationTimestamp = expirationTimestamp / 1000;
                    TimeSpan serverTimeDifference = (Date - DateTime.UtcNow);
                    double serverTimeDifferenceInSecond = serverTimeDifference.TotalSeconds;
                    _expirationDate = ConvertUnixTimeStamp(expirationTimestamp);
                    _expirationDate = _expirationDate.AddSeconds(serverTimeDifferenceInSecond);
                    
                    Debug.Log("AppCoreDatas: VIP pass expiration date " + expirationTimestamp + " -> " + _expirationDate.ToString());
                    return true;
                }

                _expirationDate = DateTime.FromOADate(0);
                Debug.Log("AppCoreDatas: VIP pass expiration timestamp " + expirationTimestamp + " -> " + _expirationDate.ToString());

                return false;
            }
            catch (Exception)
            {
                Debug.Log("AppCoreDatas: VIP pass expiration error " + expirationTimestamp);
                return false;
            }
        }

        /// <summary>
        /// Interprets the value as seconds since the Unix epoch in UTC; fractional seconds are kept
        /// by AddSeconds.
        /// </summary>
        public static DateTime ConvertUnixTimeStamp(double unixTimeStamp)
        {
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return dateTime.AddSeconds(unixTimeStamp);
        }


        public List<Highscore> ListHighScore
        {
            get { return _listHighScore; }
        }

        public int PlayerRank
        {
            get { return _playerRank; }
            set { _playerRank = value; }
        }

        public int NbPlayerMap
        {
            get { return _nbPlayerMap; }
            set { _nbPlayerMap = value; }
        }

        public int AverageScore
        {
            get { return _averageScore; }
            set { _averageScore = value; }
        }

        public int TotalDances
        {
            get { return _totalDances; }
            set { _totalDances = value; }
        }

        public int BiggestGroupDancedIn
        {
            get { return _biggestGroupDancedIn; }
            set { _biggestGroupDancedIn = value; }
        }

        public int TotalSongPlayed
        {
            get { return _totalSongsPlayed; }
            set { _totalSongsPlayed = value; }
        }

        public int TotalStars
        {
            get { return _totalStars; }
            set { _totalStars = value; }
        }

        public int DanceStreak
        {
            get { return _danceStreak; }
            set { _danceStreak = value; }
        }

        public int KCalBurned
        {
            get { return _kCalBurned; }
            set { _kCalBurned = value; }
        }

        public string PlayerColor
        {
            get { return _playerColor; }
            set { _playerColor = value; }
        }

        /// <summary>
        /// Copies the new controller's name, avatar, country and level. It also records whether
        /// this player is now the controller, and then sends MasterChanged with the whole change
        /// object.
        /// </summary>
        public void SetMasterInfos(ControllerChange controlChange)
        {
            _masterName = controlChange.newController.name;
            _masterAvatarID = controlChange.newController.avatar;
            _masterCountry = controlChange.newController.country;
            _masterLevel = controlChange.newController.globalLevel;
            _playerIsMaster = controlChange.isController;

            EventManager.Instance.SendEvent(EventSignal.MasterChanged, controlChange);
        }

        public int MasterAvatarID
        {
            get { return _masterAvatarID; }
        }

        public string MasterName
        {
            get { return _masterName; }
        }

        public string MasterCountry
        {
            get { return _masterCountry; }
        }

        public int MasterLevel
        {
            get { return _masterLevel; }
        }

        public Wallet PlayerWallet
        {
            set { _playerWallet = value; }
            get { return _playerWallet; }
        }

        /// <summary>
        /// The balance lives in the wallet object, so replacing PlayerWallet changes what this
        /// returns. The CoinsUnderCap event is sent only once coin regen parameters are known,
        /// because IsOfferedDisplayed reads the cap from them.
        /// </summary>
        public int Coins
        {
            get { return _playerWallet.balance; }
            set
            {
                _playerWallet.balance = value;

                if (_coinRegenParams != null)
                {
                    EventManager.Instance.SendEvent(EventSignal.CoinsUnderCap, IsOfferedDisplayed());
                }
            }
        }

        public int CoinOffered
        {
            get { return _playerWallet.offeredBalance; }
        }

        public int CoinPurchased
        {
            get { return _playerWallet.purchasedBalance; }
        }

        /// <summary>
        /// True only when nothing was purchased and the offered coins are at or below the regen
        /// cap. Example: purchased 0, offered 80, cap 100 gives true; purchased 5 or offered 120
        /// gives false.
        /// </summary>
        public bool IsOfferedDisplayed()
        {
            if (_playerWallet.purchasedBalance <= 0 && _playerWallet.offeredBalance <= CoinRegenValue.regenCoinsCap)
            {
                return true;
            }
            else if (_playerWallet.purchasedBalance > 0 || _playerWallet.offeredBalance > CoinRegenValue.regenCoinsCap)
            {
                return false;
            }

            return false;
        }

        public bool PayedForGame
        {
            get { return _payedForGame; }
            set { _payedForGame = value; }
        }

        public List<string> favoriteSongIds
        {
            get { return _favoriteSongIds; }
        }

        /// <summary>
        /// Each add or remove asks SongData to refresh its local favorites right away. Add does not
        /// check for duplicates; Remove drops only the first match.
        /// </summary>
        public void AddFavouriteSong(string songId)
        {
            _favoriteSongIds.Add(songId);
            SongData.Instance.UpdateLocalFavorite();
        }

        public void RemoveFavoriteSong(string songId)
        {
            _favoriteSongIds.Remove(songId);
            SongData.Instance.UpdateLocalFavorite();
        }

        /// <summary>
        /// A room number of 0 means not paired; any other value counts as paired.
        /// </summary>
        public bool IsPaired
        {
            get { return roomNumber != 0; }
        }

        /// <summary>
        /// The order matters here. AvatarID is set before _ManageUnlockedAvatars, which adds the
        /// current avatar to the unlocked list. The forced ID and name win over the card values
        /// when they are non-null. Country and wallet change only when the card supplies them. Each
        /// profile setter fires its own PlayerChanged event, so one call sends several. Returns
        /// whether the avatar ID arrived with the offset and was rewritten.
        /// </summary>
        public bool SetPlayerInfos(Dancercard dancerCard, string forceId = null, string forceName = null)
        {
            PlayerID = forceId != null ? forceId : dancerCard._id;
            PlayerName = forceName != null ? forceName : dancerCard.pName;
            PublicID = dancerCard.publicID;
            PlayerLevel = dancerCard.globalLevel;
            if (dancerCard.country != null) { FlagID = dancerCard.country; }
            
            bool avatarUpdated;
            AvatarID = _GetPlayerAvatarID(dancerCard, out avatarUpdated);

            AverageScore = dancerCard.averageScore;
            TotalDances = dancerCard.totalDances;
            BiggestGroupDancedIn = dancerCard.largestDanceRoom;
            DanceStreak = dancerCard.danceStreak;
            KCalBurned = dancerCard.kcalBurned;
            // Counts the entries in the card's high-score list.
            TotalSongPlayed = dancerCard.highscores.Count;

            SetXPInfo(dancerCard.xpInfo);
            if(dancerCard.wallet != null)
                _playerWallet = dancerCard.wallet;

            _ComputeHighScore(dancerCard);
            _ManageUnlockedAvatars(dancerCard.unlockedAvatars);
            _ManageFavorites(dancerCard.favorites);

            return avatarUpdated;
        }

        /// <summary>
        /// A zero avatar falls back to BASE_AVATAR_ID. Values of 10000 or more carry an offset that
        /// is removed, so 10042 becomes 42 and avatarUpdated is true; 42 stays 42 and the flag
        /// stays false.
        /// </summary>
        private int _GetPlayerAvatarID(Dancercard dc, out bool avatarUpdated)
        {
            avatarUpdated = false;

            if (dc.avatar != 0)
            {
                var avatarID = dc.avatar;

                // Houston send this: "avatar": 10000 + "avatarIndex"
                if (avatarID >= 10000)
                {
                    var newAvatarID = avatarID - 10000;
                    avatarID = newAvatarID;

                    Debug.Log("AppcoreData: Player avatar index is " + dc.avatar + " (> 1000) we change it to " + newAvatarID);
                    avatarUpdated = true;
                }
                return avatarID;
            }

            return BASE_AVATAR_ID;
        }

        /// <summary>
        /// Replaces the stored list with the card's high scores and adds up the stars for every
        /// score through GameRule. It keeps the best score and its song. Because the comparison is
        /// strict, a tie keeps the first song found: scores 1500, 3200, 3200 keep the first 3200.
        /// With no scores, the best stays 0 with an empty title. The artist name is not touched.
        /// </summary>
        private void _ComputeHighScore(Dancercard dancerCard)
        {
            string songName = string.Empty;
            int maxHighscore = 0;
            int totalStars = 0;
            _listHighScore.Clear();
            _listHighScore.AddRange(dancerCard.highscores.ToArray());

            for (int i = 0; i < _listHighScore.Count; i++)
            {
                Highscore hs = _listHighScore[i];
                totalStars += GameRule.GetStarByScore(hs.score);
                if (maxHighscore < hs.score)
                {
                    maxHighscore = hs.score;
                    songName = hs.song;
                }
            }

            TotalStars = totalStars;
            highScore.highestScore = maxHighscore;
            highScore.songTitle = songName;
            highScore.starsNumber = GameRule.GetStarByScore(maxHighscore);
        }

        /// <summary>
        /// Base avatar IDs missing from the incoming list are appended to that list itself, so the
        /// caller's list changes too. The merged list is then copied into _unlockedAvatars. Finally
        /// the current avatar is added if it is absent, which is why AvatarID must already be set.
        /// </summary>
        private void _ManageUnlockedAvatars(List<int> unlockedAvatars)
        {
            _unlockedAvatars.Clear();
            for (int i = 0; i < _baseAvatar.Length; i++)
            {
                if (!unlockedAvatars.Contains(_baseAvatar[i]))
                {
                    unlockedAvatars.Add(_baseAvatar[i]);
                }
            }

            for (int i = 0; i < unlockedAvatars.Count; i++)
            {
                _unlockedAvatars.Add(unlockedAvatars[i]);
            }

            if (!UnlockedAvatars.Contains(_avatarId))
                UnlockedAvatars.Add(_avatarId);
        }

        /// <summary>
        /// Goes through AddFavouriteSong, so SongData refreshes once per entry. With an empty list
        /// the stored favorites are cleared and no refresh call is made.
        /// </summary>
        public void _ManageFavorites(List<string> favorites)
        {
            _favoriteSongIds.Clear();
            for (int i = 0; i < favorites.Count; i++)
            {
                AddFavouriteSong(favorites[i]);
            }
        }

        /// <summary>
        /// Nothing is the default until a rule is assigned; IsPlayerBelow13COPPA reacts only to
        /// COPPA.
        /// </summary>
        public enum DataProtectionRules
        {
            Nothing,
            GDPR,
            COPPA
        }
    }
}
