using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
	/// <summary>
	/// Shows and hides the views found under the canvas: one screen at a time, popups over it and
	/// the modules the screen asks for. HomeView shows first. It also runs the delayed calls once a
	/// frame, keeps the input locks, and keeps the tutorial (FTUE) states of the dancer card.
	/// </summary>
	public class UIManager : ControllerView.Manager
	{
		class DelayedCall
		{
			public bool byTime;
			public float at;
			public int frames;
			public bool locksInputs;
			public UnityAction action;
		}

		class Waiter
		{
			public Func<bool> condition;
			public bool until;
			public UnityAction action;
		}

		/// <summary>How long a button's delayed action waits after the tap (its press animation).</summary>
		private const float DelayedButtonClickTime = 0.1f;
		/// <summary>The checks before the rate-us popup shows.</summary>
		private const int RateUsSessions = 3;

		private static UIManager s_instance;
		private readonly Dictionary<ControllerViewID, ControllerView> _views = new Dictionary<ControllerViewID, ControllerView>();
		private readonly List<ControllerView> _popups = new List<ControllerView>();
		private readonly List<ControllerView> _blockedPopups = new List<ControllerView>();
		private ControllerView _screen;
		private Transform _canvasRoot;
		private readonly List<DelayedCall> _delayedCalls = new List<DelayedCall>();
		private readonly List<Waiter> _waiters = new List<Waiter>();
		private int _inputsLocksCount;
		private int _pendingClicks;
		private bool _blockPopups;
		private DatasManager.FTUESaveJSON _ftueSave = new DatasManager.FTUESaveJSON();
		private readonly Dictionary<FTUEID, FTUEViewInfos> _ftueViewInfos = new Dictionary<FTUEID, FTUEViewInfos>();
		private FTUEViewInfos _currentFTUE;
		private GameObject _loadingPrefab;
		private readonly Dictionary<LoadingPrefabUser, List<GameObject>> _loadings = new Dictionary<LoadingPrefabUser, List<GameObject>>();

		/// <summary>The template of the popups' buttons.</summary>
		public Button genericButton;

		public static UIManager Instance
		{
			get { return s_instance; }
		}

		public Transform CanvasRoot
		{
			get { return _canvasRoot; }
		}

		public ControllerViewID CurrentPage
		{
			get { return _screen == null ? ControllerViewID.None : _screen.Id; }
		}

		public ControllerView CurrentPopup
		{
			get { return _popups.LastOrDefault(); }
		}

		public int CountPopupAndScreenDisplayed
		{
			get { return _popups.Count + (_screen != null ? 1 : 0); }
		}

		public int InputsLocksCount
		{
			get { return _inputsLocksCount; }
		}

		/// <summary>While true, popups asked for wait, and show once it is false again.</summary>
		public bool BlockPopups
		{
			get { return _blockPopups; }
			set
			{
				_blockPopups = value;
				if (_blockPopups)
					return;
				ControllerView[] waiting = _blockedPopups.ToArray();
				_blockedPopups.Clear();
				foreach (ControllerView popup in waiting)
					ShowView(popup);
			}
		}

		/// <summary>The coins flying to and from the wallet.</summary>
		public CoinsParticules CoinsParticules1 { get; private set; }

		/// <summary>The heights kept free at the top and bottom of the screen (notch, home bar); none here.</summary>
		public float TopSpacerH { get; private set; }
		public float BottomSpacerH { get; private set; }

		public bool FtueCoverflowLimitedStarted { get; set; }

		public override void Init()
		{
			s_instance = this;
			Canvas canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
			if (canvas == null)
			{
				Debug.LogError("UIManager: no canvas in the scene");
				return;
			}
			_canvasRoot = canvas.transform;
			_CreateTemplates();
			foreach (FTUEID id in Enum.GetValues(typeof(FTUEID)))
			{
				_ftueViewInfos[id] = new FTUEViewInfos
				{
					id = id,
					viewId = id == FTUEID.MultipleCoach ? ControllerViewID.SongCardView : ControllerViewID.CoverFlowView,
					ftuSteps = new[] { new FTUEStep() }
				};
			}
			EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnMasterChanged);
			EventManager.Instance.RegisterEvent(this, EventSignal.SongEnd, _OnSongEnd);
			foreach (ControllerView view in canvas.GetComponentsInChildren<ControllerView>(true))
			{
				try
				{
					view.Initialize();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				if (view.Id == ControllerViewID.None)
					Debug.Log("UIManager: " + view.name + " has no id, not a view of its own");
				else
					_views[view.Id] = view;
			}
			Debug.Log("UIManager: " + _views.Count + " views");
			ShowView(ControllerViewID.HomeView);
		}

		/// <summary>The popups' button, the loading prefab and the coin effect, made here as the scene has no art.</summary>
		private void _CreateTemplates()
		{
			var templates = new GameObject("UIManagerTemplates");
			templates.SetActive(false);

			genericButton = new GameObject("GenericButton", typeof(RectTransform)).AddComponent<Button>();
			genericButton.transform.SetParent(templates.transform, false);
			var content = new GameObject("BtnCont", typeof(RectTransform));
			content.transform.SetParent(genericButton.transform, false);
			content.AddComponent<Animator>();
			content.AddComponent<LocalizedText>();

			_loadingPrefab = new GameObject("Loading", typeof(RectTransform));
			_loadingPrefab.transform.SetParent(templates.transform, false);

			CoinsParticules1 = new GameObject("CoinsParticules1", typeof(RectTransform)).AddComponent<CoinsParticules>();
			CoinsParticules1.transform.SetParent(_canvasRoot, false);
			CoinsParticules1.gameObject.SetActive(false);
		}

		/// <summary>Runs the delayed calls that are due and the waits whose condition is met.</summary>
		public override void Run()
		{
			foreach (DelayedCall call in _delayedCalls.ToArray())
			{
				bool due = call.byTime ? Time.realtimeSinceStartup >= call.at : --call.frames <= 0;
				if (!due)
					continue;
				_delayedCalls.Remove(call);
				if (call.locksInputs)
					AddLocksInputs(false);
				_Call(call.action);
			}
			foreach (Waiter waiter in _waiters.ToArray())
			{
				bool met;
				try
				{
					met = waiter.condition() == waiter.until;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					_waiters.Remove(waiter);
					continue;
				}
				if (!met)
					continue;
				_waiters.Remove(waiter);
				_Call(waiter.action);
			}
		}

		private static void _Call(UnityAction action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		#region Views

		public ControllerView GetController(ControllerViewID id)
		{
			ControllerView view;
			_views.TryGetValue(id, out view);
			return view;
		}

		public T GetController<T>(ControllerViewID id) where T : ControllerView
		{
			return GetController(id) as T;
		}

		public void ShowView(ControllerViewID id, ControllerView contrViewToHide = null)
		{
			ControllerView view = GetController(id);
			if (view == null)
				Debug.LogError("UIManager: no view " + id);
			else
				ShowView(view, contrViewToHide);
		}

		public void ShowView(ControllerView view, ControllerView contrViewToHide = null)
		{
			if (view.IsHideRequested)
			{
				// Shown again once the hide it waits for is done.
				WaitUntil(() => view.State == ControllerState.Hidden, () => ShowView(view, contrViewToHide));
				return;
			}
			if (view.IsShowed)
			{
				// A shown popup set up again (MetaPopup's next question) shows its new content.
				if (view.Type == ControllerView.ViewType.Popup && view.State == ControllerState.Idle)
				{
					EventManager.Instance.UnregisterEvent(view);
					view.Show(contrViewToHide);
				}
				return;
			}
			if (view.Type == ControllerView.ViewType.Popup && _blockPopups)
			{
				Debug.Log("UIManager: " + view.Id + " waits, popups are blocked");
				if (!_blockedPopups.Contains(view))
					_blockedPopups.Add(view);
				return;
			}
			Debug.Log("UIManager: show " + view.Id);
			if (view.Type == ControllerView.ViewType.Screen)
			{
				ControllerView previous = _screen;
				_screen = view;
				if (previous != null && previous != view)
					HideView(previous, view);
				foreach (ControllerViewID id in view.GetModulesToHide())
					HideView(id, view);
				view.Show(contrViewToHide ?? previous);
				foreach (ControllerViewID id in view.GetModulesToShow())
					ShowView(id);
			}
			else if (view.Type == ControllerView.ViewType.Popup)
			{
				// The view under the popup (the top popup, else the screen) loses the focus.
				ControllerView below = CurrentPopup ?? _screen;
				_popups.Add(view);
				if (below != null)
					below.LoseFocus(view);
				view.Show(contrViewToHide ?? below);
				if (!view.HasCustomShowSound())
					AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
			}
			else
				view.Show(contrViewToHide);
			_Notify(view, true);
		}

		public void HideView(ControllerViewID id, ControllerView contrViewToShow = null, UnityAction onViewHidden = null)
		{
			ControllerView view = GetController(id);
			if (view != null)
				HideView(view, contrViewToShow, onViewHidden);
			else if (onViewHidden != null)
				onViewHidden();
		}

		public void HideView(ControllerView view, ControllerView contrViewToShow = null, UnityAction onViewHidden = null)
		{
			_blockedPopups.Remove(view);
			if (!view.IsShowed)
			{
				if (onViewHidden != null)
					onViewHidden();
				return;
			}
			Debug.Log("UIManager: hide " + view.Id);
			bool wasTop = view == CurrentPopup;
			bool wasPopup = _popups.Remove(view);
			if (_screen == view)
				_screen = null;
			view.Hide(contrViewToShow, onViewHidden);
			if (wasPopup && !view.HasCustomHideSound())
				AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
			// The view under it gets the focus back.
			ControllerView below = CurrentPopup ?? _screen;
			if (wasTop && below != null)
				below.ReFocus(view);
		}

		/// <summary>Called by a view once it is hidden.</summary>
		public void OnViewHidden(ControllerView view)
		{
			_Notify(view, false);
		}

		/// <summary>Tells the other shown views, and shows the popups' backdrop while a view wants it.</summary>
		private void _Notify(ControllerView view, bool show)
		{
			foreach (ControllerView other in _views.Values.ToArray())
			{
				if (other != view && other.IsShowed)
					other.ShowHideNotif(view.Id, show);
			}
			ControllerView backdrop = GetController(ControllerViewID.PopUpsCommonView);
			if (backdrop == null || view == backdrop)
				return;
			bool wanted = _popups.Concat(new[] { _screen }).Any(v => v != null && v.IsShowed && v.GetCustomBackgroundType() == ControllerView.PopupCustomBack.Generic);
			if (wanted && !backdrop.IsShowed)
				ShowView(backdrop);
			else if (!wanted && backdrop.IsShowed)
				HideView(backdrop);
		}

		/// <summary>The back key (fromKey) or button: the top popup first, then the modules, then the screen.</summary>
		public void ManageBack(bool fromKey = false)
		{
			if (_inputsLocksCount > 0)
			{
				Debug.Log("UIManager: back ignored, input is locked");
				return;
			}
			var shown = new List<ControllerView>(Enumerable.Reverse(_popups));
			shown.AddRange(_views.Values.Where(v => v.IsShowed && v.Type == ControllerView.ViewType.Module));
			if (_screen != null)
				shown.Add(_screen);
			foreach (ControllerView view in shown)
			{
				if (view.OnBack(fromKey))
					return;
			}
		}

		private void _OnMasterChanged(object data)
		{
			foreach (ControllerView view in _views.Values.ToArray())
			{
				if (view.IsShowed)
					view.MasterChanged((ControllerChange)data);
			}
		}

		/// <summary>The view a deep link of the app's scheme names (welsarix://ShopView), or None.</summary>
		public ControllerViewID FindControllerViewFromUri(Uri uri)
		{
			foreach (ControllerViewID id in _views.Keys)
			{
				if (string.Equals(id.ToString(), uri.Host, StringComparison.OrdinalIgnoreCase))
					return id;
			}
			return ControllerViewID.None;
		}

		/// <summary>The shop, over the incentive popup for a player who is not VIP when asked.</summary>
		public void ShowShopView(bool showIncentive = true)
		{
			if (showIncentive && !AppCoreDatas.Instance.IsPlayerVIP)
			{
				IncentiveShopPopup incentive = GetController<IncentiveShopPopup>(ControllerViewID.IncentiveShopPopup);
				incentive.incentiveOrWinbackType = IncentiveShopPopup.IncentiveOrWinbackType.INCENTIVE;
				ShowView(incentive);
			}
			ShowView(ControllerViewID.ShopView);
		}

		/// <summary>The privacy settings popup, its boxes set to the choices made so far.</summary>
		public void ShowGDPRPrivacySettings()
		{
			PrivacySettingsPopup popup = GetController<PrivacySettingsPopup>(ControllerViewID.PrivacySettingsPopup);
			popup.SetCheckBoxes(AppCoreDatas.Instance.gdprSettings ?? new GDPRSettings());
			ShowView(popup);
		}

		/// <summary>After leaving the room: no room any more, the popups closed, back to the home screen.</summary>
		public void ResetPlayerLeaveRoom()
		{
			AppCoreDatas.Instance.roomNumber = 0;
			foreach (ControllerView popup in _popups.ToArray())
				HideView(popup);
			ShowView(ControllerViewID.HomeView);
		}

		#endregion

		#region Delayed calls and input

		public void DelayFrameCall(UnityAction action, int frames = 1)
		{
			_delayedCalls.Add(new DelayedCall { frames = frames, action = action });
		}

		/// <summary>Runs the action after that many seconds; with lockInputs the input stays locked until then.</summary>
		public void DelayTimeCall(float seconds, UnityAction action, bool lockInputs = false)
		{
			if (lockInputs)
				AddLocksInputs(true, "DelayTimeCall");
			_delayedCalls.Add(new DelayedCall { byTime = true, at = Time.realtimeSinceStartup + seconds, locksInputs = lockInputs, action = action });
		}

		/// <summary>Runs the action once, on the first frame the condition holds.</summary>
		public void WaitUntil(Func<bool> condition, UnityAction action)
		{
			_waiters.Add(new Waiter { condition = condition, until = true, action = action });
		}

		/// <summary>Runs the action once, on the first frame the condition no longer holds.</summary>
		public void WaitWhile(Func<bool> condition, UnityAction action)
		{
			_waiters.Add(new Waiter { condition = condition, until = false, action = action });
		}

		/// <summary>Taps do nothing while at least one lock is on.</summary>
		public void AddLocksInputs(bool lockInputs, string reason = null)
		{
			if (lockInputs)
				_inputsLocksCount++;
			else if (_inputsLocksCount > 0)
				_inputsLocksCount--;
		}

		/// <summary>
		/// A tap runs the action a moment later (after the press animation), unless input is locked;
		/// unless allowMultipleButtonClicks, a tap is ignored while another delayed tap waits.
		/// </summary>
		public void AddDelayedButtonClickAction(Button button, UnityAction action, bool allowMultipleButtonClicks = false)
		{
			button.onClick.AddListener(() =>
			{
				if (_inputsLocksCount > 0 || (!allowMultipleButtonClicks && _pendingClicks > 0))
				{
					Debug.Log("UIManager: tap on " + button.name + " ignored");
					return;
				}
				_pendingClicks++;
				DelayTimeCall(DelayedButtonClickTime, () =>
				{
					_pendingClicks--;
					action();
				});
			});
		}

		#endregion

		#region Popups helpers

		public GenericButton CreateTemplateButton(UnityAction callbackClicked, string text, GenericButton.ButtonPopupType buttonPopupType)
		{
			return new GenericButton { callbackClicked = callbackClicked, textLocalized = text, buttonPopupType = buttonPopupType };
		}

		/// <summary>Sets the animator's trigger once the animator is ready.</summary>
		public void PlayButtonAnimation(string trigger, Animator animator)
		{
			WaitUntil(() => animator == null || animator.isInitialized, () =>
			{
				if (animator != null)
					animator.SetTrigger(trigger);
			});
		}

		/// <summary>A loading indicator under parent, for that user, until DesactiveLoadingPrefab.</summary>
		public Transform ActiveLoadingPrefab(LoadingPrefabUser user, Transform parent)
		{
			GameObject loading = UnityEngine.Object.Instantiate(_loadingPrefab, parent, false);
			loading.SetActive(true);
			List<GameObject> list;
			if (!_loadings.TryGetValue(user, out list))
				_loadings[user] = list = new List<GameObject>();
			list.Add(loading);
			return loading.transform;
		}

		public void DesactiveLoadingPrefab(LoadingPrefabUser user)
		{
			List<GameObject> list;
			if (!_loadings.TryGetValue(user, out list))
				return;
			foreach (GameObject loading in list)
			{
				if (loading != null)
					UnityEngine.Object.Destroy(loading);
			}
			list.Clear();
		}

		/// <summary>True when the player lacks the coins for a song (and is not VIP); shows the popup that leads to the shop when asked.</summary>
		public bool ShouldDisplayNotEnoughtPP(bool display)
		{
			AppCoreDatas acd = AppCoreDatas.Instance;
			if (acd.IsPlayerVIP || acd.IsRoomVIP || acd.Coins >= SongData.Instance.Price)
				return false;
			if (display)
			{
				MetaPopup meta = GetController<MetaPopup>(ControllerViewID.MetaPopup);
				string text = Utils.StringProcessor.RemplaceNewLine(Utils.StringProcessor.RemoveMarkers(LocalizationManager.Instance.GetLocalizedString((int)LocalizedTextID.triggerCoinInstruction)));
				meta.SetTwoButtonsPopup(text, () => HideView(meta), () => HideView(meta, null, () => ShowShopView()),
					new List<int> { (int)LocalizedTextID.PopupClose, (int)LocalizedTextID.PopupSongNotPPPTextBtn });
				ShowView(meta);
			}
			return true;
		}

		/// <summary>Counts the checks and shows the rate-us popup at the RateUsSessions-th; never again once answered (-1).</summary>
		public bool CheckAndDisplayRateUsPP()
		{
			DatasManager.PlayerSaveJSON save = DatasManager.Instance.playerSaveJson;
			if (save == null || save.sessionCountRateUsPP < 0)
				return false;
			save.sessionCountRateUsPP++;
			DatasManager.Instance.SavePlayerInfo();
			if (save.sessionCountRateUsPP < RateUsSessions)
				return false;
			ShowView(ControllerViewID.RateUsPopup);
			return true;
		}

		#endregion

		#region Misc

		public float GetTotalVerticalSpacer()
		{
			return TopSpacerH + BottomSpacerH;
		}

		/// <summary>The player's colour in the room, written "#rrggbb" or as an array "[r, g, b(, a)]" (0-255 or 0-1).</summary>
		public Color ConvertArrayToColor()
		{
			string value = (AppCoreDatas.Instance.PlayerColor ?? string.Empty).Trim().Trim('[', ']', '(', ')');
			if (value.StartsWith("#") && (value.Length == 7 || value.Length == 9))
			{
				int[] c = Enumerable.Range(0, (value.Length - 1) / 2).Select(i => int.Parse(value.Substring(1 + 2 * i, 2), NumberStyles.HexNumber)).ToArray();
				return new Color(c[0] / 255f, c[1] / 255f, c[2] / 255f, c.Length > 3 ? c[3] / 255f : 1f);
			}
			string[] parts = value.Split(',');
			float[] f;
			if (parts.Length < 3 || parts.Length > 4)
				return Color.white;
			f = parts.Select(p => float.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
			float scale = f.Any(x => x > 1f) ? 255f : 1f;
			return new Color(f[0] / scale, f[1] / scale, f[2] / scale, f.Length > 3 ? f[3] / scale : 1f);
		}

		/// <summary>Tells the wallet HUD to count from the old balance to the new one.</summary>
		public void SendCoinChangeEvents(int oldBalance, int newBalance)
		{
			EventManager.Instance.SendEvent(EventSignal.UpdateWallet, new MonetizationView.CoinsAnimValues(oldBalance, newBalance));
		}

		/// <summary>The songs the player has played (the tracking count).</summary>
		public int GetNbPlayedMap()
		{
			return DNAManager.Instance.trackingInfo.playerMapNb;
		}

		public bool IsStringIsWhiteSpace(string text)
		{
			return string.IsNullOrWhiteSpace(text);
		}

		#endregion

		#region FTUE

		public bool IsFTUEWelcomeDone() { return _IsFTUEDone(FTUECustomState.WelcomeDone); }
		public void SaveFTUEWelcomeDone() { _SaveFTUEState(FTUECustomState.WelcomeDone, "1"); }
		public bool IsFTUECoverflowLimitedDone() { return _IsFTUEDone(FTUECustomState.CoverflowLimitedDone); }
		public void SaveFTUECoverflowLimitedDone() { _SaveFTUEState(FTUECustomState.CoverflowLimitedDone, "1"); }
		public bool IsFTUECoverflowUnlockDone() { return _IsFTUEDone(FTUECustomState.CoverflowUnlockDone); }
		public void SaveFTUECoverflowUnlockDone() { _SaveFTUEState(FTUECustomState.CoverflowUnlockDone, "1"); }
		public bool IsFTUEFreeSongNoCoinsDone() { return _IsFTUEDone(FTUECustomState.FreeSongNoCoinsDone); }
		public void SaveFTUEFreeSongNoCoinsDone() { _SaveFTUEState(FTUECustomState.FreeSongNoCoinsDone, "1"); }
		public bool IsFTUEFreeSongRotateDone() { return _IsFTUEDone(FTUECustomState.FreeSongRotateDone); }
		public void SaveFTUEFreeSongRotateDone() { _SaveFTUEState(FTUECustomState.FreeSongRotateDone, "1"); }
		/// <summary>Done once the multiple-coach tutorial was hidden as finished.</summary>
		public bool IsFTUEMultipleCoachDone() { return _IsFTUEDone(FTUECustomState.MultipleCoachDone); }
		/// <summary>Done once the player has danced a song to its end.</summary>
		public bool IsFTUESongCompleteDone() { return _IsFTUEDone(FTUECustomState.SongCompleteDone); }

		/// <summary>A player of the previous app version, who skips the welcome.</summary>
		public void SaveTU6Player()
		{
			_SaveFTUEState(FTUECustomState.TU6Player, "1");
		}

		/// <summary>True when the free songs differ from the ones the rotation tutorial last showed; crc names the current ones.</summary>
		public bool FreeSongRotationChanged(out uint crc)
		{
			SongCategory category = SongData.Instance.GetCategory(SongData.Instance.GetAnyFreeSongCat());
			string songs = category == null || category.songs == null ? string.Empty : string.Join(",", category.songs.ToArray());
			crc = _Crc32(songs);
			string saved;
			_ftueSave.ftueCustomValuesDic.TryGetValue(FTUECustomState.FreeSongRotationCRC, out saved);
			return saved != crc.ToString(CultureInfo.InvariantCulture);
		}

		public void SaveFTUEFreeSongRotationCRC(uint crc)
		{
			_SaveFTUEState(FTUECustomState.FreeSongRotationCRC, crc.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>The tutorial states kept in the dancer card (the server's hello).</summary>
		public void SetFTUESavedData(string ftueDatas)
		{
			var save = new DatasManager.FTUESaveJSON();
			if (!string.IsNullOrEmpty(ftueDatas))
			{
				try
				{
					save = JsonUtility.FromJson<DatasManager.FTUESaveJSON>(ftueDatas);
				}
				catch (Exception e)
				{
					Debug.LogWarning("UIManager: unreadable FTUE data (" + e.Message + "), tutorials start over");
				}
			}
			save.ftueCustomValuesDic = new Dictionary<FTUECustomState, string>();
			foreach (DatasManager.FTUEStateValue value in save.states)
			{
				FTUECustomState state;
				if (Enum.TryParse(value.state, out state))
					save.ftueCustomValuesDic[state] = value.val;
			}
			_ftueSave = save;
		}

		private bool _IsFTUEDone(FTUECustomState state)
		{
			string value;
			return _ftueSave.ftueCustomValuesDic.TryGetValue(state, out value) && value == "1";
		}

		/// <summary>Keeps the state and sends the tutorial data to the dancer card.</summary>
		private void _SaveFTUEState(FTUECustomState state, string value)
		{
			string previous;
			if (_ftueSave.ftueCustomValuesDic.TryGetValue(state, out previous) && previous == value)
				return;
			_ftueSave.ftueCustomValuesDic[state] = value;
			_ftueSave.states.RemoveAll(s => s.state == state.ToString());
			_ftueSave.states.Add(new DatasManager.FTUEStateValue { state = state.ToString(), val = value });
			Debug.Log("UIManager: FTUE " + state + " = " + value);
			ConnectionManager.Instance.SendUpdateDancercardFTUEData(JsonUtility.ToJson(_ftueSave));
		}

		private void _OnSongEnd(object data)
		{
			_SaveFTUEState(FTUECustomState.SongCompleteDone, "1");
			DNAManager.Instance.CountPlayedMap();
			AppCoreDatas datas = AppCoreDatas.Instance;
			int oldBalance = datas.Coins;
			datas.Coins += ((SongEnd)data).rewards.Where(r => r.type == "coins").Sum(r => r.value);
			SendCoinChangeEvents(oldBalance, datas.Coins);
		}

		private static uint _Crc32(string text)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(text))
			{
				crc ^= b;
				for (int i = 0; i < 8; i++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}

		/// <summary>
		/// Locks the tutorial's view behind FTUEBackgroundView (on the next frame, once the view has
		/// set its instructions), or unlocks it.
		/// </summary>
		public void ManageLockFTUEScreen(FTUEID ftueId, bool lockScreen)
		{
			if (lockScreen)
			{
				FTUEViewInfos infos = _ftueViewInfos[ftueId];
				_currentFTUE = infos;
				DelayFrameCall(() =>
				{
					if (_currentFTUE == infos)
						_ShowFTUEView();
				});
			}
			else if (_currentFTUE != null && _currentFTUE.id == ftueId)
			{
				HideFTUEView(false);
				_currentFTUE = null;
			}
		}

		/// <summary>
		/// Hides the tutorial. Finished (the default), it is done for good; otherwise (the view
		/// hides or is covered) it stays pending and CheckFTUEScreen shows it again.
		/// </summary>
		public void HideFTUEView(bool ftueFinished = true)
		{
			FTUEViewInfos current = _currentFTUE;
			if (current == null)
				return;
			HideView(ControllerViewID.FTUEBackgroundView);
			ControllerView view = GetController(current.viewId);
			if (view != null)
				view.OnHideFTUE(current.id, false);
			if (!ftueFinished)
				return;
			_currentFTUE = null;
			// The other tutorials are saved done by their views.
			if (current.id == FTUEID.MultipleCoach)
				_SaveFTUEState(FTUECustomState.MultipleCoachDone, "1");
		}

		/// <summary>Shows again the pending tutorial of that view.</summary>
		public void CheckFTUEScreen(ControllerViewID viewId)
		{
			FTUEViewInfos current = _currentFTUE;
			if (current != null && current.viewId == viewId)
				DelayFrameCall(() =>
				{
					if (_currentFTUE == current)
						_ShowFTUEView();
				});
		}

		/// <summary>A tutorial is on the cover flow screen.</summary>
		public bool IsCoverflowFTUEActivated()
		{
			ControllerView background = GetController(ControllerViewID.FTUEBackgroundView);
			return _currentFTUE != null && _currentFTUE.viewId == ControllerViewID.CoverFlowView && background != null && background.IsShowed;
		}

		private void _ShowFTUEView()
		{
			FTUEBackgroundView background = GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);
			ControllerView view = GetController(_currentFTUE.viewId);
			if (background == null || view == null || !view.IsShowed)
				return;
			ShowView(background);
			background.UpdateZone(_currentFTUE, 0);
			view.OnFTUENextStep(_currentFTUE.id, 0, false);
		}

		#endregion
	}
}
