namespace WelsaRix
{
    /// <summary>
    /// The screen while the song plays (GameManager scores the moves): the song's end goes on to
    /// the recap, an aborted song back to the cover flow.
    /// </summary>
    public class DanceView : ControllerView
    {
        // The header stays over the dance: its back button asks whether to stop the song or leave the room.
        private readonly ControllerViewID[] _modules = { ControllerViewID.HeaderView };

        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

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
