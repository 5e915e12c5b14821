/*
 * Wraps sign-in to Google Play Games and achievement reporting behind one shared instance. SignIn
 * activates the Play Games platform and authenticates through Unity's Social API. One frame later
 * it resolves a promise with the outcome, recording the user id and name in AppCoreDatas on
 * success and switching AuthType to "Guest" on failure. OnGPGToggle signs in or out from an on/off
 * value and reports the login either way. The achievement methods check the _isSignIn flag that
 * SignIn and OnGPGToggle keep, so they do nothing until a sign-in has succeeded.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using uPromise;

namespace WelsaRix
{
    public class FirstPartyManager : Manager
    {
        /// <summary>
        /// Achievement ids passed to the platform; Star and Expert are unlocked in one step, while
        /// Gold, Perfect and Dance Master are raised through step increments.
        /// </summary>
        private const string STAR_DANCER_ACHIVEMENT = "<STAR_DANCER_ACHIEVEMENT_ID>";
        private const string GOLD_DANCER_ACHIVEMENT = "<GOLD_DANCER_ACHIEVEMENT_ID>";
        private const string EXPERT_DANCER_ACHIVEMENT = "<EXPERT_DANCER_ACHIEVEMENT_ID>";
        private const string PERFECT_DANCER_ACHIVEMENT = "<PERFECT_DANCER_ACHIEVEMENT_ID>";
        private const string DANCE_MASTER_ACHIVEMENT = "<DANCE_MASTER_ACHIEVEMENT_ID>";

        /// <summary>
        /// Set true only by a successful SignIn and cleared on failure or toggle-off; the
        /// achievement methods read this flag rather than Social.localUser.authenticated.
        /// </summary>
        private bool _isSignIn; 
        private string _authType;
        private int _isPayingSession;
        private ScalableTimer _sessionTimer;
        
        private static FirstPartyManager s_instance;

        public int IsPayingSession { get { return _isPayingSession; } set { _isPayingSession = value; } }
        public string AuthType { get { return _authType; } set { _authType = value; } }
        public bool HasSignIn { get { return _isSignIn; } set { _isSignIn = value; } }
        /// <summary>
        /// Holds the platform user id, which SignIn writes here for the Google Play account; the
        /// value lives in AppCoreDatas, not in this manager.
        /// </summary>
        public string GetGameCenterUserID { get { return AppCoreDatas.Instance.gameCenterID; } set { AppCoreDatas.Instance.gameCenterID = value; } }

        public static FirstPartyManager Instance
        {
            // Null until Init has run on some instance.
            get { return s_instance; }
        }

        public FirstPartyManager()
        {
            // The timer starts at construction, before Init, so it counts from when the manager
            // object exists.
            _sessionTimer = new ScalableTimer();
            _sessionTimer.StartTimer();
        }

        public override void Init()
        {
            // Only the first instance to run Init becomes Instance; later ones return and stay
            // unregistered.
            if (null != s_instance)
            {
                return;
            }

            s_instance = this;
        }

        public Promise<bool> SignIn()
        {
            Deferred<bool> defered = new Deferred<bool>();

            UnityAction<bool> resolveNextFrame = (success) =>
            {
                // We need to resolve on a new frame otherwise the next request might show the loading spinner
                // at the exact same time the loading spinner is removed
                UIManager.Instance.DelayFrameCall(() => { defered.Resolve(success); }, 1);
            };

            // AuthType is set before authenticating, so while the request is pending it already
            // reads GooglePlay; only the failure branch changes it to Guest.
            AuthType = "GooglePlay";
            // Activation has to come before Social.localUser.Authenticate so that the Social calls
            // go to Play Games.
            _ActivateGooglePlayGames();

            Social.localUser.Authenticate((bool success) =>
            {
                // An already authenticated user counts as signed in even when the callback reports
                // failure.
                bool bSignedIn = success || Social.localUser.authenticated;
                // A user whose id equals "1000" is treated as not signed in, as the log line below
                // states, and goes down the Guest branch.
                if (Social.localUser.id == "1000")
                {
                    Debug.Log("FirstPartyManager : WE DROP the default Unity Login " + Social.localUser.id + " name: " + Social.localUser.userName);
                    bSignedIn = false;
                }

                if (bSignedIn)
                {
                    _isSignIn = true;

                    Debug.Log("FirstPartyManager : Logged in Successfully id: " + Social.localUser.id + " name: " + Social.localUser.userName);
                    GetGameCenterUserID = Social.localUser.id;
                    AppCoreDatas.Instance.firstPartyUserName = Social.localUser.userName;

                    resolveNextFrame(true);
                }
                else
                {
                    _isSignIn = false;
                    Debug.Log("FirstPartyManager: Failed to authenticate");
                    AuthType = "Guest";
                    resolveNextFrame(false);
                }
            });

            // The promise is only ever resolved, with true or false, so callers read the outcome
            // from the value rather than from a rejection.
            return defered.Promise;
        }

        public void OnGPGToggle(bool isOn, bool showLoading, UnityAction<bool> onComplete)
        {
            if (isOn)
            {
                SignIn().Then((bool connected) =>
                {
                    Debug.Log("FirstPartyManager: signed from toggle ON");

                    // The event is sent only when sign-in succeeded, while the login report and
                    // onComplete run in both cases.
                    if (connected)
                    {
                        EventManager.Instance.SendEvent(EventSignal.Disconnected, showLoading);
                    }

                    DNAManager.Instance.SendPlayerLogin();
                    onComplete(connected);
                });
            }
            else
            {
                Debug.Log("FirstPartyManager: UNsigned from toggle OFF");
                // onComplete runs before _isSignIn is cleared below, so code in the callback still
                // sees HasSignIn as true; AuthType keeps its last value on this path.
                PlayGamesPlatform.Instance.SignOut();
                DNAManager.Instance.SendPlayerLogin();
                onComplete(false);

                _isSignIn = false;
            }
        }

        void _ActivateGooglePlayGames()
        {
            PlayGamesPlatform.Activate();
            Debug.Log("FirstPartyManager: Google Play Games Activated");
        }

        #region ACHIEVEMENTS
        public string GetStarDancerResourceID { get { return STAR_DANCER_ACHIVEMENT; } }
        public string GetGoldDancerResourceID { get { return GOLD_DANCER_ACHIVEMENT; } }
        public string GetExpertDancerResourceID { get { return EXPERT_DANCER_ACHIVEMENT; } }
        public string GetPerfectDancerResourceID { get { return PERFECT_DANCER_ACHIVEMENT; } }
        public string GetDanceMasterResourceID { get { return DANCE_MASTER_ACHIVEMENT; } }
        public string GetGoogleUserID { get { return AppCoreDatas.Instance.googleID; } set { AppCoreDatas.Instance.googleID = value; } }

        public void ShowAchievement()
        {
            // Checks the platform's own authentication state, unlike the unlock methods, which use
            // _isSignIn.
            if (Social.localUser.authenticated)
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                Debug.Log("FirstPartyManager: Unable to connect to google play services");
            }
        }

        public bool IsUserAuthenticated()
        {
            return Social.localUser.authenticated;
        }

        public void UnLockAchievement(string resourceId)
        {
            // Calls made before a successful sign-in are dropped, not queued for later.
            if (!_isSignIn)
            {
                return;
            }

            // Progress 100 marks the achievement fully unlocked; the result only goes to the log.
            Social.ReportProgress(resourceId, 100.0f, (bool success) =>
            {
                if (success)
                {
                    Debug.Log("FirstPartyManager: You have successfully Unlock the achievment");
                }
                else
                {
                    Debug.Log("FirstPartyManager: You have failed to Unlock the achievment");
                }
            });
        }

        public void IncrementalAchievement(string resourceId, int stepNo)
        {
            if (!_isSignIn)
            {
                return;
            }

            // Goes straight to PlayGamesPlatform because adding steps is a Play Games call, not
            // part of Unity's Social interface; stepNo steps are added, e.g. 5 moves adds 5.
            PlayGamesPlatform.Instance.IncrementAchievement(resourceId, stepNo, (bool success) =>
            {
                if (success)
                {
                    Debug.Log("FirstPartyManager: You have successfully Unlock the Incremental achievement");
                }
                else
                {
                    Debug.Log("FirstPartyManager: You have failed to Unlock the Incremental achievement");
                }
            });
        }

        public void UnlockStarDancerAchievement()
        {
            UnLockAchievement(STAR_DANCER_ACHIVEMENT);
        }

        public void UnlockExpertDancerAchievement()
        {
            UnLockAchievement(EXPERT_DANCER_ACHIVEMENT);
        }

        /// <summary>
        /// numberOfMoves is used as the step count, so each call adds that many steps rather than
        /// setting a total.
        /// </summary>
        public void UnlockGoldDancerAchievement(int numberOfMoves)
        {
            IncrementalAchievement(GOLD_DANCER_ACHIVEMENT, numberOfMoves);
        }

        public void UnlockPerfectDancerAchievement(int numberOfMoves)
        {
            IncrementalAchievement(PERFECT_DANCER_ACHIVEMENT, numberOfMoves);
        }

        public void UnlockDanceMasterAchievement(int songPlayedCount)
        {
            IncrementalAchievement(DANCE_MASTER_ACHIVEMENT, songPlayedCount);
        }

        #endregion
    }
}
