using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>A skewed coloured band behind the recap rank; its colour is the player's.</summary>
    public class SkewedRectangle : Graphic
    {
    }
}
