using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;

namespace WelsaRix
{
	/// <summary>
	/// Base of every view: a screen, a popup over screens, or a module shown beside them. UIManager
	/// initialises it once (_OnInitialize) and shows it: _OnPreShow, _OnLoading, the animation in,
	/// then _OnIdle until it hides: _OnPreHide, the animation out, inactive, and its events dropped.
	/// </summary>
	public class ControllerView : MonoBehaviour
	{
		public enum ViewType
		{
			Screen,
			Popup,
			Module
		}

		/// <summary>The backdrop a view wants behind it: the shared popup layer (PopUpsCommonView) or none.</summary>
		public enum PopupCustomBack
		{
			Generic,
			None
		}

		public enum CustomBehavior
		{
			/// <summary>A hide asked while the view animates in waits for the animation's end.</summary>
			AnimInCantBeInterrup
		}

		/// <summary>Base of UIManager; its nested types are reached from the views as Manager.X.</summary>
		public class Manager : WelsaRix.Manager
		{
			/// <summary>The guided tutorials that lock a screen behind FTUEBackgroundView.</summary>
			public enum FTUEID
			{
				CoverflowLimited,
				FreeSongNoCoin,
				FreeSongRotation,
				MultipleCoach
			}

			public enum LoadingPrefabUser
			{
				AvatarItem
			}

			/// <summary>The tutorial states kept in the dancer card's FTUE data.</summary>
			public enum FTUECustomState
			{
				WelcomeDone,
				CoverflowLimitedDone,
				CoverflowUnlockDone,
				FreeSongNoCoinsDone,
				FreeSongRotateDone,
				FreeSongRotationCRC,
				MultipleCoachDone,
				SongCompleteDone,
				TU6Player
			}

			/// <summary>One step of a tutorial: the zone left uncovered and what it is sized on.</summary>
			public class FTUEStep
			{
				public bool blockTouches = true;
				public FTUEBackgroundView.ZoneType zoneType;
				public bool refObjScale = true;
				public Vector2 refObjScaleVector = new Vector2(1f, 1f);
				/// <summary>The child of the tutorial's view the zone is placed on; the view itself when empty.</summary>
				public string refObjName = string.Empty;
			}

			/// <summary>A tutorial: the view it runs on and its steps.</summary>
			public class FTUEViewInfos
			{
				public FTUEID id;
				public ControllerViewID viewId;
				public FTUEStep[] ftuSteps;

				public Vector3 GetZoneWorldPosition(int ftueStepIndex)
				{
					GameObject refObject = GetFTUEStepRefObject(this, ftueStepIndex);
					return refObject != null ? refObject.transform.position : Vector3.zero;
				}
			}

			public static GameObject GetFTUEStepRefObject(FTUEViewInfos ftueViewInfos, int ftueStepIndex)
			{
				ControllerView view = UIManager.Instance.GetController(ftueViewInfos.viewId);
				if (view == null)
					return null;
				string name = ftueViewInfos.ftuSteps[ftueStepIndex].refObjName;
				return string.IsNullOrEmpty(name) ? view.gameObject : view.gameObject.FindGameObject(name);
			}
		}

		protected ControllerViewID _id;
		protected ViewType _type;
		private bool _initialized;
		private ControllerState _state = ControllerState.Hidden;
		private readonly List<CustomBehavior> _customBehaviors = new List<CustomBehavior>();
		private bool _inputLocked;
		private bool _hideRequested;
		private ControllerView _pendingViewToShow;
		private UnityAction _onViewHidden;
		private UnityAction _onUnDisplayView;

		public ControllerViewID Id
		{
			get { return _id; }
		}

		public ViewType Type
		{
			get { return _type; }
		}

		public ControllerState State
		{
			get { return _state; }
		}

		public bool IsShowed
		{
			get { return _state == ControllerState.Showing || _state == ControllerState.Idle; }
		}

		/// <summary>A hide asked while the view animates in, waiting for the animation's end.</summary>
		public bool IsHideRequested
		{
			get { return _hideRequested; }
		}

		/// <summary>Runs _OnInitialize once; the view stays hidden.</summary>
		public void Initialize()
		{
			if (_initialized)
				return;
			_initialized = true;
			_OnInitialize();
			gameObject.SetActive(false);
		}

