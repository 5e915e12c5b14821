/*
 * Data-only classes, most marked [Serializable], whose fields mirror message payloads: a greeting
 * with a nested player card, room and controller events, song start and end results, purchases,
 * coin regeneration, promos and in-game messages. They hold no logic; nesting builds the trees, as
 * with Hello holding a Dancercard that holds Wallet, XpInfo, Challenges, CoinRegenParams and
 * RenewalData. With a name-matching serializer such as Unity's JsonUtility each field name, case
 * included, is the key it reads and writes, so renaming a field changes which value fills it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security;
using UnityEngine;
using WelsaRix;

namespace WelsaRix
{
	/// <summary>
	/// Pairs a MessageType value with a raw string payload; unlike most classes here it has no
	/// [Serializable] attribute.
	/// </summary>
	public class MessageData
	{
		public MessageType type;
		public string json;
	}

	[Serializable]
	public class ConnectedInfo
	{
		public bool result;
	}

	public class NoData
	{
	}

	[Serializable]
	public class SyncData
	{
		public long o;
		public int r;
		public int t;
		public int d;
	}

	/// <summary>
	/// Wraps one SyncData under the field name sync.
	/// </summary>
	[Serializable]
	public class Sync
	{
		public SyncData sync;
	}

	[Serializable]
	public class Horoscope
	{
		public int total;
		public string name;
	}

	/// <summary>
	/// prevXPLevel and prevXpLevel differ only in case and are separate fields; the second is a
	/// nullable int, so it can hold no value where the other int fields default to 0.
	/// </summary>
	[Serializable]
	public class Highscore
	{
		public int score;
		public string song;
		public int level;
		public int prevXPLevel;
		public int nextXPLevel;
		public double completed;
		public int xp;
		public int? prevXpLevel;
	}

	[Serializable]
	public class ChallengesStats
	{
		public int victories;
		public int defeats;
	}

	/// <summary>
	/// active and completed are List&lt;object&gt;, so their elements have no declared type and
	/// must be cast by whoever reads them.
	/// </summary>
	[Serializable]
	public class Challenges
	{
		public List<object> active;
		public List<object> completed;
		public int totalRecieved;
	}

	[Serializable]
	public class Wallet
	{
		public int balance;
		public int offeredBalance;
		public int purchasedBalance;
	}

	[Serializable]
	public class CompensationInfo
	{
		public long execution;
		public int purchasedJD16Bundle;
		public int songsUnlocked;
		public int avatarsUnlocked;
		public int notEligible;
		public int songsLevel5orAbove;
	}

	[Serializable]
	public class RenewToken
	{
		public string token;
	}

	[Serializable]
	public class FindRoom
	{
		public string room;
	}

	/// <summary>
	/// No [Serializable] attribute, though Dancercard holds it as the connectedFrom field.
	/// </summary>
	public class ConnectedFrom
	{
		public int EU;
	}

	/// <summary>
	/// Collections start as empty instances, canUseCoins as true, age as -1 and
	/// currentDataProtectionPolicy as an empty string; every other field takes its type's default,
	/// so a new Dancercard has null nested objects.
	/// </summary>
	[Serializable]
	public class Dancercard
	{
		public string publicID;
		public string session;
		public string pName;
		public int avatar;
		public int averageScore;
		public int largestDanceRoom;
		public int totalDances;
		public int danceStreak;
		public int kcalBurned;
		public ChallengesStats challengesStats;
		public string country;
		public int globalLevel;
		public string _id;
		public XpInfo xpInfo;
		/// <summary>
		/// expiration is a double and renewalDate a long; PurchaseValid repeats this pair with the
		/// same types, next to a RenewalData.
		/// </summary>
		public double expiration;
		public long renewalDate;
		public bool isPlayerVip;
		public Challenges challenges;
		public bool payedForGame;
		public Wallet wallet;
		public string ftueDatas;
		public string lastScreen;
		public string satellite;
		public string lang;
		public string vendor;
		public int paysForRoom;
		public ConnectedFrom connectedFrom;
		public int nextRegenInMillisecond;
		public int regenCoinsGained;
		public bool autoCompensate;
		public CoinRegenParams coinRegen;
		public int nbAdFreePlay;
		public string dnaData;
		public bool ghostOn;
		public bool inputFirst;
		public RenewalData renewalData;
		public List<Highscore> highscores = new List<Highscore>();
		public List<object> friends = new List<object>();
		public List<string> unlockedSongs = new List<string>();
		public List<int> unlockedAvatars = new List<int>();
		public List<string> favorites = new List<string>();
		/// <summary>
		/// Unity's JsonUtility does not serialize Dictionary fields, so with that serializer this
		/// map keeps its constructed value.
		/// </summary>
		public Dictionary<string, long> seenPopup = new Dictionary<string, long>();
		public bool canUseCoins = true;
		public int age = -1;
		public string currentDataProtectionPolicy = string.Empty;
	}

	/// <summary>
	/// completed is a float here and in XpDetails, but a double in Highscore.
	/// </summary>
	[Serializable]
	public class XpInfo
	{
		public int globalXP;
		public int preXPlevel;
		public int nextXPlevel;
		public float completed;
	}

	[Serializable]
	public class ScoringParams
	{
		public bool scalingEnabled;
		public bool clampingEnabled;
		public int clampValue;
		public int thdScaling;
		public int slidingWindowsLength;
		public bool autoAdjust;
	}

	[Serializable]
	public class PassToDRS
	{
		public List<object> passToDRS;
	}

	/// <summary>
	/// Besides the Dancercard it nests ScoringParams and Maintenance; routes holds strings while
	/// songsToFilter holds untyped objects.
	/// </summary>
	[Serializable]
	public class Hello
	{
		public double serverTime;
		public Dancercard dancercard;
		public string imageMessagesURL;
		public string creditsURL;
		public string licensesURL;
		public string tier;
		public string geoLocation;
		public string ip;
		public string lang;
		public bool debug;
		public ScoringParams scoringParams;
		public int protocolVersion;
		public string cdn;
		public string chromecastAppID;
		public string houston;
		public List<object> songsToFilter;
		public string api;
		public bool unlockableSongsAvailable;
		public string _id;
		public List<string> routes;
		public string authToken;
		public Maintenance maintenance;
	}

	/// <summary>The next maintenance window of the game server (milliseconds since 1970, UTC; end 0: none).</summary>
	[Serializable]
	public class Maintenance
	{
		public double start;
		public double end;
	}

	[Serializable]
	public class RootDancercard
	{
		public Dancercard dancercard;
		public CompensationInfo compensationInfo;
	}

	/// <summary>
	/// room is an int here, a string in FindRoom and a long as PlayerJoined.roomID.
	/// </summary>
	[Serializable]
	public class SuggestedRoom
	{
		public int room;
	}

	[Serializable]
	public class RoomController
	{
		public long catalogVersion;
		public string __intid;
		public string error;
	}

	/// <summary>
	/// The controller-prefixed fields hold the same four values NewController nests (name, avatar,
	/// country, globalLevel), flattened into this object.
	/// </summary>
	[Serializable]
	public class PlayerJoined
	{
		public bool inProgress;
		public long roomID;
		public bool trialMode;
		public string controller;
		public string controllerName;
		public int controllerAvatar;
		public int controllerGlobalLevel;
		public string controllerCountry;
		public bool isController;
		public string song;
		public bool isPlayingAd;
		public bool isPlayingTutorial;
		public string lastScreen;
		public bool isRoomVip;
		public bool isPlayerVip;
		public int numberOfPlayersInRoom;
		public SecondScreenInfo secondScreenInfo;
	}

	/// <summary>
	/// Groups Browser, Engine, OS, Device and CPU; Browser.version is a long, while the Engine and
	/// OS versions are ints.
	/// </summary>
	[Serializable]
	public class SecondScreenInfo
	{
		public Browser browser;
		public Engine engine;
		public OS os;
		public Device device;
		public CPU cpu;
	}

	[Serializable]
	public class Browser
	{
		public string name;
		public long version;
		public int major;
	}

	[Serializable]
	public class Engine
	{
		public string name;
		public int version;
	}

	[Serializable]
	public class OS
	{
		public string name;
		public int version;
	}

	[Serializable]
	public class Device
	{
		public string model;
	}

	[Serializable]
	public class CPU
	{
		public string architecture;
	}

	[Serializable]
	public class OtherPlayer
	{
		public bool isRoomVip;
		public bool otherPlayerVip;
	}

	[Serializable]
	public class NewController
	{
		public string name;
		public int avatar;
		public string country;
		public int globalLevel;
	}

	/// <summary>
	/// Nests a NewController next to an isController flag that PlayerJoined also carries.
	/// </summary>
	[Serializable]
	public class ControllerChange
	{
		public NewController newController;
		public bool isController;
	}

	[Serializable]
	public class PlayerKicked
	{
		public bool roomClosed;
		public bool isRoomVip;
		public bool isPlayerVip;
	}

	[Serializable]
	public class NavRest
	{
		public string song;
		public string category;
		public string sender;
	}

	[Serializable]
	public class CoachSelected
	{
		public int coach;
		public string player;
	}

	[Serializable]
	public class PreviewVideo
	{
		public string url;
		public string cookie;
		public string song;
	}

	[Serializable]
	public class SongSelected
	{
		public string song;
		public string sender;
		public bool songUnlocked;
	}

	/// <summary>
	/// No [Serializable] attribute; songStart and serverTimeWhenSongStarted are longs, the rest
	/// ints, strings and one bool.
	/// </summary>
	public class SongStart
	{
		public long songStart;
		public string songName;
		public int songNr;
		public int coachNbr;
		public int videoDelay;
		public bool reportScore;
		public int inRoomCounter;
		public string racetrackColor;
		public int scoreWhenLeftRoom;
		public long serverTimeWhenSongStarted;
	}

	/// <summary>
	/// Start and End declare the same four int fields; Xp and XpDetails each hold one of both, so
	/// each carries a start set and an end set of those values.
	/// </summary>
	[Serializable]
	public class Start
	{
		public int level;
		public int xp;
		public int startBracket;
		public int endBracket;
	}

	[Serializable]
	public class End
	{
		public int level;
		public int xp;
		public int startBracket;
		public int endBracket;
	}

	[Serializable]
	public class Xp
	{
		public string reason;
		public Start start;
		public End end;
		public int xpGain;
	}

	/// <summary>
	/// Panels wraps this Score; its xp list can hold several Xp entries, each with its own reason.
	/// </summary>
	[Serializable]
	public class Score
	{
		public int scaledScore;
		public int rank;
		public int nbPlayers;
		public List<Xp> xp;
	}

	[Serializable]
	public class Panels
	{
		public Score score;
	}

	[Serializable]
	public class Reward
	{
		public string reason;
		public string type;
		public int value;
		public int songLevel;
	}

	/// <summary>
	/// No [Serializable] attribute; its bracket fields share names with Start and End, next to the
	/// player's level and completion.
	/// </summary>
	public class LevelPlayerComparaison
	{
		public int playerLevel;
		public int playerCompletion;
		public int levelStartBracket;
		public int levelEndBracket;
	}

	[Serializable]
	public class XpDetails
	{
		public Start start;
		public End end;
		public float completed;
	}

	/// <summary>
	/// avatar is typed object, so the type fixes no shape for it, unlike the int avatar in
	/// Dancercard and NewController.
	/// </summary>
	[Serializable]
	public class Player
	{
		public string name;
		public object avatar;
		public int scaledScore;
		public string publicID;
		public int globalLevel;
		public string country;
	}

	/// <summary>
	/// Shares scaledScore, rank and nbPlayers with Score, but carries XpDetails and a Reward list
	/// instead of an Xp list.
	/// </summary>
	[Serializable]
	public class SongEnd
	{
		public string func;
		public string playerID;
		public int scaledScore;
		public int rank;
		public int nbPlayers;
		public XpDetails xpDetails;
		public List<Reward> rewards;
	}

	[Serializable]
	public class RacetrackColorUpdated
	{
		public string color;
	}

	[Serializable]
	public class SongsPrice
	{
		public int songsPrice;
	}

	/// <summary>
	/// Categories and PromosData declare the same single promo_id int; Promo wraps one PromosData
	/// and Promos a list, both under the name data.
	/// </summary>
	[Serializable]
	public class Categories
	{
		public int promo_id;
	}

	[Serializable]
	public class PromosData
	{
		public int promo_id;
	}

	[Serializable]
	public class Promo
	{
		public PromosData data;
	}

	[Serializable]
	public class Promos
	{
		public List<PromosData> data;
	}

	[Serializable]
	public class VirtualPurchase
	{
		public int balance;
		public string err;
		public int spentOffered;
		public int spentPurchased;
		public List<int> unlockedAvatars;
		public string token;
		public bool purchaseValid;
	}

	/// <summary>
	/// PurchaseValid and PurchaseInvalid share product, __intid and status, but name their error
	/// string error and err respectively.
	/// </summary>
	[Serializable]
	public class PurchaseValid
	{
		public string func;
		public string product;
		public double expiration;
		public long renewalDate;
		public int balance;
		public string __intid;
		public string status;
		public string error;
		public RenewalData renewalData;
	}

	[Serializable]
	public class PurchaseInvalid
	{
		public string product;
		public string err;
		public string __intid;
		public string status;
	}

	/// <summary>
	/// Nests a Wallet; nextRegenInMillisecond also appears in CoinRegenParams and Dancercard, typed
	/// int in all three.
	/// </summary>
	[Serializable]
	public class CoinRegen
	{
		public Wallet wallet;
		public int amount;
		public int nextRegenInMillisecond;
		public bool updated;
	}

	[Serializable]
	public class CoinRegenParams
	{
		public int regenCoinsCap;
		/// <summary>
		/// regenTickFrequency is the only long here; the other three fields are ints.
		/// </summary>
		public long regenTickFrequency;
		public int regenTickAmount;
		public int nextRegenInMillisecond;
	}

	[Serializable]
	public class RenewalData
	{
		public string status;
		public string last_status_update_date;
	}

	[Serializable]
	public class Country
	{
		public string tier;
		public string country;
	}

	[Serializable]
	public class WebViewType
	{
		public string urlLink;
		public string urlName;
		public int urlLocID;
	}

	/// <summary>
	/// Images, IngameMessageData and IngameMessages have no [Serializable] attribute;
	/// IngameMessages wraps a list of messages, each with its own Images list.
	/// </summary>
	public class Images
	{
		public int width;
		public int height;
		public string adminUrl;
		public string publicUrl;
	}

	public class IngameMessageData
	{
		public string id;
		public string name;
		public int weight;
		public string deepLink;
		public string messageType;
		public List<Images> images;
		public string text;
		public bool forced;
	}

	public class IngameMessages
	{
		public List<IngameMessageData> data;
	}

	[Serializable]
	public class Populations
	{
		public string name;
	}

	[Serializable]
	public class Population
	{
		public List<Populations> populations = new List<Populations>();
	}

	[Serializable]
	public class GDPRSettings
	{
		public bool persoDiscount;
		public bool processData;
	}

	[Serializable]
	public class COPPAAge
	{
		public int age;
	}

	[Serializable]
	public class Err
	{
		public string err;
	}

	[Serializable]
	public class drsEndPoint
	{
		public string drs;
		public int port;
	}

	[Serializable]
	public class VideoDelay
	{
		public int delay;
	}

	[Serializable]
	public class BufferStartEnd
	{
		public long ts;
	}

	public class CheatCoinRegen
	{
		public int regenTime = 0;
	}
}
