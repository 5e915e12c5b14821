namespace WelsaRix
{
    /// <summary>
    /// Base of the views that show the player's dancer card; the DancerCard parts under the view
    /// load their figures each time they are shown.
    /// </summary>
    public abstract class DancerCardProfil : ControllerView
    {
    }
}
