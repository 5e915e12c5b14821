using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
	/// <summary>
	/// Shows and hides the views found under the canvas: one screen at a time, popups over it and
	/// the modules the screen asks for. HomeView shows first.
	/// </summary>
	public class UIManager : ControllerView.Manager
	{
		private static UIManager s_instance;
		private readonly Dictionary<ControllerViewID, ControllerView> _views = new Dictionary<ControllerViewID, ControllerView>();
		private readonly List<ControllerView> _popups = new List<ControllerView>();
		private ControllerView _screen;
		private Transform _canvasRoot;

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

		public override void Init()
		{
			s_instance = this;
			Canvas canvas = Object.FindObjectOfType<Canvas>();
			if (canvas == null)
			{
				Debug.LogError("UIManager: no canvas in the scene");
				return;
			}
			_canvasRoot = canvas.transform;
			foreach (ControllerView view in canvas.GetComponentsInChildren<ControllerView>(true))
			{
				view.Initialize();
				_views[view.Id] = view;
			}
			Debug.Log("UIManager: " + _views.Count + " views");
			ShowView(ControllerViewID.HomeView);
		}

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
			if (view.IsShowed)
				return;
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
				if (_screen != null)
					_screen.LoseFocus(view);
				_popups.Add(view);
				view.Show(contrViewToHide ?? _screen);
			}
			else
				view.Show(contrViewToHide);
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
			if (!view.IsShowed)
			{
				if (onViewHidden != null)
					onViewHidden();
				return;
			}
			Debug.Log("UIManager: hide " + view.Id);
			if (_popups.Remove(view) && _screen != null)
				_screen.ReFocus(view);
			if (_screen == view)
				_screen = null;
			view.Hide(contrViewToShow, onViewHidden);
		}

		/// <summary>The back key (fromKey) or button: the top popup first, then the modules, then the screen.</summary>
		public void ManageBack(bool fromKey = false)
		{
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
	}
}
