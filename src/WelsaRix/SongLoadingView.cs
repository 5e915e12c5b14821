/*
 * Loading screen that waits for a SongStart before the game begins. Each show registers for the
 * SongStart event and creates a loadSong promise through AppCoreManager, and a failed promise
 * returns to the cover flow view. A SongStart arriving by event, or already stored in
 * AppCoreDatas, resolves the promise, which starts the game and shows the dance view.
 */
using System.Collections;
using uPromise;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
  public class SongLoadingView : ControllerView
  {

    #region private members

    private Deferred _loadSong;

    #endregion

    #region Rendering

    protected override void _OnInitialize()
    {
      _id = WelsaRix.ControllerViewID.SongLoadingView;
      _type = WelsaRix.ControllerView.ViewType.Screen;
    }

    protected override void _OnPreShow(WelsaRix.ControllerView contrViewToHide)
    {
      _RegisterEvent(EventSignal.SongStart, _SongStart);
      _loadSong = AppCoreManager.Instance.CreatePromise(20, "loadSong");
      _loadSong.Promise
         .Fail(() =>
           {
             UIManager.Instance.ShowView(WelsaRix.ControllerViewID.CoverFlowView);
           });

    }

    protected override IEnumerator _OnIdle()
    {
      // After one frame end, picks up a SongStart stored before the event was registered, so one
      // that arrived earlier still starts the game.
      yield return new WaitForEndOfFrame();
      var songStart = AppCoreDatas.Instance.SongStartValue;
      if (songStart != null)
      {
        _SongStart(songStart);
      }
    }

    protected override void _OnPreHide(WelsaRix.ControllerView contrViewToShow)
    {
      AppCoreManager.Instance.RemovePromiseTimeout(_loadSong);
    }


    protected override bool _OnBack(bool fromKey)
    {
      // nothing to do
      return true;
    }

    #endregion

    #region other methods

    private void _SongStart(object obj)
    {
      var songStart = obj as SongStart;
      AppCoreManager.Instance.ResolvePromise(_loadSong, "loadSong", () =>
      {
        // Clearing the stored value keeps a later _OnIdle from starting the same song again.
        AppCoreDatas.Instance.SongStartValue = null;
        GameManager.Instance.GameStart(songStart);
        UIManager.Instance.ShowView(WelsaRix.ControllerViewID.DanceView);
      });

    }

    #endregion
  }
}