		public void Show(ControllerView contrViewToHide)
		{
			Initialize();
			// A hide still running ends now, so its callback is not lost.
			if (_state == ControllerState.Hiding)
				_Hidden(_onViewHidden);
			StopAllCoroutines();
			_hideRequested = false;
			_state = ControllerState.Showing;
			gameObject.SetActive(true);
			_OnPreShow(contrViewToHide);
			if (_state == ControllerState.Showing)
				StartCoroutine(_Show());
		}

		public void Hide(ControllerView contrViewToShow, UnityAction onViewHidden)
		{
			if (_state == ControllerState.Showing && _customBehaviors.Contains(CustomBehavior.AnimInCantBeInterrup))
			{
				// Done at the end of the animation in (_Show).
				_hideRequested = true;
				_pendingViewToShow = contrViewToShow;
				_onViewHidden += onViewHidden;
				return;
			}
			StopAllCoroutines();
			_LockInput(false);
			_hideRequested = false;
			_state = ControllerState.Hiding;
			_onViewHidden = onViewHidden;
			_OnPreHide(contrViewToShow);
			EventManager.Instance.UnregisterEvent(this);
			if (_state != ControllerState.Hiding)
				return;
			if (gameObject.activeInHierarchy)
				StartCoroutine(_Hide());
			else
				_Hidden(_onViewHidden);
		}

		private IEnumerator _Show()
		{
			bool done = false;
			yield return StartCoroutine(_OnLoading(() => done = true));
			yield return new WaitUntil(() => done);
			done = false;
			_LockInput(_IsAnimateInLockInput());
			yield return StartCoroutine(_OnAnimateIn(() => done = true));
			yield return new WaitUntil(() => done);
			_LockInput(false);
			if (_hideRequested)
			{
				_state = ControllerState.Idle;
				UnityAction onViewHidden = _onViewHidden;
				_onViewHidden = null;
				Hide(_pendingViewToShow, onViewHidden);
				yield break;
			}
			_state = ControllerState.Idle;
			StartCoroutine(_OnIdle());
		}

		private IEnumerator _Hide()
		{
			bool done = false;
			_LockInput(_IsAnimateOutLockInput());
			yield return StartCoroutine(_OnAnimateOut(() => done = true));
			yield return new WaitUntil(() => done);
			_LockInput(false);
			_Hidden(_onViewHidden);
		}

		private void _Hidden(UnityAction onViewHidden)
		{
			_state = ControllerState.Hidden;
			_onViewHidden = null;
			gameObject.SetActive(false);
			_ReleaseResources();
			UIManager.Instance.OnViewHidden(this);
			if (onViewHidden != null)
				onViewHidden();
			if (_onUnDisplayView != null)
			{
				UnityAction onUnDisplayView = _onUnDisplayView;
				_onUnDisplayView = null;
				onUnDisplayView();
			}
		}

		private void _LockInput(bool lockInput)
		{
			if (lockInput == _inputLocked)
				return;
			_inputLocked = lockInput;
			UIManager.Instance.AddLocksInputs(lockInput, name);
		}

		/// <summary>A handler kept until the view hides.</summary>
		protected void _RegisterEvent(EventSignal signal, EventManager.EventFunc func)
		{
			EventManager.Instance.RegisterEvent(this, signal, func);
		}

		protected void _AddCustomBehavior(CustomBehavior behavior)
		{
			if (!_customBehaviors.Contains(behavior))
				_customBehaviors.Add(behavior);
		}

		/// <summary>A component on the descendant of that name, or null.</summary>
		protected T _FindChildElement<T>(string childName) where T : Component
		{
			GameObject child = gameObject.FindGameObject(childName);
			return child == null ? null : child.GetComponent<T>();
		}

		/// <summary>Stretches the view over the whole canvas.</summary>
		public void ForceFullScreen()
		{
			RectTransform rect = transform as RectTransform;
			if (rect == null)
				return;
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = Vector2.zero;
			rect.offsetMax = Vector2.zero;
		}

		/// <summary>Plays the view's animator trigger of that name, then calls onComplete once it is over.</summary>
		public IEnumerator PlayCustomAnimation(string animationName, UnityAction onComplete = null)
		{
			Animator animator = GetComponent<Animator>();
			if (animator != null)
				animator.SetTrigger(animationName);
			yield return null;
			if (onComplete != null)
				onComplete();
		}

