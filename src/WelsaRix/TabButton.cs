/*
 * Holds a tab's localized label and the Toggle that shows it; Destroy removes every listener from
 * that toggle's value change.
 */
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
  [RequireComponent(typeof(Toggle))]
  public class TabButton : MonoBehaviour
  {

    #region Inspector
    [Header("View")]
    [SerializeField] private LocalizedText _tabNameText;
    [SerializeField] public Toggle _buttonShowTab;
    #endregion

    #region private members

    private int _tabIndex;
    private UnityAction<int, bool> _callbackClick;
    #endregion

    private void _HandleUI()
    {

    }

    private void Destroy()
    {
      _buttonShowTab.onValueChanged.RemoveAllListeners();
    }
  }
}
