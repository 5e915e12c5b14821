/*
 * Wraps the native "videoplayer" plugin, which plays a media URL into a Unity texture and reports
 * its progress as events. Play, Pause, Stop and Seek only record what the caller wants. Each
 * frame, Update sends an Update render event and drains the plugin's event queue, which moves the
 * state machine and fires the public callbacks. It then turns any pending request into a Play,
 * Pause or Seek render event that fits the current state. Awake must create the texture before
 * Initialize passes its native pointer, and every command after that goes through
 * GL.IssuePluginEvent with the player id.
 */
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

class VideoPlayer : MonoBehaviour
{
    /// <summary>
    /// Loading lasts until LoadingFinished and Seeking until SeekFinished; Error is left only
    /// through Shutdown, which returns to Uninitialized.
    /// </summary>
    private enum PlayerState
    {
        Uninitialized,
        Loading,
        Ready,
        Playing,
        Seeking,
        Error
    }

    /// <summary>
    /// Matched against the type field that GetVideoPlayerEvent fills in; the values cross the
    /// native boundary as integers, so reordering the members changes what each one means.
    /// </summary>
    private enum VideoPlayerEventType
    {
        LoadingFinished,
        SeekFinished,
        PlaybackFinished,
        PositionUpdate,
        Error,
        BufferingStarted,
        BufferingStopped
    }

    /// <summary>
    /// Passed to GetRenderEventFunction to get the callback that GL.IssuePluginEvent runs on the
    /// render thread for the player id.
    /// </summary>
    private enum RenderEvents
    {
        Initialize,
        Shutdown,
        Update,
        Play,
        Pause,
        Seek
    }

    /// <summary>
    /// The meaning of the data fields depends on type: LoadingFinished carries width, height and
    /// duration, and PositionUpdate carries the position in data0.
    /// </summary>
    private struct VideoPlayerEvent
    {
        public VideoPlayerEventType type;
        public float data0;
        public float data1;
        public float data2;
    }

    /// <summary>
    /// Created in Awake; Initialize hands its native pointer to the plugin as the render target.
    /// </summary>
    public Texture2D texture
    {
        get;
        private set;
    }

    [DllImport("videoplayer")]
    private static extern int CreateVideoPlayer(System.IntPtr _texture, [MarshalAs(UnmanagedType.LPStr)]string _mediaPath);

    [DllImport("videoplayer")]
    private static extern System.IntPtr GetRenderEventFunction(RenderEvents _eventType);

    [DllImport("videoplayer")]
    private static extern bool GetVideoPlayerEvent(int _playerID, ref VideoPlayerEvent _event);

    [DllImport("videoplayer")]
    private static extern void SetSeekTargetPosition(int _playerID, float _position);

    public bool AutoPauseOnInterrupt = true;

    public delegate void OnLoadedMetadataHandler(int width, int height, float duration);
    public delegate void OnPositionUpdateHandler(float currentPosition);
    public delegate void OnPlaybackFinishedHandler();
    public delegate void OnBufferingStartedHandler();
    public delegate void OnBufferingStoppedHandler();
    public delegate void OnErrorHandler();

    public OnLoadedMetadataHandler OnLoadedMetadata;
    public OnBufferingStartedHandler OnBufferingStarted;
    public OnBufferingStoppedHandler OnBufferingStopped;
    public OnPositionUpdateHandler OnPositionUpdate;
    public OnPlaybackFinishedHandler OnPlaybackFinished;
    public OnErrorHandler OnError;

    /// <summary>
    /// -1 means no native player, whether before Initialize, after Shutdown or when creation fails.
    /// </summary>
    private int _player = -1;
    private PlayerState _playerState = PlayerState.Uninitialized;
    /// <summary>
    /// This flag is the caller's wish, not the actual playback state; it survives seeks, so
    /// playback resumes after SeekFinished.
    /// </summary>
    private bool _playRequested = false;
    private bool _seekRequested = false;
    private float _seekPosition = 0f;
    /// <summary>
    /// Remembers across an app pause whether playback must be restarted on resume.
    /// </summary>
    private bool _wasPlayingOnInterrupt = false;

    /// <summary>
    /// Pauses and resumes directly rather than through _playRequested, so the caller's play intent
    /// is left untouched by the interruption.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!AutoPauseOnInterrupt)
        {
            return;
        }