		/// <summary>Calls methodName on the animator's object when the clip of that name ends.</summary>
		public static void AddEventAtClipEnd(Animator animator, string clipName, string methodName)
		{
			if (animator == null || animator.runtimeAnimatorController == null)
				return;
			foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
			{
				if (clip.name != clipName)
					continue;
				foreach (AnimationEvent evt in clip.events)
				{
					if (evt.functionName == methodName)
						return;
				}
				clip.AddEvent(new AnimationEvent { functionName = methodName, time = clip.length });
				return;
			}
			Debug.LogWarning("ControllerView: no clip " + clipName + " on " + animator.name);
		}

		protected virtual void _OnInitialize()
		{
		}

		protected virtual void _OnPreShow(ControllerView contrViewToHide)
		{
		}

		protected virtual IEnumerator _OnLoading(UnityAction onComplete)
		{
			onComplete();
			yield break;
		}

		protected virtual IEnumerator _OnAnimateIn(UnityAction onComplete)
		{
			onComplete();
			yield break;
		}

		protected virtual IEnumerator _OnIdle()
		{
			yield break;
		}

		protected virtual void _OnPreHide(ControllerView contrViewToShow)
		{
		}

		protected virtual IEnumerator _OnAnimateOut(UnityAction onComplete)
		{
			onComplete();
			yield break;
		}

		protected virtual void _ReleaseResources()
		{
		}

		/// <summary>Input is locked while the view animates in or out, unless these say no.</summary>
		protected virtual bool _IsAnimateInLockInput()
		{
			return true;
		}

		protected virtual bool _IsAnimateOutLockInput()
		{
			return true;
		}

		/// <summary>True when the view plays its own show or hide sound, or none.</summary>
		protected virtual bool _CustomShowSound()
		{
			return false;
		}

		protected virtual bool _CustomHideSound()
		{
			return false;
		}

		public bool HasCustomShowSound()
		{
			return _CustomShowSound();
		}

		public bool HasCustomHideSound()
		{
			return _CustomHideSound();
		}

		/// <summary>Popups sit on the shared popup layer unless they say otherwise.</summary>
		protected virtual PopupCustomBack _GetCustomBackgroundType()
		{
			return _type == ViewType.Popup ? PopupCustomBack.Generic : PopupCustomBack.None;
		}

		public PopupCustomBack GetCustomBackgroundType()
		{
			return _GetCustomBackgroundType();
		}

		/// <summary>The back key or button: true when the view used it.</summary>
		protected virtual bool _OnBack(bool fromKey)
		{
			return false;
		}

		public bool OnBack(bool fromKey)
		{
			return _OnBack(fromKey);
		}

		/// <summary>A popup shows over this view, and hides again.</summary>
		protected virtual void _OnLostFocus(ControllerView popupShown)
		{
		}

		protected virtual void _OnReFocus(ControllerView popupHide)
		{
		}

		public void LoseFocus(ControllerView popupShown)
		{
			_OnLostFocus(popupShown);
		}

		public void ReFocus(ControllerView popupHide)
		{
			_OnReFocus(popupHide);
		}

		/// <summary>Another view was shown or hidden.</summary>
		protected virtual void _OnShowHideNotif(ControllerViewID id, bool show)
		{
		}

		public void ShowHideNotif(ControllerViewID id, bool show)
		{
			_OnShowHideNotif(id, show);
		}

		/// <summary>The room's master controller changed.</summary>
		protected virtual bool _OnMasterChanged(ControllerChange controlChange)
		{
			return false;
		}

		public bool MasterChanged(ControllerChange controlChange)
		{
			return _OnMasterChanged(controlChange);
		}

		/// <summary>The modules shown and hidden with this screen.</summary>
		public virtual ControllerViewID[] GetModulesToShow()
		{
			return new ControllerViewID[0];
		}

		public virtual ControllerViewID[] GetModulesToHide()
		{
			return new ControllerViewID[0];
		}

		/// <summary>A deep link opens this view; onUnDisplayView runs once it hides again.</summary>
		public virtual void ShowFromDeeplink(NameValueCollection2 parameters, UnityAction onUnDisplayView)
		{
			_onUnDisplayView = onUnDisplayView;
			UIManager.Instance.ShowView(this);
		}

		/// <summary>A tutorial running on this view moved to a step, or was hidden.</summary>
		public virtual void OnFTUENextStep(UIManager.FTUEID ftueId, int ftueStepIndex, bool editTool)
		{
		}

		public virtual void OnHideFTUE(UIManager.FTUEID ftueId, bool editTool)
		{
		}
	}
}
