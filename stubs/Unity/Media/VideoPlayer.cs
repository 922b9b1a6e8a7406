// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip, VideoSource): a clip of a fixed number of frames that advances while playing; nothing is decoded.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        public ulong frameCount = VideoPlayer.DefaultFrameCount;
        public double frameRate = VideoPlayer.DefaultFrameRate;
        public uint width = VideoPlayer.DefaultWidth;
        public uint height = VideoPlayer.DefaultHeight;
        public double length => frameRate > 0 ? frameCount / frameRate : 0;
    }

    public sealed class VideoPlayer : Behaviour
    {
        /// <summary>What a URL clip holds (the stand-in does not fetch it).</summary>
        public static ulong DefaultFrameCount = 300;
        public static float DefaultFrameRate = 30f;
        public static uint DefaultWidth = 1920;
        public static uint DefaultHeight = 1080;

        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;

        private string _url = "";
        private VideoClip _clip;
        private bool _prepared, _preparing, _playing;
        private int _prepareToken;
        private int _startFrame = -1;
        private double _time;
        private ulong _frameCount;
        private float _frameRate;
        private uint _width, _height;

        public bool playOnAwake = true;
        public bool isLooping;
        public float playbackSpeed = 1f;
        public VideoSource source = VideoSource.VideoClip;

        public string url
        {
            get => _url;
            set
            {
                if (value == _url && source == VideoSource.Url) return;
                _url = value ?? "";
                source = VideoSource.Url;
                SourceChanged();
            }
        }

        public VideoClip clip
        {
            get => _clip;
            set
            {
                if (value == _clip && source == VideoSource.VideoClip) return;
                _clip = value;
                source = VideoSource.VideoClip;
                SourceChanged();
            }
        }

        public bool isPrepared => _prepared;
        /// <summary>True from Play until Pause, Stop or the end of a clip that does not loop (also while it is still preparing).</summary>
        public bool isPlaying => _playing;
        public bool isPaused => _prepared && !_playing;
        public ulong frameCount => _prepared ? _frameCount : 0;
        public float frameRate => _prepared ? _frameRate : 0f;
        public uint width => _prepared ? _width : 0;
        public uint height => _prepared ? _height : 0;
        public double length => _prepared && _frameRate > 0 ? _frameCount / (double)_frameRate : 0;

        /// <summary>Index of the frame shown; -1 before the clip is prepared. Setting it seeks.</summary>
        public long frame
        {
            get => _prepared ? Math.Min((long)Math.Floor(_time * _frameRate + 1e-6), (long)_frameCount - 1) : -1;
            // Setting frame or time moves the clock at once, whereas Unity's VideoPlayer seeks
            // asynchronously and raises seekCompleted when the seek is done, an event this stub
            // does not have.
            set => _time = Math.Max(0, value) / (double)(_prepared ? _frameRate : DefaultFrameRate);
        }

        public double time
        {
            get => _time;
            set => _time = Math.Max(0, value);
        }

        private bool HasSource => source == VideoSource.Url ? !string.IsNullOrEmpty(_url) : _clip != null;

        // Unity starts a player set to play on awake when it is enabled, and again when given a new source.
        private void OnEnable()
        {
            if (playOnAwake && HasSource && !_playing) Play();
        }

        private void SourceChanged()
        {
            _prepared = _preparing = _playing = false;
            _prepareToken++;
            _time = 0;
            if (playOnAwake && HasSource && isActiveAndEnabled) Play();
        }

        /// <summary>Completes on the next frame and raises prepareCompleted.</summary>
        public void Prepare()
        {
            if (!HasSource || _preparing) return;
            _preparing = true;
            // Preparation here always succeeds one frame later, whereas Unity's takes as long as
            // loading needs and can raise errorReceived instead.
            int token = ++_prepareToken;
            Engine.NextFrame(() =>
            {
                if (!this || token != _prepareToken) return;
                _preparing = false;
                _prepared = true;
                if (source == VideoSource.VideoClip)
                {
                    _frameCount = _clip.frameCount; _frameRate = (float)_clip.frameRate; _width = _clip.width; _height = _clip.height;
                }
                else
                {
                    _frameCount = DefaultFrameCount; _frameRate = DefaultFrameRate; _width = DefaultWidth; _height = DefaultHeight;
                }
                prepareCompleted?.Invoke(this);
                if (_playing) Begin();
            });
        }

        public void Play()
        {
            if (!HasSource)
            {
                Debug.LogWarning("VideoPlayer cannot play: no source.");
                return;
            }
            if (_playing) return;
            _playing = true;
            if (_prepared) Begin();
            else Prepare();
        }

        public void Pause() => _playing = false;

        public void Stop()
        {
            _playing = _prepared = _preparing = false;
            _prepareToken++;
            _time = 0;
        }

        private void Begin()
        {
            _startFrame = Time.frameCount;
            started?.Invoke(this);
        }

        protected internal override void EngineUpdate()
        {
            if (!_prepared || !_playing || _startFrame == Time.frameCount) return;
            _time += Time.deltaTime * playbackSpeed;
            double end = length;
            if (_time < end) return;
            if (isLooping) _time = end > 0 ? _time % end : 0;
            else
            {
                _time = end;
                _playing = false;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
