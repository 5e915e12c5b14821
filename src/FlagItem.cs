/*
 * A scroller cell that shows one flag texture and, when its button is clicked, passes the flag's
 * name to the callback given to Initialize.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class FlagItem : EnhancedScrollerCellView
{
    [SerializeField]
    private RawImage _flagImage;

    private Button _flagButton;

    private string _flagName;
    private UnityAction<string> _callbackClick;

    #region UNITY FUNCTIONS

    void Start()
    {
        _flagButton = (Button)GetComponent(typeof(Button));
        _flagButton.onClick.AddListener(() =>
        {
            // The name and callback are read at click time, so a later Initialize call changes
            // what a click reports.
            _callbackClick(_flagName);
        });
    }

    #endregion UNITY FUNCTIONS

    #region Data Initialization

    public void Initialize(FlagDCData flagDCData)
    {
        // Null data hides the cell, which is how a partly filled grid row shows its empty slots.
        gameObject.SetActive(flagDCData != null);
        if (flagDCData != null)
        {
            _flagImage.texture = flagDCData.flagTexture;
            _flagName = flagDCData.name;
            name = _flagName;
            _callbackClick = flagDCData.callbackClicked;
        }
    }

    #endregion Data Initialization
}
