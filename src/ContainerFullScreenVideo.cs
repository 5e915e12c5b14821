/*
 * Each frame, stretches the full-screen video container between the top and bottom spacer heights
 * from UIManager. It also gives the rotated element the container's width and height swapped, so
 * it fills the area once VideoPreviewHandler turns it by 90 degrees.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContainerFullScreenVideo : MonoBehaviour
{
  [Header("Textures raw images")]
  [SerializeField] public RawImage textureFullScreenVideo;

  [Header("Video full screen alpha")]
  [SerializeField] public CanvasGroup loadCoverAlpha;
  [Header("Rotation full screen elem")]
  [SerializeField] public RectTransform fullScreenRotate;
  [SerializeField] public Button fullscreenBtnOnTexture;

  [Header("Rect container video")]
  [SerializeField] public RectTransform _containerFullScreenVideo;

  RectTransform _containerRect;

  void Awake()
  {
    _containerRect = GetComponent<RectTransform>();
  }

  private void Update()
  {

    _SetBackgroundSize();

    if (_containerRect != null)
    {
      // Returns early only when width and height are both zero; a zero width with a nonzero height
      // still resizes.
      if (_containerRect.rect.width == 0)
      {
        if (_containerRect.rect.height == 0)
        {
          return;
        }
      }
    }

    fullScreenRotate.sizeDelta = new Vector2(_containerRect.rect.height, _containerRect.rect.width);
  }




  void _SetBackgroundSize()
  {
    WelsaRix.UIManager uiManager = WelsaRix.UIManager.Instance;
    // The offsets stay unchanged unless both spacer heights are positive.
    if (uiManager.TopSpacerH <= 0 || uiManager.BottomSpacerH <= 0)
    {
      return;
    }

    _containerFullScreenVideo.offsetMax = new Vector2(0, uiManager.TopSpacerH);
    _containerFullScreenVideo.offsetMin = new Vector2(0, -uiManager.BottomSpacerH);
  }
}
