using System.Collections;
using UnityEngine;
using UnityEngine.Events;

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

		/// <summary>Base of UIManager; its nested types are reached from the views as Manager.X.</summary>
		public class Manager : WelsaRix.Manager
		{
		}

		protected ControllerViewID _id;
		protected ViewType _type;
		private bool _initialized;
		private ControllerState _state = ControllerState.Hidden;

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
			StopAllCoroutines();
			_state = ControllerState.Showing;
			gameObject.SetActive(true);
			_OnPreShow(contrViewToHide);
			StartCoroutine(_Show());
		}

		public void Hide(ControllerView contrViewToShow, UnityAction onViewHidden)
		{
			StopAllCoroutines();
			_state = ControllerState.Hiding;
			_OnPreHide(contrViewToShow);
			EventManager.Instance.UnregisterEvent(this);
			if (gameObject.activeInHierarchy)
				StartCoroutine(_Hide(onViewHidden));
			else
				_Hidden(onViewHidden);
		}

		private IEnumerator _Show()
		{
			bool done = false;
			yield return StartCoroutine(_OnLoading(() => done = true));
			yield return new WaitUntil(() => done);
			done = false;
			yield return StartCoroutine(_OnAnimateIn(() => done = true));
			yield return new WaitUntil(() => done);
			_state = ControllerState.Idle;
			StartCoroutine(_OnIdle());
		}

		private IEnumerator _Hide(UnityAction onViewHidden)
		{
			bool done = false;
			yield return StartCoroutine(_OnAnimateOut(() => done = true));
			yield return new WaitUntil(() => done);
			_Hidden(onViewHidden);
		}

		private void _Hidden(UnityAction onViewHidden)
		{
			_state = ControllerState.Hidden;
			gameObject.SetActive(false);
			_ReleaseResources();
			if (onViewHidden != null)
				onViewHidden();
		}

		/// <summary>A handler kept until the view hides.</summary>
		protected void _RegisterEvent(EventSignal signal, EventManager.EventFunc func)
		{
			EventManager.Instance.RegisterEvent(this, signal, func);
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

		/// <summary>The back key or button: true when the view used it.</summary>
		protected virtual bool _OnBack(bool fromKey)
		{
			return false;
		}

		public bool OnBack(bool fromKey)
		{
			return _OnBack(fromKey);
		}

		/// <summary>A popup shows over this screen, and hides again.</summary>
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

		/// <summary>The modules shown and hidden with this screen.</summary>
		public virtual ControllerViewID[] GetModulesToShow()
		{
			return new ControllerViewID[0];
		}

		public virtual ControllerViewID[] GetModulesToHide()
		{
			return new ControllerViewID[0];
		}
	}
}
