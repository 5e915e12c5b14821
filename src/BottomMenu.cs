using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

/// <summary>
/// main menu script
/// </summary>
public class BottomMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject _shop;

    [SerializeField]
    private GameObject _songSearchPage;

    [SerializeField]
    private GameObject _coverFlow;

    [SerializeField]
    GameObject promoShop;

    #region Unity lifecycle  
    /// <summary>
    /// on enable
    /// </summary>
    void OnEnable()
    {

    }
    #endregion // Unity Lifecycle 

    #region Public methods 
    /// <summary>
    /// go to the shop
    /// </summary>
    public void GoToShop()
    {
        // Does nothing if the shop is already open, so repeated taps have no effect.
        if (!_shop.activeSelf)
        {
            _shop.SetActive(true);
            HighlightBtn(_shop);
        }
    }

    /// <summary>
    ///   go to the coverflow 
    /// </summary>
    public void GoToCoverFlow()
    {
        // Returns to the cover flow only while the shop is open; otherwise it does nothing.
        if (_shop.activeSelf)
        {
            _coverFlow.SetActive(true);
            _shop.SetActive(false);
            HighlightBtn(_coverFlow);

        }
    }
    #endregion // Public Methods 

    #region Private methods 

    void HighlightBtn(GameObject btnFocused)
    {
    }
    #endregion // Private methods
    /// <summary>
    /// on search btn clicked
    /// </summary>
    public void Search()
    {
        // Hides this menu while the search page is shown; something else must turn it back on.
        _songSearchPage.SetActive(true);
        gameObject.SetActive(false);
    }

}