        if (pauseStatus)
        {
            if (_playerState == PlayerState.Playing)
            {
                _wasPlayingOnInterrupt = true;
                GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Pause), _player);
                _playerState = PlayerState.Ready;
            }
            else
            {
                _wasPlayingOnInterrupt = false;
            }
        }
        else
        {
            if (_wasPlayingOnInterrupt)
            {
                GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Play), _player);
                _playerState = PlayerState.Playing;
            }
        }
    }

    void Awake()
    {
        // A 16x16 placeholder filled with opaque black.
        texture = new Texture2D(16, 16, TextureFormat.ARGB32, false);

        var color = Enumerable.Repeat(new Color32(0, 0, 0, 255), 16 * 16).ToArray();
        texture.SetPixels32(color);
        texture.Apply();
    }

    public void Initialize(string mediaUrl)
    {
        // The texture must already exist here, so Initialize is only valid after Awake has run.
        _player = CreateVideoPlayer(texture.GetNativeTexturePtr(), mediaUrl);
        if (_player == -1)
        {
            Debug.LogError("Too many players initialized! (>= 16)");
            return;
        }

        GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Initialize), _player);
        _playerState = PlayerState.Loading;

        // Fired at once; LoadingFinished fires the matching OnBufferingStopped.
        if (OnBufferingStarted != null)
        {
            OnBufferingStarted();
        }
    }

    public void Shutdown()
    {
        // Keeps a second call, such as an explicit Shutdown followed by OnDestroy, from sending
        // another Shutdown event.
        if (_playerState == PlayerState.Uninitialized)
        {
            return;
        }

        GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Shutdown), _player);
        _player = -1;
        _playerState = PlayerState.Uninitialized;
    }

    public void Play()
    {
        _playRequested = true;
    }

    public void Pause()
    {
        _playRequested = false;
    }

    /// <summary>
    /// If Stop is called while playing, the next Update pauses, because a seek is pending, and the
    /// following Update seeks to 0.
    /// </summary>
    public void Stop()
    {
        _playRequested = false;
        Seek(0f);
    }

    /// <summary>
    /// A later call overwrites the position, so only the last Seek made before Update runs takes
    /// effect.
    /// </summary>
    public void Seek(float time)
    {
        _seekRequested = true;
        _seekPosition = time;
    }

    void Update()
    {
        if (_playerState == PlayerState.Uninitialized)
        {
            return;
        }

        GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Update), _player);

        var evt = new VideoPlayerEvent();
        // The state is checked again on every pass because a callback may call Shutdown, which
        // resets _player to -1.
        while (_playerState != PlayerState.Uninitialized && GetVideoPlayerEvent(_player, ref evt))
        {
            switch (evt.type)
            {
                case VideoPlayerEventType.LoadingFinished:
                    _playerState = PlayerState.Ready;
                    if (OnLoadedMetadata != null)
                    {
                        // Width and height arrive as floats and are truncated to integers.
                        OnLoadedMetadata((int)evt.data0, (int)evt.data1, evt.data2);
                    }
                    if (OnBufferingStopped != null)
                    {
                        OnBufferingStopped();
                    }
                    break;

                case VideoPlayerEventType.SeekFinished:
                    _playerState = PlayerState.Ready;

                    // Playback resumes here straight after a seek when play is still wanted,
                    // without waiting for the request pass below.
                    if (_playRequested)
                    {
                        GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Play), _player);
                        _playerState = PlayerState.Playing;
                    }

                    if (OnBufferingStopped != null)
                    {
                        OnBufferingStopped();
                    }
                    break;

                case VideoPlayerEventType.PlaybackFinished:
                    _playerState = PlayerState.Ready;
                    // Clearing the intent stops the Ready branch below from restarting playback
                    // that has just ended.
                    _playRequested = false;
                    if (OnPlaybackFinished != null)
                    {
                        OnPlaybackFinished();
                    }
                    break;

                case VideoPlayerEventType.PositionUpdate:
                    if (OnPositionUpdate != null)
                    {
                        OnPositionUpdate(evt.data0);
                    }
                    break;

                case VideoPlayerEventType.Error:
                    _playerState = PlayerState.Error;
                    if (OnError != null)
                    {
                        OnError();
                    }
                    break;

            }
        }

        // Requests are applied only in Ready or Playing, so they stay pending during Loading,
        // Seeking or Error. Seek(5) while playing, for example, pauses on one frame, issues the
        // seek on the next, and plays again on SeekFinished.
        switch (_playerState)
        {
            case PlayerState.Ready:
                if (_seekRequested)
                {
                    // The target must be stored before the Seek event, which acts on it.
                    SetSeekTargetPosition(_player, _seekPosition);
                    GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Seek), _player);
                    _playerState = PlayerState.Seeking;
                    _seekRequested = false;
                    _seekPosition = 0f;

                    if (OnBufferingStarted != null)
                    {
                        OnBufferingStarted();
                    }
                }
                else if (_playRequested)
                {
                    GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Play), _player);
                    _playerState = PlayerState.Playing;
                }

                break;

            case PlayerState.Playing:
                // A pending seek also pauses, because seeks are only issued from Ready.
                if (!_playRequested || _seekRequested)
                {
                    GL.IssuePluginEvent(GetRenderEventFunction(RenderEvents.Pause), _player);
                    _playerState = PlayerState.Ready;
                }
                break;

        }
    }

    void OnDestroy()
    {
        // Shutdown runs first so the plugin stops using the texture before it is destroyed.
        Shutdown();
        Destroy(texture);
    }
}
