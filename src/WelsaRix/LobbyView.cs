namespace WelsaRix
{
    /// <summary>
    /// The screen of a song chosen in the room (songSelected): the song card chooses the coach and
    /// launches. The song starting goes on to the dance; the song deselected goes back to the
    /// screen the lobby was opened from.
    /// </summary>
    public class LobbyView : ControllerView
    {
        readonly ControllerViewID[] _modules = { ControllerViewID.HeaderView, ControllerViewID.MonetizationView, ControllerViewID.SongCardView };

        public ControllerViewID PreviousControllerViewIDShowed { get; set; }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.LobbyView;
            _type = ViewType.Screen;
            PreviousControllerViewIDShowed = ControllerViewID.CoverFlowView;
        }

        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.UnShowLobby, _UnShowLobby);
            _RegisterEvent(EventSignal.SongStart, _SongStart);
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            UIManager uim = UIManager.Instance;
            foreach (ControllerViewID module in _modules)
            {
                uim.HideView(module, contrViewToShow);
            }
        }

        void _UnShowLobby(object obj)
        {
            UIManager.Instance.ShowView(PreviousControllerViewIDShowed);
        }

        void _SongStart(object obj)
        {
            GameManager.Instance.GameStart((SongStart)obj);
            UIManager uim = UIManager.Instance;
            uim.ShowView(ControllerViewID.DanceView);
            uim.HideView(ControllerViewID.LoadingView);
        }
    }
}
