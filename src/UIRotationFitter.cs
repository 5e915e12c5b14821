using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes this rect to the root canvas with width and height swapped, so content rotated 90 degrees
/// fills the screen. For example, a 1080x1920 canvas gives a 1920x1080 rect. It also runs in the
/// editor.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class UIRotationFitter : MonoBehaviour, ILayoutSelfController
{
  private RectTransform _canvasTransform;

  void Awake()
  {
    _GetCanvasTransform();
  }

  public void SetLayoutHorizontal()
  {
    // The canvas is looked up again on each layout pass because the hierarchy can change, for
    // example in edit mode.
    _GetCanvasTransform();
    var transform = this.transform as RectTransform;
    transform.sizeDelta = new Vector2(_canvasTransform.sizeDelta.y, _canvasTransform.sizeDelta.x);
  }

  public void SetLayoutVertical()
  {
    _GetCanvasTransform();
    var transform = this.transform as RectTransform;
    transform.sizeDelta = new Vector2(_canvasTransform.sizeDelta.y, _canvasTransform.sizeDelta.x);
  }

  void _GetCanvasTransform()
  {
    var canvases = GetComponentsInParent<Canvas>();
    // Only a canvas with no canvas above it counts as the root. If none is found, the previous
    // value is kept.
    for (int i = 0; i < canvases.Length; i++)
    {
      if (canvases[i].isRootCanvas)
      {
        _canvasTransform = canvases[i].gameObject.transform as RectTransform;
      }
    }
  }
}
