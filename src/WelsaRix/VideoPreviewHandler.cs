/*
 * Plays a preview video either in an inline RawImage or in a shared full-screen container found by
 * the FullScreenVideoTag tag, fading between a loading cover and the video. On enable it resets
 * the alphas, hooks the VideoPlayer started and loopPointReached events, and registers for
 * VideoPreviewPlay, whose payload sets the URL and starts playback. The started callback fades the
 * video in once the player is prepared. LaunchVideo picks inline or full screen, and the
 * container's button toggles between the two. Playback end, disabling or an app pause stop the
 * player, release the render texture and report the preview stop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace WelsaRix
{
  using VideoPlayer = UnityEngine.Video.VideoPlayer;

  [RequireComponent(typeof(VideoPlayer))]
  public class VideoPreviewHandler : MonoBehaviour
  {
    VideoPlayer _videoPlayer;

    [Header("Video handling")]
    [SerializeField] RenderTexture _renderTexture;

    [Header("Textures raw images")]
    [SerializeField] RawImage _textureVideo;
    GameObject _containerFullScreen;
    RawImage _textureFullScreenVideo;
    Button _fullscreenBtnOnTexture;

    CanvasGroup _videoFullScreenLoad;
    RectTransform _fullScreenRotate;

    [Header("Loading")]
    [SerializeField] GameObject _loadingFeedback;

    [SerializeField] private LeanTweenType _tweenType;
    [Header("Tween fade")]
    [SerializeField] float _tweenDuration = 0.2f;


    CanvasGroup _alphaVideo;
    CanvasGroup _alphaVideoFullScreen;

    bool _fullScreen = false;
    bool _isPlaying = false;
    /// <summary>
    /// Last orientation seen while in full screen; the rotation is applied only when this changes.
    /// </summary>
    DeviceOrientation _deviceRotation;
    bool _isLoaded = false;
    Texture _textureStoredCover = null;
    /// <summary>
    /// Set only by LaunchVideo, sent with the preview stop, and reset on disable after that stop.
    /// </summary>
    bool _trackingHasFullScreen = false;
    /// <summary>
    /// Holds one LeanTween id per CanvasGroup, so a new fade on a group can cancel the one still
    /// running.
    /// </summary>
    Dictionary<CanvasGroup, int> _fadeTweens = new Dictionary<CanvasGroup, int>();

    public bool IsPlaying { get { return _isPlaying; } }
    public bool IsFullScreen { get { return _fullScreen; } }

    public Texture TextureStoredCover
    {
      get { return _textureStoredCover; }
      set { _textureStoredCover = value; }
    }

    void Awake()
    {
      // Needs an object tagged FullScreenVideoTag that carries ContainerFullScreenVideo; its first
      // child is the container switched on and off.
      GameObject FullScreenObj = GameObject.FindGameObjectWithTag("FullScreenVideoTag");

      _containerFullScreen = FullScreenObj.transform.GetChild(0).gameObject;
      ContainerFullScreenVideo containerFullScreenVideo = FullScreenObj.GetComponent<ContainerFullScreenVideo>();
      _textureFullScreenVideo = containerFullScreenVideo.textureFullScreenVideo;
      _fullscreenBtnOnTexture = containerFullScreenVideo.fullscreenBtnOnTexture;
      _videoFullScreenLoad = containerFullScreenVideo.loadCoverAlpha;
      _fullScreenRotate = containerFullScreenVideo.fullScreenRotate;
      _alphaVideo = _textureVideo.GetComponent<CanvasGroup>();
      _alphaVideoFullScreen = _textureFullScreenVideo.GetComponent<CanvasGroup>();

      // The shared full-screen button flips the mode, updates the display and plays the matching
      // enter or exit sound.
      _fullscreenBtnOnTexture.onClick.AddListener(() =>
      {
        _fullScreen = !_fullScreen;
        _FullScreenDisplay();

        AudioManagerScript.Instance.Play(_fullScreen ? SoundIDEnum.VideoFullScreen : SoundIDEnum.VideoQuitFullscreen);
      });
      _videoPlayer = GetComponent<VideoPlayer>();
    }

    private void Start()
    {
      _videoPlayer.targetTexture.Release();
    }

    private void OnEnable()
    {
      _textureVideo.gameObject.SetActive(true);
      // Both video images start transparent and fade in only once a prepared player starts.
      _alphaVideo.alpha = 0;
      _alphaVideoFullScreen.alpha = 0;
      _isLoaded = false;
      _videoPlayer.started += Play;
      _videoPlayer.loopPointReached += _OnPlaybackFinished;
      EventManager.Instance.RegisterEvent(this, EventSignal.VideoPreviewPlay, _LoadVideo);
      DNAManager.Instance.SendPreviewStart();
      _loadingFeedback.SetActive(false);
    }

    private void OnDisable()
    {
      _videoPlayer.started -= Play;
      _videoPlayer.loopPointReached -= _OnPlaybackFinished;
      // Stop sends the preview stop with _trackingHasFullScreen, so that flag is reset only after
      // it.
      Stop();
      EventManager.Instance.UnregisterEvent(this);
      _trackingHasFullScreen = false;
      _loadingFeedback.SetActive(false);
    }

    void Update()
    {
      _isPlaying = _videoPlayer.isPlaying;
      _HandleRotFullScreen();
    }

    public void LaunchVideo(bool fullscreen)
    {
      _fullScreen = fullscreen;
      _trackingHasFullScreen = _fullScreen;

      // While the player is not prepared, the loading cover fades in and the inline image fades
      // out; Play reverses this once the started event sees a prepared player.
      _loadingFeedback.SetActive(!_videoPlayer.isPrepared);

      if (!_videoPlayer.isPrepared)
      {
        _FadeInOutAlpha(_videoFullScreenLoad, 1);
        _FadeInOutAlpha(_alphaVideo, 0);
      }

      _videoFullScreenLoad.GetComponent<RawImage>().texture = _textureStoredCover;
      _containerFullScreen.SetActive(fullscreen);
      _textureVideo.gameObject.SetActive(!fullscreen);

      _FullScreenDisplay();

    }

    private void _FullScreenDisplay()
    {
      _containerFullScreen.SetActive(_fullScreen);

      // Leaving full screen fades the inline video back only if the player is prepared; otherwise
      // the loading cover stays in front.
      if (_fullScreen)
      {
        _FadeInOutAlpha(_alphaVideoFullScreen, 1);
      }
      else
      {
        _FadeInOutAlpha(_alphaVideoFullScreen, 0);
        if (_videoPlayer.isPrepared)
        {
          _FadeInOutAlpha(_alphaVideo, 1);
        }
      }
    }

    private void _HandleRotFullScreen()
    {
      if (!_fullScreen)
      {
        return;
      }

      DeviceOrientation device = Input.deviceOrientation;
      // LandscapeLeft sets z to -90 and LandscapeRight to 90, while any other orientation keeps
      // the current rotation.
      if (device != _deviceRotation)
      {
        Quaternion rot = _fullScreenRotate.transform.rotation;

        if (device == DeviceOrientation.LandscapeLeft)
        {
          rot = Quaternion.Euler(rot.eulerAngles.x, rot.eulerAngles.y, -90);
        }

        if (device == DeviceOrientation.LandscapeRight)
        {
          rot = Quaternion.Euler(rot.eulerAngles.x, rot.eulerAngles.y, 90);
        }

        _fullScreenRotate.transform.rotation = rot;

      }

      // Because this only runs in full screen, the stored orientation can be stale on entry, so
      // the first full-screen frame applies any difference.
      _deviceRotation = device;
    }

    private void _LoadVideo(object obj)
    {
      // The payload must be a PreviewVideo; a different type throws on this cast.
      var videoObj = (PreviewVideo)obj;
      _FillURLVideoPlay(videoObj.url);

    }

    private void _FillURLVideoPlay(string videoURL)
    {
      // A null or empty URL is ignored, and the player keeps its previous state.
      if (!string.IsNullOrEmpty(videoURL))
      {
        _videoPlayer.url = videoURL;
        _videoPlayer.Play();

        _FullScreenDisplay();

      }
    }

    public void Play(VideoPlayer source)
    {
      if (_videoPlayer == null)
      {
        return;
      }
      // Nothing changes unless the player is prepared, so the loading cover stays up until then.
      if (_videoPlayer.isPrepared)
      {
        _isPlaying = true;
        _isLoaded = true;
        _loadingFeedback.SetActive(false);
        _FadeInOutAlpha(_videoFullScreenLoad, 0);
        _FadeInOutAlpha(_alphaVideo, 1);
      }
    }

    /// <summary>
    /// When playback ends, this object disables itself. OnDisable then unhooks the events and calls
    /// Stop, which sends the preview stop once.
    /// </summary>
    void _OnPlaybackFinished(VideoPlayer source)
    {
      _isLoaded = false;
      if (_fullScreen)
      {
        _containerFullScreen.SetActive(false);
        _textureFullScreenVideo.GetComponent<CanvasGroup>().alpha = 0;
      }

      // The stop type is recorded before deactivation, which runs OnDisable and therefore Stop.
      DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.EndOfVideo;
      gameObject.SetActive(false);
    }

    public void Stop()
    {
      if (_videoPlayer == null)
      {
        return;
      }

      _isPlaying = false;
      _isLoaded = false;
      _videoPlayer.Stop();
      _videoPlayer.targetTexture.Release();
      _textureVideo.gameObject.SetActive(false);
      DNAManager.Instance.SendPreviewStop(_trackingHasFullScreen);
    }

    void OnApplicationPause(bool pause)
    {
      if (pause)
      {
        // A pause leaves full screen and stops playback; resuming does nothing, so the preview has
        // to be launched again.
        _fullScreen = false;
        _FullScreenDisplay();
        Stop();
      }
    }

    /// <summary>
    /// A target of 1 activates the object before the fade starts. A target of 0 deactivates it only
    /// after the tween completes, so the fade out stays visible. A new fade of the same group cancels
    /// the one running, so an earlier fade out does not hide it.
    /// </summary>
    void _FadeInOutAlpha(CanvasGroup canvasFade, int targetAlpha)
    {
      if (targetAlpha == 1)
        canvasFade.gameObject.SetActive(true);


      int fadeTween;
      if (_fadeTweens.TryGetValue(canvasFade, out fadeTween))
        LeanTween.cancel(fadeTween);

      // The tween runs from the current alpha, so after a cancel the new fade starts where the old
      // one stopped. For example, it goes from 0.4 to 1 over _tweenDuration (0.2 s by default).
      _fadeTweens[canvasFade] = LeanTween.value(this.gameObject, val =>
      {
        canvasFade.alpha = val;
      }, canvasFade.alpha, targetAlpha, _tweenDuration)
      .setEase(_tweenType)
      .setOnComplete(() =>
      {
        if (targetAlpha == 0)
        {
          canvasFade.gameObject.SetActive(false);
        }
      }).uniqueId;
    }
  }
}
