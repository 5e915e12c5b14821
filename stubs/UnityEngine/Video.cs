// Stand-in for the Unity engine's video player (not the engine itself): no decoding and no frames; it raises the events the scripts wait for.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length;
    }

    /// <summary>
    /// Prepare answers prepareCompleted on the next frame; Play prepares if needed, then sets
    /// isPlaying and raises started; loopPointReached comes after the clip's length when a clip
    /// says it, and never for a URL (its length is not known without decoding).
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public string url = string.Empty;
        public VideoClip clip;
        public bool isLooping;
        // A blank render target, as the scene would give one.
        public RenderTexture targetTexture = new RenderTexture(1280, 720, 0);

        bool _preparing;
        bool _paused;
        float _startedAt;
        double _time;
        int _run;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public double length
        {
            get { return clip != null ? clip.length : 0.0; }
        }

        public double time
        {
            get { return isPlaying ? _time + (Time.time - _startedAt) : _time; }
        }

        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            int run = _run;
            EngineLoop.Post(() =>
            {
                if (run != _run || !this) return;
                _preparing = false;
                if (clip == null && string.IsNullOrEmpty(url))
                {
                    if (errorReceived != null) errorReceived(this, "No video to prepare");
                    return;
                }
                isPrepared = true;
                if (prepareCompleted != null) prepareCompleted(this);
            });
        }

        public void Play()
        {
            if (isPlaying) return;
            if (_paused)
            {
                _paused = false;
                Begin();
                return;
            }
            if (!isPrepared)
            {
                EventHandler onPrepared = null;
                onPrepared = p =>
                {
                    prepareCompleted -= onPrepared;
                    Begin();
                    if (started != null) started(this);
                };
                prepareCompleted += onPrepared;
                Prepare();
                return;
            }
            Begin();
            EngineLoop.Post(() => { if (isPlaying && started != null) started(this); });
        }

        void Begin()
        {
            isPlaying = true;
            _startedAt = Time.time;
            int run = ++_run;
            if (length > 0.0) EngineLoop.Post(() => Tick(run));
        }

        // Once a frame while playing: the end of the clip raises loopPointReached.
        void Tick(int run)
        {
            if (run != _run || !isPlaying || !this) return;
            if (time < length)
            {
                EngineLoop.Post(() => Tick(run));
                return;
            }
            if (isLooping)
            {
                _time = 0.0;
                _startedAt = Time.time;
                EngineLoop.Post(() => Tick(run));
            }
            else
            {
                _time = length;
                isPlaying = false;
            }
            if (loopPointReached != null) loopPointReached(this);
        }

        public void Pause()
        {
            if (!isPlaying) return;
            _time = time;
            isPlaying = false;
            _paused = true;
            _run++;
        }

        public void Stop()
        {
            _run++;
            isPlaying = false;
            isPrepared = false;
            _preparing = false;
            _paused = false;
            _time = 0.0;
        }
    }
}
