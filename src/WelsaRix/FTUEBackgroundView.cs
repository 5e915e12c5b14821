/*
 * Draws the first-time tutorial overlay: one highlighted zone rectangle with four blocking panels
 * around it that cover the rest of the screen. Sizes are kept as top, bottom, left and right
 * margins in reference-canvas units. The height comes from the root canvas scaler, and the width
 * is rescaled to the device aspect. UpdateZone picks, places and resizes the zone for a tutorial
 * step, then _SetPanels lays the blocks around it and reattaches the extra-info object. Extra-info
 * objects wait in a queue: the front one is shown inside the zone and is removed when the view
 * hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace WelsaRix
{
	public class FTUEBackgroundView : ControllerView
	{
		[System.Serializable]
		public enum ZoneType
		{
			ZoneA
		}

		/// <summary>
		/// Selects which entry of _zones is active. _SetPanels reads it, so _SetZone must run first
		/// for a step's zone to take effect.
		/// </summary>
		private ZoneType						_zoneType;
		private List<RectTransform>				_zones =  new List<RectTransform>();
		/// <summary>
		/// The front of the queue is the extra info currently attached. Later entries wait until
		/// _OnPreHide dequeues the front.
		/// </summary>
		private Queue<FTUEExtraInfo>			_ftueExtraInfoObj = new Queue<FTUEExtraInfo>();
		public FTUEExtraInfo					FtueExtraInfoObj { get
			{
				return _ftueExtraInfoObj.Count > 0 ? _ftueExtraInfoObj.Peek() : null;
			}
			// While active, a value equal to the current front is not queued again, though it is
			// compared only with the front. While inactive, the queue is reset so the new value
			// becomes the only entry.
			set
			{
				if (gameObject.activeSelf)
				{
					var peekFtueExtraInfoObj = FtueExtraInfoObj;
					
					if (peekFtueExtraInfoObj != value)
						_ftueExtraInfoObj.Enqueue(value);
				}
				else
				{
					_ftueExtraInfoObj.Clear();
					
					_ftueExtraInfoObj.Enqueue(value);
				}
			}}

		private RectTransform					_zone;
		private RectTransform					_blockTop;
		private RectTransform					_blockBottom;
		private RectTransform					_blockLeft;
		private RectTransform					_blockRight;
		private Canvas							_canvas;
		/// <summary>
		/// Starts as the scaler's reference width, then _ComputeWidthRef replaces it with the
		/// reference height times the screen aspect.
		/// </summary>
		private float							_widthRef;
		private float							_heightRef;
		private float							_ratio;
		private Canvas							_selfCanvas;


		protected override void _OnInitialize()
		{
			_id = ControllerViewID.FTUEBackgroundView;
			_type = ViewType.Module;

			_blockTop = transform.Find("BlockTop").GetComponent<RectTransform>();
			_blockBottom = transform.Find("BlockBottom").GetComponent<RectTransform>();
			_blockLeft = transform.Find("BlockLeft").GetComponent<RectTransform>();
			_blockRight = transform.Find("BlockRight").GetComponent<RectTransform>();

			// Zone children are looked up by enum name. The names come back in value order, so the
			// list index matches (int)ZoneType for values 0, 1, 2 and on. Each name needs a
			// matching child or GetComponent is called on null.
			string[] zoneNames = System.Enum.GetNames(typeof(ZoneType));

			foreach (var zoneName in zoneNames)
			{
				_zones.Add(transform.Find(zoneName).GetComponent<RectTransform>());
			}

			_selfCanvas = GetComponent<Canvas>();
			_canvas = UIManager.Instance.CanvasRoot.GetComponentInParent<Canvas>();
			var scaler = _canvas.GetComponent<CanvasScaler>();
			_widthRef = scaler.referenceResolution.x;
			_heightRef = scaler.referenceResolution.y;

			// Example: reference height 1920 on a 1080 by 2340 screen gives a ratio of about 0.46
			// and a width of about 886 units.
			_ComputeWidthRef();
		}

		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			ForceFullScreen();

			_SetPanels();

			_LogPanel(_zone);
		}

		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
			// Undoes the front extra info and drops it, so the next queued one, if any, is the one
			// attached on the next show.
			var peekFtueExtraInfoObj = FtueExtraInfoObj;

			if (peekFtueExtraInfoObj != null)
			{
				peekFtueExtraInfoObj.MoveBack();

				_ftueExtraInfoObj.Dequeue();
			}
		}

		public void UpdateZone(Manager.FTUEViewInfos ftueViewInfos, int ftueStepIndex)
		{
			Manager.FTUEStep ftueStep = ftueViewInfos.ftuSteps[ftueStepIndex];

			_SetZone(ftueViewInfos, ftueStepIndex);

			// For these three tutorials the zone follows a coverflow row instead of the step's
			// world position. The row is found by the tutorial category ID or by any free-song
			// category.
			var isCoverFlowLimited = ftueViewInfos.id == Manager.FTUEID.CoverflowLimited;

			if (isCoverFlowLimited ||
				ftueViewInfos.id == Manager.FTUEID.FreeSongNoCoin ||
				ftueViewInfos.id == Manager.FTUEID.FreeSongRotation)
			{
				var coverFlowView = UIManager.Instance.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);
				string CatID = isCoverFlowLimited ? AppCoreDatas.Instance.FTUE_CATEGORY_ID : SongData.Instance.GetAnyFreeSongCat();
				var rowRectTransform = coverFlowView.GetRowRectTransform(CatID);
				_zone.position = rowRectTransform.position;
			}
			else
			{
				_zone.position = ftueViewInfos.GetZoneWorldPosition(ftueStepIndex);
			}

			// The step's blockTouches flag decides whether the zone itself catches touches or lets
			// them reach the UI below.
			_zone.GetComponent<Image>().raycastTarget = ftueStep.blockTouches;
			_SetPanels();
		}

		private void _SetZone(Manager.FTUEViewInfos ftueViewInfos, int ftueStepIndex)
		{
			// Only the step's zone stays active; every other zone is hidden.
			for (int i = 0; i < _zones.Count; i++)
			{
				var zone = _zones[i];
				
				zone.gameObject.SetActive(false);
			}

			Manager.FTUEStep ftueStep = ftueViewInfos.ftuSteps[ftueStepIndex];

			_zoneType = ftueStep.zoneType;
			_zone = _zones[(int) ftueStep.zoneType];
			_zone.gameObject.SetActive(true);

			_ResizeZone(ftueViewInfos, ftueStepIndex);
		}

		private void _ResizeZone(Manager.FTUEViewInfos ftueViewInfos, int ftueStepIndex) 
		{
			Manager.FTUEStep ftueStep = ftueViewInfos.ftuSteps[ftueStepIndex];

			var image = _zone.GetComponent<Image>();

			if (image == null)
			{
				Debug.LogError("FTUEBackgroundView: Zone \"" + _zone.name + "\" miss an Image component");
				return;
			}

			float top = GetTop(_zone);
			float bottom = GetBottom(_zone);
			float left = GetLeft(_zone);
			float right = GetRight(_zone);

			// The background size is the reference size less the current margins, which is the
			// zone's present size in reference units.
			var heightBackground = _heightRef - top - bottom;
			var widthBackground = _widthRef - left - right;


			if (ftueStep.refObjScale)
			{
				var refObject = Manager.GetFTUEStepRefObject(ftueViewInfos, ftueStepIndex);

				if (refObject != null)
				{
					RectTransform rectTransform;

					var isCoverFlowLimited = ftueViewInfos.id == Manager.FTUEID.CoverflowLimited;
					if (isCoverFlowLimited ||
						ftueViewInfos.id == Manager.FTUEID.FreeSongNoCoin ||
						ftueViewInfos.id == Manager.FTUEID.FreeSongRotation)
					{
						var coverFlowView = UIManager.Instance.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);
						string CatID = isCoverFlowLimited ? AppCoreDatas.Instance.FTUE_CATEGORY_ID : SongData.Instance.GetAnyFreeSongCat();
						rectTransform = coverFlowView.GetRowRectTransform(CatID);
					}
					else
					{
						rectTransform = refObject.GetComponent<RectTransform>();
					}
				

					if (rectTransform != null)
					{
						// Grows each margin by half the gap so the zone takes the scaled reference
						// size and stays centred on its old area. Example: widthBackground 1000
						// and a 400-wide target give subWidth 300, so left and right each gain
						// 300.
						float wRef = rectTransform.rect.width * ftueStep.refObjScaleVector.x;
						float hRef = rectTransform.rect.height * ftueStep.refObjScaleVector.y;
						float subWidth = (widthBackground - wRef) / 2f;
						float subHeight = (heightBackground - hRef) / 2f;
						float newTop = top + subHeight;
						float newBottom = bottom + subHeight;
						float newLeft = left + subWidth;
						float newRight = right + subWidth;

						_SetPanel(_zone, newTop, newBottom, newLeft, newRight);
					
						// Returning here skips the aspect fallback, which runs only when scaling
						// is off or no reference object or rect is found.
						return;
					}
				}
			}

			// In this case we will respect the widthRef (fullscreen x-axis) and resize _zone according to aspect ratio (without distortion)
			// So the top and bottom won't change but left and right will be bigger.

			float zoneRatio = image.sprite.rect.width / image.sprite.rect.height;
			// Example: heightBackground 800 with a 200 by 100 sprite gives a ratio of 2 and a
			// width of 1600. With widthBackground 1000 the space is -300, so both side margins
			// shrink by 300 and the zone extends past its old sides.
			float subZoneWidth = heightBackground * zoneRatio;
			float subZoneSpace = (widthBackground - subZoneWidth) / 2f;
			float newZoneTop = top;
			float newZoneBottom = bottom;
			float newZoneLeft = left + subZoneSpace;
			float newZoneRight = right + subZoneSpace;

			_SetPanel(_zone, newZoneTop, newZoneBottom, newZoneLeft, newZoneRight);
		}

		private void _SetPanels()
		{
			// The four blocks assume full-canvas stretch anchors, and each sets its far edge at
			// the reference size minus the zone margin. The top block is top units tall and the
			// bottom block is bottom units tall. The side blocks fill the band between them, so
			// only the zone is left uncovered.
			_zone = _zones[(int) _zoneType];

			float top = GetTop(_zone);
			float bottom = GetBottom(_zone);
			float left = GetLeft(_zone);
			float right = GetRight(_zone);

			_SetPanel(_blockTop, 0f, _heightRef - top, 0f, 0f);
			_SetPanel(_blockBottom, _heightRef - bottom, 0f, 0f, 0f);
			_SetPanel(_blockLeft, top, bottom, 0f, _widthRef - left);
			_SetPanel(_blockRight, top, bottom, _widthRef - right, 0f);

			AttachExtraInfo();
		}

		/// <summary>
		/// Takes inward margins from each edge, so offsetMax holds the negated top and right
		/// margins. GetTop, GetBottom, GetLeft and GetRight read them back the same way.
		/// </summary>
		private void _SetPanel(RectTransform panel, float top, float bottom, float left, float right)
		{
			panel.offsetMin = new Vector2(left, bottom);
			panel.offsetMax = new Vector2(-right, -top);
		}

		private void _ComputeWidthRef()
		{
			float deviceWidth  = Screen.width;
			float deviceHeight = Screen.height;
			
			_ratio = deviceWidth / deviceHeight;

			_widthRef = _ratio * _heightRef;
		}

		private float GetTop(RectTransform panel)
		{
			return -panel.offsetMax.y;
		}

		private float GetBottom(RectTransform panel)
		{
			return panel.offsetMin.y;
		}

		private float GetLeft(RectTransform panel)
		{
			return panel.offsetMin.x;
		}

		private float GetRight(RectTransform panel)
		{
			return -panel.offsetMax.x;
		}


		/// <summary>
		/// Parents the front extra info under the zone and sets its canvas one sorting order above
		/// this view's canvas so it draws over the blocks. The object needs its own Canvas
		/// component.
		/// </summary>
		public void AttachExtraInfo()
		{
			var ftueExtraInfo = FtueExtraInfoObj;
			if (ftueExtraInfo == null)
				return;
			
			var obj = ftueExtraInfo.gameObject;

			BasicFunc.SetParent(obj, _zone.gameObject);

			var canvas = obj.GetComponent<Canvas>();
			canvas.sortingOrder = _selfCanvas.sortingOrder + 1;

			obj.SetActive(true);
		}

		/// <summary>
		/// Logs the panel's margins, its rect size and its sprite size; the panel needs an Image
		/// with a sprite.
		/// </summary>
		private void _LogPanel(RectTransform panel)
		{
			Debug.Log(panel.name + "-> Left " + GetLeft(panel) + " Right " + GetRight(panel) + " Top " + GetTop(panel) + " Bottom " + GetBottom(panel));
			Debug.Log(panel.name + "-> w: " + panel.rect.width + " h: " + panel.rect.height );
			var image = panel.GetComponent<Image>();
			Debug.Log(panel.name + "-> w2: " + image.sprite.rect.width + " h2: " + image.sprite.rect.height );
		}
	}
}
