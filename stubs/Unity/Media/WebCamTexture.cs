// Stand-in for UnityEngine.WebCamTexture and WebCamDevice: a camera whose frame is the PNG named by UNITY_WEBCAM_IMAGE (or WebCamTexture.ImagePath); no image, no device.
// As in Unity, a started camera reports a 16x16 placeholder until its first frame arrives, on the next engine frame.
using System;
using System.IO;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
        public string name { get; }
        public bool isFrontFacing { get; }
    }

    public class WebCamTexture : Texture
    {
        public const string DeviceName = "Camera";
        private static string _imagePath;
        private static bool _imagePathSet;

        private int _width = 16, _height = 16;
        private Color32[] _pixels = new Color32[16 * 16];
        private string _loadedPath;
        private DateTime _loadedStamp;
        private int _playFrame;

        static WebCamTexture() => Engine.Resetting += () => { _imagePath = null; _imagePathSet = false; };

        /// <summary>The image file the camera sees (default: env UNITY_WEBCAM_IMAGE). Read again whenever it changes.</summary>
        public static string ImagePath
        {
            get => _imagePathSet ? _imagePath : Environment.GetEnvironmentVariable("UNITY_WEBCAM_IMAGE");
            set { _imagePath = value; _imagePathSet = true; }
        }

        public static WebCamDevice[] devices =>
            !string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath)
                ? new[] { new WebCamDevice(DeviceName, false) }
                : Array.Empty<WebCamDevice>();

        public WebCamTexture() : this(null, 0, 0) { }
        public WebCamTexture(string deviceName) : this(deviceName, 0, 0) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this(null, requestedWidth, requestedHeight) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS = 0)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
        }

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;

        public override int width { get { Refresh(); return _width; } }
        public override int height { get { Refresh(); return _height; } }

        public void Play()
        {
            var available = devices;
            if (available.Length == 0 || (!string.IsNullOrEmpty(deviceName) && deviceName != available[0].name))
            {
                Debug.LogError("Cannot start the web camera: no device named '" + (deviceName ?? "") + "'.");
                return;
            }
            isPlaying = true;
            _playFrame = Time.frameCount;
        }

        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;

        /// <summary>The current frame, bottom row first, as Unity gives it.</summary>
        public Color32[] GetPixels32()
        {
            Refresh();
            return (Color32[])_pixels.Clone();
        }

        // While playing, the frame is the image file as it is now; a stopped camera keeps its last frame.
        private void Refresh()
        {
            if (!isPlaying || Time.frameCount <= _playFrame) return;
            var path = ImagePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            var stamp = File.GetLastWriteTimeUtc(path);
            if (path == _loadedPath && stamp == _loadedStamp) return;
            if (!ImageDecoder.TryDecode(File.ReadAllBytes(path), out var w, out var h, out var pixels)) return;
            _width = w;
            _height = h;
            _pixels = pixels;
            _loadedPath = path;
            _loadedStamp = stamp;
        }
    }
}
