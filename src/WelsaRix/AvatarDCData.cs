using UnityEngine.Events;

namespace WelsaRix
{
    /// <summary>One avatar of the dancer card grid and what a click on it does.</summary>
    public class AvatarDCData
    {
        public int ID;
        public UnityAction<int> callbackClicked;
    }
}
