using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// The player's dancer card, opened from the header's dancer card button; its edit button
    /// opens EditDancerCardPopup over it.
    /// </summary>
    public class DancerCardPopupView : DancerCardProfil
    {
        [SerializeField] Button _editButton;

        // The profile figures; each loads the player's data when the card is shown.
        [SerializeField] HighScoreDancerCard _highScoreDancerCard;
        [SerializeField] AverageScoreDancerCard _averageScoreDancerCard;
        [SerializeField] BiggestGroupDancerCard _biggestGroupDancerCard;
        [SerializeField] kCalBurnedDancerCard _kCalBurnedDancerCard;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DancerCardPopup;
            _type = ViewType.Popup;
            _editButton.onClick.AddListener(() => UIManager.Instance.ShowView(ControllerViewID.EditDancerCardPopup));
        }

        protected override bool _OnBack(bool fromKey)
        {
            UIManager.Instance.HideView(this);
            return true;
        }
    }
}
