namespace WelsaRix
{
    /// <summary>
    /// The screen while the song plays (GameManager scores the moves): the song's end goes on to
    /// the recap, an aborted song back to the cover flow.
    /// </summary>
    public class DanceView : ControllerView
    {
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DanceView;
            _type = ViewType.Screen;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.SongEnd, (object obj) => UIManager.Instance.ShowView(ControllerViewID.RecapScoreView));
            _RegisterEvent(EventSignal.SongAborted, (object obj) => UIManager.Instance.ShowView(ControllerViewID.CoverFlowView));
        }
    }
}
