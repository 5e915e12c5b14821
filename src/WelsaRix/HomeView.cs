/*
 * Drives the home screen. On the first animate-in it looks up the player's country to choose a
 * data protection rule, signs in to first party when the rule and settings allow, and then
 * connects to the game server. OnPreShowConnected runs a one-time chain once connected: the
 * protection rule popup, saving the GPG flag, a GPG consistency check that may reconnect, then
 * either the welcome or policy screen or the remaining popups (deeplink, grace period,
 * Chromecast). The play button runs through _playButtonAction, which song start and lobby events
 * replace while the view is shown. The _connected and _signInProcessDone fields decide how much of
 * this sequence a later visit repeats.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using DataProtectionRules = WelsaRix.AppCoreDatas.DataProtectionRules;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using uPromise;
using Localization;

namespace WelsaRix
{
	public class HomeView : ControllerView
	{
		#region Attributes

		[Header("View")]
		[SerializeField] public Button _playButton;
		[SerializeField] public Button _infoButton;
		[SerializeField] public Button _chromecastButton;
		[SerializeField] public float _timeBeetweenBootPopups = 0.5f;

		/// <summary>
		/// Set only when a child named "Rays" exists; it is then shifted up by the UI manager's
		/// total vertical spacer.
		/// </summary>
		private RectTransform _raysRect;
		[SerializeField] private GameObject _footer;

		/// <summary>
		/// Set true on the first OnPreShowConnected and cleared by SetAsUnconnected; while true,
		/// later visits only run _ManageOtherPopups.
		/// </summary>
		private bool _connected = false;
		/// <summary>
		/// Set inside the connect action of _OnAnimateIn, which waits on it before animating; once
		/// true, a pre-show without a connection reconnects directly instead of redoing sign-in.
		/// </summary>
		private bool _signInProcessDone = false;
		/// <summary>
		/// What the play button does when no Chromecast prompt is needed; reset to the cover flow
		/// on every pre-show, then replaced by the SongStart, ShowLobby, UnShowLobby and SongEnd
		/// handlers.
		/// </summary>
		private UnityAction _playButtonAction = null;
		FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

        private const string _gameServerUrl = "game-server.example";
		private Animator _chromecastBtnAnim = null;
		private bool _displayCheckMaintenance = false;

		/// <summary>
		/// Rule computed from geolocation during boot; it stays Nothing if the lookup fails.
		/// </summary>
		private DataProtectionRules _dataProtectRule = DataProtectionRules.Nothing;
		/// <summary>
		/// True when the boot first-party sign-in reported failure; _ManageGPGConnectionConsistency
		/// then continues without attempting a reconnection.
		/// </summary>
		private bool _connecGpgAtBootFailed = false;
		/// <summary>
		/// Makes the grace period check run at most once for this view instance, whatever its
		/// result.
		/// </summary>
		private bool _gracePeriodPopupManaged = false;
		/// <summary>
		/// Zero lets _OnChromecastConnected auto-start play once; it becomes 1 after that and is
		/// reset to zero on disconnect.
		/// </summary>
		private int _chromecastConnectedForFirstTime = 0;

		/// <summary>
		/// One-shot flag: _OnPreShow shows the maintenance popup and clears it, unless the
		/// no-free-space popup takes priority.
		/// </summary>
		public bool DisplayCheckMaintenance
		{
			get { return _displayCheckMaintenance; }
			set { _displayCheckMaintenance = value; }
		}		

		#endregion
		#region ControllerView

		protected override void _OnInitialize()
		{
			_id = ControllerViewID.HomeView;
			_type = ControllerView.ViewType.Screen;

			UIManager uim = UIManager.Instance;

			// Moves the rays down by the spacer so they line up with the rest of the layout.
			var raysObj = gameObject.FindGameObject("Rays");
			if (raysObj != null)
			{
				_raysRect = raysObj.GetComponent<RectTransform>();
				var pos = _raysRect.localPosition;
				_raysRect.localPosition = new Vector3(pos.x, pos.y + uim.GetTotalVerticalSpacer(), pos.z);
			}

			// The sound plays at once through onClick, while the navigation itself goes through
			// the UI manager's delayed click action.
			uim.AddDelayedButtonClickAction(_playButton, () =>
			{
				_ManagePlay();
			});

			_playButton.onClick.AddListener(() =>
			{
				AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
			});

			_infoButton.onClick.AddListener(() =>
			{
				AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
			});

			uim.AddDelayedButtonClickAction(_infoButton, () =>
			{
				UIManager.Instance.ShowView(ControllerViewID.WebViewPopup);
			});

			_chromecastButton.onClick.AddListener(() =>
			{
				AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
				CastDefaultUI.GetInstance().OnCastButtonTapped();
			});

			// The Chromecast button stays hidden until _ManageChromeCast finds devices.
			_chromecastBtnAnim = _chromecastButton.GetComponent<Animator>();
			_chromecastButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Handlers are registered again on each show; ExternalPreShow unregisters them first so
		/// they are not added twice.
		/// </summary>
		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			Debug.Log ("HomeView: _OnPreShow");
			FPSManager.Instance.SetFPSForCurrentView (_FPSValue);

			EventManager.Instance.SendEvent (EventSignal.HomeEnter);

			_RegisterEvent(EventSignal.ChromecastConnected, _OnChromecastConnected);
			_RegisterEvent(EventSignal.DisconnectChromecast, _OnChromecastDisconnected);
			_RegisterEvent(EventSignal.SongStart, _SongStartDelay);
			_RegisterEvent(EventSignal.SongEnd, _UnHandleLobby);
			_RegisterEvent(EventSignal.ShowLobby, _HandleLobby);
			_RegisterEvent(EventSignal.UnShowLobby, _UnHandleLobby);
			_RegisterEvent(EventSignal.AutoParingSuccess, _OnAutoPairingSuccess);

			_footer.SetActive(false);

			// A connected return runs the post-connection step at once; a signed-but-disconnected
			// return only reconnects and waits for the connection.
			if (_connected == true)
			{
				Debug.Log("HomeView: We are back on the HomeView and we are connected");

				OnPreShowConnected();
			}
			// if in onPreShow we need to send request or do anything which one are ressources about user 
			// like Catch, UniqueID, dancer card constitution  , we need to wait for player signature response
			else if (_signInProcessDone == true)
			{
				Debug.Log("HomeView: We are back on the HomeView and we are signed (reboot)");
				MasterNetManager.Instance.ConnectToJDNS(_gameServerUrl, 5001);
			}

			_DNATrackingConsecutiveDay();

			// Every show starts from the default cover flow action; pending song or lobby state
			// has to arrive again through events.
			_playButtonAction = () =>
			{
				UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
			};

			// Only one of these runs, in this priority: the no-free-space popup, then the
			// maintenance popup, then the Chromecast icon state.
			if (DownloadManager.Instance.StopNoFreeSpace)
			{
				ShowNotEnoughtSpacePopup();
			}
			else if (_displayCheckMaintenance)
			{
				MasterNetManager.Instance.ManageCurrentMaintenancePopup();
				_displayCheckMaintenance = false;
			}
			else
			{
				_HandleChromecastState();
			}
		}

		/// <summary>
		/// On resume the deeplink check runs 0.5 s later; Invoke finds the method by its name, so
		/// that string must match the method name.
		/// </summary>
		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus == false)
			{
				// We wait a bit, to avoid quick pause animation stack
				Invoke("checkPromotIAPInDeeplink", 0.5f );
			}
		}

		void checkPromotIAPInDeeplink()
		{
			if (NotificationManager.Instance.CheckPushDeeplink())
			{
				return;
			}
		}

		/// <summary>
		/// Order matters: the rule has to be known before choosing first-party sign-in, and the
		/// base animation starts only after connect has set _signInProcessDone.
		/// </summary>
		protected override IEnumerator _OnAnimateIn(UnityAction onComplete)
		{
			// Connect in this situation :
			// - first entrance after boot (shows sign in process was not done yet)
			// - back to home after connection lost (_connected == false)
			if (!_signInProcessDone)
			{
				UnityAction connect = () =>
				{
					_signInProcessDone = true;

					Debug.Log("HomeView: We want to connect before the animation IN");
					MasterNetManager.Instance.ConnectToJDNS(_gameServerUrl, 5001);
				};

				bool protectRuleDone = false;

				GetDataProtectionRule()
				.Then((DataProtectionRules rule) =>
				{
					_dataProtectRule = rule;
					protectRuleDone = true;
				});

				// wait the response about the DataProtectionRule from the webserver
				yield return new WaitUntil(() => protectRuleDone == true);

				bool signToFirstParty = true;

				// Don't sign in to first party if GPG couldn't convert previous settings correctly
				signToFirstParty = (DatasManager.Instance.playerSaveJson.canConnectToGPG || _dataProtectRule != DataProtectionRules.COPPA) && AppCoreDatas.Instance.IsGPGAllowed;

				if (signToFirstParty)
				{
					Debug.Log("HomeView: We sign to firstparty");
					FirstPartyManager.Instance.SignIn()
					.Then((bool success) =>
					{
						_connecGpgAtBootFailed = !success;
						connect.Invoke();
					});
				}
				else
				{
					Debug.Log("HomeView: We DO NOT sign to firstparty");
					connect.Invoke();
				}

				yield return new WaitUntil(() => _signInProcessDone == true);
			}

			yield return base._OnAnimateIn(onComplete);
		}

		/// <summary>
		/// The monetization and header views are hidden together with this screen, passing along
		/// the view about to be shown.
		/// </summary>
		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
			EventManager.Instance.SendEvent(EventSignal.HomeLeave);

			UIManager uim = UIManager.Instance;
			uim.HideView(ControllerViewID.MonetizationView, contrViewToShow);
			uim.HideView(ControllerViewID.HeaderView, contrViewToShow);
		}

		/// <summary>
		/// Called when a popup closes over this view: restores the frame rate, announces HomeEnter
		/// again and continues the dynamic popup flow.
		/// </summary>
		protected override void _OnReFocus(ControllerView popupHide)
		{
			FPSManager.Instance.SetFPSForCurrentView (_FPSValue);
			EventManager.Instance.SendEvent (EventSignal.HomeEnter);

			DynamicPopUpManager.Instance.DisplayPopupFlow();
		}

		/// <summary>
		/// Input stays unlocked during both the in and out animations.
		/// </summary>
		protected override bool _IsAnimateInLockInput()
		{
			return false;
		}

		protected override bool _IsAnimateOutLockInput()
		{
			return false;
		}

		#endregion

		/// <summary>
		/// Always resolves, never fails: a failed geolocation call resolves with Nothing, so the
		/// WaitUntil in _OnAnimateIn always ends.
		/// </summary>
		public static Promise<DataProtectionRules> GetDataProtectionRule()
		{
			Debug.Log("HomeView: Get data protection rule (GDPR / COPPA)");
			Deferred<DataProtectionRules> defered = new Deferred<DataProtectionRules>();

			// no need to wait for a success response. We need this information BEFORE displaying GDPR popup IF NEEDED
			WSManager.Instance.GetGeolocalisationIP().Then((string country) =>
			{
				Debug.Log("HomeView: Geoloc country is " + country);
				DataProtectionRules rule = _ComputeDataProtectionRule(country);
				Debug.Log("HomeView: Data proctect rules is " + rule);
				defered.Resolve(rule);
			}).Fail(()=>
			{
				defered.Resolve(DataProtectionRules.Nothing);
			});

			return defered.Promise;
		}

        /// <summary>
        /// Nothing gives no popup. GDPR shows its popup only to new players; for others it sends
        /// both settings as true without waiting. Any other value, such as COPPA, shows the COPPA
        /// popup.
        /// </summary>
        private static Promise _ManageProtectRulePopup(DataProtectionRules rule)
		{
			DatasManager dm = DatasManager.Instance;

			Promise promise = null;

            switch (rule)
			{
				case DataProtectionRules.Nothing:
				{
					break;
				}
				case DataProtectionRules.GDPR:
				{
					if (AppCoreDatas.Instance.IsNewPlayer)
					{
						promise = _ManageGDPRPopup();
					}
					else
					{
						WSManager.Instance.SendGDPRSettings
						(
							new GDPRSettings()
							{
								persoDiscount = true,
								processData = true
							}
						);
					}

					break;
				}
				default:
				{
					promise = _ManageCOPPAPopup();
					break;
				}
			}

			// With no popup shown, the promise resolves one frame later, so callers' Then runs
			// asynchronously in every case.
			if (promise == null)
			{
				Deferred<bool> defered = new Deferred<bool>();
				promise = defered.Promise;
				UIManager.Instance.DelayFrameCall(() => { defered.Resolve(true); }, 1);
			}

			return promise;
		}

		private static Promise _ManageGDPRPopup()
		{
			GDPRPopup popup = UIManager.Instance.GetController<GDPRPopup>(ControllerViewID.GDPRPopup);
			return _ShowProtectionRulePopup(popup);
		}

		private static Promise _ManageCOPPAPopup()
		{
			COPPAPopup popup = UIManager.Instance.GetController<COPPAPopup>(ControllerViewID.COPPAPopup);
			return _ShowProtectionRulePopup(popup);
		}

		/// <summary>
		/// The returned promise settles only through the deferred handed to the popup before it is
		/// shown.
		/// </summary>
		private static Promise _ShowProtectionRulePopup(ProtectRulePopup popup)
		{
			var defered = new Deferred();
			popup.SetPromise(defered);
			UIManager.Instance.ShowView(popup);

			return defered.Promise;
		}

		/// <summary>
		/// Exact, case-sensitive match on a two-letter country code; "US" gives COPPA, the listed
		/// codes give GDPR, and any other value, including lowercase or null, gives Nothing.
		/// </summary>
		private static DataProtectionRules _ComputeDataProtectionRule(string country)
		{
			switch (country)
			{
				// COPPA (US)
				case "US":
				{
					return DataProtectionRules.COPPA;
				}
				// GDPR (Europe)
				case "AL":
				case "AT":
				case "BE":
				case "BA":
				case "BG":
				case "HR":
				case "CY":
				case "CZ":
				case "DK":
				case "EE":
				case "FI":
				case "FR":
				case "DE":
				case "GI":
				case "GR":
				case "HU":
				case "IS":
				case "IE":
				case "IT":
				case "LV":
				case "LI":
				case "LT":
				case "LU":
				case "MK":
				case "MT":
				case "MD":
				case "ME":
				case "NL":
				case "NO":
				case "PL":
				case "PT":
				case "RO":
				case "RS":
				case "SK":
				case "SI":
				case "ES":
				case "SE":
				case "CH":
				case "GB":
				{
					return DataProtectionRules.GDPR;
				}
				default:
				{
					return DataProtectionRules.Nothing;
				}
			}
		}

		/// <summary>
		/// Example: not paired, app not connected and three devices found shows the device list;
		/// one device shows the Chromecast popup; otherwise the current play action runs.
		/// </summary>
		private void _ManagePlay()
		{
			ChromecastLauncher chromeCast = ChromecastLauncher.GetInstance();
			Debug.Log("Chromecast devices HasFoundDevices " + chromeCast.HasFoundDevices() + "Chromecast devices IsCasting " + chromeCast.IsCasting());
			if (AppCoreDatas.Instance.IsPaired == false &&
				chromeCast.IsAppConnected() == false &&
				chromeCast.HasFoundDevices() == true)
			{
				int deviceCount = chromeCast.GetDeviceCount();
				UIManager.Instance.ShowView(deviceCount > 1 ? ControllerViewID.WifiDevicesView : ControllerViewID.ChromecastPopup);
			}
			else
			{
				_playButtonAction();
			}
		}

		/// <summary>
		/// Game start is deferred until the player presses play; obj is cast to SongStart only when
		/// the action runs.
		/// </summary>
		private void _SongStartDelay(object obj)
		{
			_playButtonAction = () =>
			{
				SongStart state = (SongStart)obj;
				GameManager.Instance.GameStart(state);

				UIManager uim = UIManager.Instance;
				uim.ShowView(ControllerViewID.DanceView);
				uim.HideView(ControllerViewID.LoadingView);
			};
		}

		/// <summary>
		/// Pressing play then opens the lobby, whose back target is set to the cover flow.
		/// </summary>
		private void _HandleLobby(object obj)
		{
			_playButtonAction = () =>
			{
				UIManager uim = UIManager.Instance;
				LobbyView lobbyView = uim.GetController<LobbyView>(ControllerViewID.LobbyView);
				lobbyView.PreviousControllerViewIDShowed = ControllerViewID.CoverFlowView;
				uim.ShowView(lobbyView);
			};
		}

		private void _UnHandleLobby(object obj)
		{
			_playButtonAction = () =>
			{
				UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
			};
		}

		private void _OnAutoPairingSuccess(object obj)
		{
			_chromecastButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Waits until the animator is active and enabled before setting the trigger, and chooses
		/// the icon state from the pairing flag.
		/// </summary>
		private void _HandleChromecastState()
		{
			UIManager.Instance.WaitUntil(()=>
			{
				return _chromecastBtnAnim.isActiveAndEnabled;
			}, ()=>
			{
				if(AppCoreDatas.Instance.IsPaired == false)
				{
					_chromecastBtnAnim.SetTrigger("ChromecastIconAnimNotConnected");
				}
				else
				{
					_chromecastBtnAnim.SetTrigger("ChromecastIconAnimConnected");
				}
			});
		}

		/// <summary>
		/// Resetting the counter lets the next connection auto-start play again.
		/// </summary>
		private void _OnChromecastDisconnected(object arg)
		{
			_chromecastConnectedForFirstTime = 0;
			UIManager.Instance.WaitUntil(()=>
			{
				return _chromecastBtnAnim.isInitialized;
			}, ()=>
			{
				Debug.Log("Chromecast _OnChromecastDisConnected ChromecastIconAnimNotConnected play");
				_chromecastBtnAnim.SetTrigger("ChromecastIconAnimNotConnected");
			});
		}

		private void _OnChromecastConnected(object arg)
		{
			UIManager.Instance.WaitUntil(()=>
			{
				return _chromecastBtnAnim.isInitialized;
			}, ()=>
			{
				Debug.Log("Chromecast _OnChromecastConnected ChromecastIconAnimConnected play");
				_chromecastBtnAnim.SetTrigger("ChromecastIconAnimConnected");

				// Auto-play happens only for a paired player who is not master, and only on the
				// first connection since the last disconnect.
				if(AppCoreDatas.Instance.IsPaired && !AppCoreDatas.Instance.PlayerIsMaster && _chromecastConnectedForFirstTime == 0)
				{
					_chromecastConnectedForFirstTime++;
					_PlayWhenNoMorePopup();
				}
			});
		}

		/// <summary>
		/// Waits until no popup is open, then runs the current play action after one second, so it
		/// uses whatever action is set at that moment.
		/// </summary>
		private void _PlayWhenNoMorePopup()
		{
			UIManager uim = UIManager.Instance;
			uim.WaitUntil(()=>
			{
				return uim.CurrentPopup == null;
			}, ()=>
			{
				uim.DelayTimeCall(1, _playButtonAction, true);
			});
		}

		#region NowHome gestion

		/// <summary>
		/// when an event change view macro (like q game launcher) we want to reactivate the view without have a true PreShow, (with animation), we use this method to relaunch the onPreshow methode
		/// </summary>
		public void ExternalPreShow()
		{
			EventManager.Instance.UnregisterEvent(this);
			_OnPreShow(null);
		}

		public void OnPreShowConnected()
		{
			Debug.Log("HomeView: OnPreShowSecondPart");

			// Only the first call runs the full chain; later calls go straight to the remaining
			// popups.
			if (_connected == true)
			{
				_ManageOtherPopups();
				return;
			}

			UIManager uim = UIManager.Instance;

			// Set before the asynchronous chain starts, so a call made while it is still running
			// does not start it again.
			_connected = true;

			_ManageProtectionRule()
			.Then(() =>
			{
				UnityAction OnPopupsDone = () =>
				{
					bool readPP = false;

					// readPP becomes true whenever the welcome flow is not done: with a stored
					// protection rule the welcome view opens, otherwise the policy view opens.
					if (uim.IsFTUEWelcomeDone() == false)
					{
						if (AppCoreDatas.Instance.DataProtectionRule != DataProtectionRules.Nothing)
						{
							uim.ShowView(ControllerViewID.WelcomeView);
							readPP = true;
						}
						else
						{
							uim.ShowView(ControllerViewID.PolicyAndTermsView);
							readPP = true;
						}
					}
					else
					{
						_ManageOtherPopups();
					}

					EventManager.Instance.SendEvent(EventSignal.DataDownloadingDone, readPP);
				};

				// save now if we can connect to GPG at next boot
				// new players signin to GPG, so what they want is not still set here
				// we still save it to set if the player want (or not) to sign-in to GP when the popup will be displayed
				bool connecToFirstParty = !AppCoreDatas.Instance.IsPlayerBelow13COPPA;
				// Stores the inverse of the COPPA under-13 flag, which decides signToFirstParty on
				// the next boot.
				DatasManager.Instance.playerSaveJson.SaveCanConnectToGPG(connecToFirstParty);
				Debug.Log("HomeView: Save if we can connect Google Play Games at next boot : " + connecToFirstParty);

				// False means no reconnection was started, so the popups run now; true means the
				// action runs later from RecoGpgProcess or from the toggle callback.
				if (_ManageGPGConnectionConsistency(OnPopupsDone) == false)
				{
					OnPopupsDone();
				}
			});
		}

		/// <summary>
		/// Returns false, leaving the caller to continue, when the sign-in state differs from the
		/// COPPA under-13 flag, or when the player is not signed in and GPG is not allowed.
		/// Otherwise it toggles first-party sign-in to the opposite state and returns true; action
		/// then runs exactly once, from the reconnection callback or from the failure path.
		/// </summary>
		private bool _ManageGPGConnectionConsistency(UnityAction action)
		{
			bool gpgSignedIn = FirstPartyManager.Instance.HasSignIn;

			if (gpgSignedIn != AppCoreDatas.Instance.IsPlayerBelow13COPPA)
			{
				return false;
			}

			if (gpgSignedIn == false && AppCoreDatas.Instance.IsGPGAllowed == false)
			{
				Debug.Log("HomeView: Not Signed, cohenrent since toogle is OFF");
				return false;
			}

			if (gpgSignedIn == true)
			{
				Debug.Log("HomeView: signed and COPPA < 13");
			}
			else
			{
				Debug.Log("HomeView: Not signed and NOT COPPA < 13");
			}

			// Rule, age and player ID are captured before toggling, because reconnection can load
			// another dancer card that overwrites them.
			AppCoreDatas acd = AppCoreDatas.Instance;

			AppCoreDatas.DataProtectionRules protectRule = acd.DataProtectionRule;
			int age = acd.PlayerAge;

			string dcid = acd.PlayerID;

			WSManager.Instance.RecoGpgProcess = (Dancercard dancerCard) =>
			{
				string dancerCardUserId = acd.PlayerID;

				Debug.Log("HomeView: BEFORE reco, DCID: " + dcid + " protect rule: " + protectRule + " age: " + age);
				Debug.Log("HomeView: AFTER reco, DCID: " + dancerCardUserId);

				Promise promise = null;

				// A changed player ID means another account was loaded: the earlier GDPR settings
				// or COPPA age are sent again, and the rule and age are restored whether or not
				// that request succeeds.
				if (dcid != dancerCardUserId)
				{
					if (protectRule == DataProtectionRules.GDPR)
					{
						promise = WSManager.Instance.SendGDPRSettings(acd.gdprSettings);
					}
					else if (protectRule == DataProtectionRules.COPPA)
					{
						promise = WSManager.Instance.SendCOPPAAge(age);
					}
					
					if (promise != null)
					{
						promise.Then(() =>
						{
							Debug.Log("HomeView: We SET AGAIN the protect rule settings with the 'BEFORE' ones (" + protectRule + ")");
						})
						.Fail(() =>
						{
							Debug.LogError("HomeView: SETTING AGAIN the protect rule FAILED (" + protectRule + ")");
						})
						.Finally(() =>
						{
							acd.DataProtectionRule = protectRule;
							acd.PlayerAge = age;
							action();
						});
					}
				}

				if (promise == null)
				{
					action();
				}
			};

			if (_connecGpgAtBootFailed)
			{
				// No reconnection follows, so the next hello must not run action again.
				WSManager.Instance.RecoGpgProcess = null;
				action();
			}
			else
			{
				// On success nothing runs here; action is left to RecoGpgProcess when the
				// reconnection's dancer card arrives.
				FirstPartyManager.Instance.OnGPGToggle(!gpgSignedIn, false, (bool connected) =>
				{
					if (connected == false)
					{
						WSManager.Instance.RecoGpgProcess = null;
						Debug.LogError("HomeView: NO RECONNECTION, we continue the current boot process");
						action();
					}
				});
			}

			return true;
		}

		/// <summary>
		/// A rule already stored for the player means no popup; otherwise the rule found at boot
		/// decides which popup, if any, is shown.
		/// </summary>
		private Promise _ManageProtectionRule()
		{
			AppCoreDatas acd = AppCoreDatas.Instance;

			if (acd.DataProtectionRule == AppCoreDatas.DataProtectionRules.Nothing)
			{
				return _ManageProtectRulePopup(_dataProtectRule);
			}

			return _ManageProtectRulePopup(AppCoreDatas.DataProtectionRules.Nothing);
		}

		/// <summary>
		/// Shows the footer, then stops at the first step that takes over: a push deeplink, then
		/// the grace period popup on its one check, then the Chromecast button state.
		/// </summary>
		private void _ManageOtherPopups()
		{
			Debug.Log("HomeView: _ManageOtherPopups");
			_footer.SetActive(true);

			if(NotificationManager.Instance.CheckPushDeeplink()) {
				return;
			}

			if (!_gracePeriodPopupManaged && _ManagedGracePeriodPopup())
			{
				return;
			}

			
			_ManageChromeCast();
		}

        /// <summary>
        /// Found and connected shows the button as connected; found and already paired hides it;
        /// found but not paired shows it as disconnected; no devices hides it.
        /// </summary>
        private void _ManageChromeCast()
        {
			Debug.Log("HomeView: _ManageChromeCast");
			ChromecastLauncher chromeCast = ChromecastLauncher.GetInstance();
			chromeCast.CastDeviceUpdate();

			if (chromeCast.HasFoundDevices())
			{
				if (chromeCast.IsAppConnected())
				{
					_chromecastButton.gameObject.SetActive(true);
					_OnChromecastConnected(null);
				}
				else if (AppCoreDatas.Instance.IsPaired)
				{
					_chromecastButton.gameObject.SetActive(false);
				}
				else
				{
					_chromecastButton.gameObject.SetActive(true);
					_OnChromecastDisconnected(null);
				}
			}
			else
			{
				_chromecastButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The next OnPreShowConnected will run the full boot chain again; the child HomeLoading is
		/// found even when it is inactive.
		/// </summary>
		public void SetAsUnconnected()
		{
			_connected = false;
			HomeLoading homeLoading = GetComponentInChildren<HomeLoading>(true);
			homeLoading.Reset();
		}

		#endregion

		private void _DNATrackingConsecutiveDay()
		{
			// The stored value is seconds since 1970; zero means no day recorded yet. Example:
			// last stamp on day D, today D+1 gives diff 1 and the count rises by one; today D+3
			// gives diff 3 and the date and the count are reset, as on the first day.
			long currentTimeStamp = DNAManager.Instance.trackingInfo.dateConsecutiveDay;
			DateTime currentDate = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(currentTimeStamp);
			DateTime newDate = DateTime.Now;

			int diff = (newDate.Date - currentDate.Date).Days;

			// A same-day visit (diff 0), or a stored date in the future, leaves the data unchanged
			// and saves nothing.
			if (currentTimeStamp==0 || diff >1)
			{
				DNAManager.Instance.trackingInfo.dateConsecutiveDay=_ToUnixTimestamp(newDate);
				DNAManager.Instance.trackingInfo.consecutiveDay = 0;
				DatasManager.Instance.SaveTrackingInfo(DNAManager.Instance.trackingInfo);
			} else if (diff == 1)
			{
				DNAManager.Instance.trackingInfo.dateConsecutiveDay = _ToUnixTimestamp(newDate);
				DNAManager.Instance.trackingInfo.consecutiveDay += 1;
				DatasManager.Instance.SaveTrackingInfo(DNAManager.Instance.trackingInfo);
			}

		}

		/// <summary>
		/// The fractional part of the seconds is dropped by the cast; for example 1970-01-02
		/// 00:00:30 gives 86430.
		/// </summary>
		private long _ToUnixTimestamp(DateTime target)
		{
			var date = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
			return (long)(target - date).TotalSeconds;
		}

		public void ShowNotEnoughtSpacePopup()
		{
			MetaPopup metaPP = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			string sizeNeeded = LocalizationManager.Instance.GetLocalizedString(3391);
			string message = LocalizationManager.Instance.GetLocalizedString(3392);

			UIManager uim = UIManager.Instance;

			// The close handler locks input while the popup hides, then after 0.5 s unlocks it,
			// lets popups show again and clears the download manager's no-free-space state.
			metaPP.SetOneButtonPopup(message, () =>
			{
				uim.AddLocksInputs(true, null);
				uim.HideView(metaPP, null, () =>
				{
					uim.DelayTimeCall(0.5f, () =>
					{
						uim.AddLocksInputs(false);
						uim.BlockPopups = false;
						DownloadManager.Instance.ResetNoFreeSpaceState();
					}, false);
				});
			}, sizeNeeded);

			uim.ShowView(metaPP);
			// Other popups stay blocked until this popup's close handler clears the flag.
			uim.BlockPopups = true;
		}

		private void _ClearLocksInputs()
		{
		}

		protected override void _OnShowHideNotif(ControllerViewID id, bool show)
		{
			// Reacts only when the meta popup is shown.
			if (show && id == ControllerViewID.MetaPopup)
			{
				_ClearLocksInputs();
			}
		}

		/// <summary>
		/// Shows a popup if the subscription is in grace period or in account hold period.
		/// </summary>
		/// <param name="accountHold">True if the subscription is in account hold period. False if the subscription is in grace period.</param>
		/// <param name="date">The renewal or suspension date.</param>
		private void _ShowGracePeriodPopup(bool accountHold, DateTime date)
		{
			MetaPopup metaPP = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			string message = String.Empty;
			
			if (accountHold)
			{
				message = LocalizationManager.Instance.GetLocalizedString(3605);
			}
			else
			{
				List<object> dateList = new List<object>();
				dateList.Add(date.ToShortDateString());
				message = LocalizationManager.Instance.GetLocalizedString(3603, dateList);
			}

			string info = LocalizationManager.Instance.GetLocalizedString(3602);
			string button = LocalizationManager.Instance.GetLocalizedString(3604);

			UIManager uim = UIManager.Instance;
			// After the popup hides, the store's subscription management page opens 0.2 s later.
			UnityAction onPopupClose = () =>
			{
				uim.HideView(metaPP, null, () =>
				{
					uim.DelayTimeCall(0.2f, () =>
					{
						Application.OpenURL("https://play.google.com/store/account/subscriptions");

					}, true);
				});
			};

			metaPP.SetOneButtonPopup(message, onPopupClose, info, MetaPopup.MetaPopUpSkin.NONE, button);
			metaPP.ShowQuitButton(true);
			uim.ShowView(metaPP);
		}

		/// <summary>
		/// Checks if the player is in grace period / account hold period and shows a popup.
		/// </summary>
		/// <returns>True if the player is in grace period or in account hold period. False otherwise.</returns>
		private bool _ManagedGracePeriodPopup()
		{
			// Set before the checks, so later calls skip this method even if it found nothing;
			// grace period takes precedence over account hold, and both use RenewwalDate.
			_gracePeriodPopupManaged = true;
			if (AppCoreDatas.Instance.GracePeriodPopup)
			{
				Debug.Log("HomeView: Show grace periode popup");
				_ShowGracePeriodPopup(false, AppCoreDatas.Instance.RenewwalDate);
				return true;
			}
			else if (AppCoreDatas.Instance.AccountHoldPeriod)
			{
				Debug.Log("HomeView: Show account hold popup");
				_ShowGracePeriodPopup(true, AppCoreDatas.Instance.RenewwalDate);
				return true;
			}
			return false;
		}
	}
}
