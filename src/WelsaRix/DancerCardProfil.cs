using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// Base of the views that show the player's dancer card; the DancerCard parts under the view
    /// load their figures each time they are shown, and the player's avatar follows the card.
    /// </summary>
    public abstract class DancerCardProfil : ControllerView
    {
        [SerializeField] protected PlayerAvatar _playerAvatar;
    }
}
