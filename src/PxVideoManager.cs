/*
 * Drives video playback controls. A press or drag on the progress bar seeks, a click elsewhere
 * toggles play, the HD toggle swaps the URL between _sd and _hd files and re-prepares the clip,
 * and the speed button cycles through three rates. Loading() records the current frame and shows
 * the overlay; Update polls CheckBeforeStopLoading until the frame differs. StopLoading then
 * resizes the video to the canvas and restores the play or pause state saved in
 * _wasPlayingBeforeOperation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

public class PxVideoManager : MonoBehaviour,
                              IPointerDownHandler, IDragHandler
{
    public GameObject hdButton;
    public GameObject playPauseButton;
    public GameObject isPausedElement;
    public GameObject speedButton;
    public VideoPlayer player;
    public Transform player2;
    public Transform canvas;

    public Image progress;

    /// <summary>
    /// True from Loading() until the Update poll sees the frame move away from _afterSkipTime.
    /// </summary>
    private bool _isLoading;
    private bool _isHd;
    /// <summary>
    /// Frame recorded before a seek or HD switch; it serves both to detect that playback has moved
    /// and as the frame to return to after re-preparing.
    /// </summary>
    private long _afterSkipTime;
    private int _currentSpeedIndex;

    // Animator parameter hashes
    private int _hdStateParaHash;
    private int _hdCheckStateParaHash;
    private int _hdTextStateParaHash;
    private Animator _hdAnimator;
    private Animator _hdCheckAnimator;
    private Animator _hdTextAnimator;

    /// <summary>
    /// Parallel to _speedLabels: index i of both arrays must describe the same speed.
    /// </summary>
    private readonly float[] _playbackSpeeds = { 1.0f, 0.75f, 1.5f };
    private readonly string[] _speedLabels = { "x1", "x0.75", "x1.5" };

    /// <summary>Remember the player state before performing skip/HD operations.</summary>
    private bool _wasPlayingBeforeOperation = true;

    private string VideoExtension => ".mp4";

    void Start()
    {
        // Entering the loading state at startup keeps the overlay up until the first frame change;
        // _wasPlayingBeforeOperation starts true, so playback then begins.
        Loading();
        _hdStateParaHash = Animator.StringToHash("HdBtnState");
        _hdCheckStateParaHash = Animator.StringToHash("HdCheckState");
        _hdTextStateParaHash = Animator.StringToHash("HdTextState");
        _hdAnimator = hdButton.GetComponent<Animator>();
        _hdCheckAnimator = hdButton.transform.Find("Check").GetComponent<Animator>();
        _hdTextAnimator = hdButton.transform.Find("Text").GetComponent<Animator>();
        _hdAnimator.SetBool(_hdStateParaHash, false);
        _hdCheckAnimator.SetBool(_hdCheckStateParaHash, false);
        _hdTextAnimator.SetBool(_hdTextStateParaHash, false);

        // _currentSpeedIndex starts at 0, so playback begins at 1.0 and the button shows x1.
        player.playbackSpeed = _playbackSpeeds[_currentSpeedIndex];
        UpdateSpeedButtonText();
    }

    void Update()
    {
        CheckBeforeStopLoading();
        if (Input.GetKeyDown(KeyCode.Space)) TogglePlayPause();
        // Guarded because frameCount is 0 before the clip is prepared; e.g. frame 150 of 600 fills
        // the bar to 0.25.
        if (player.frameCount > 0)
        {
            progress.fillAmount = player.frame /
                                   (float)player.frameCount;
        }
    }

    // --------------------------------------------------------------------- input + skip

    public void OnDrag(PointerEventData eventData) => TrySkip(eventData);
    public void OnPointerDown(PointerEventData eventData) => TrySkip(eventData);

    private void TrySkip(PointerEventData eventData)
    {
        // A null camera is the value Unity expects for screen-space overlay canvases.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                progress.rectTransform, eventData.position,
                null, out Vector2 localPoint))
        {
            if (progress.rectTransform.rect.Contains(localPoint))
            {
                // ----- Skip inside the progress bar -----
                float pct = Mathf.InverseLerp(
                                progress.rectTransform.rect.xMin,
                                progress.rectTransform.rect.xMax,
                                localPoint.x);
                // InverseLerp maps the pointer to 0..1 across the bar, e.g. with xMin -200, xMax
                // 200 and x 100 it gives 0.75.
                SkipToPercent(pct);
                return;
            }
        }

        // ----- Click outside the progress bar (a drag outside it does nothing) -----
        if (!eventData.dragging) TogglePlayPause();
    }

    /// <summary>Convenience API: skip programmatically (remembers paused state).</summary>
    private void SkipToPercent(float pct)
    {
        _wasPlayingBeforeOperation = player.isPlaying;
        // Loading records the frame before the seek, so the overlay closes once the player reports
        // a different frame.
        Loading();
        // Truncated to a whole frame: 600 frames at 0.75 gives frame 450.
        float frame = player.frameCount * pct;
        player.frame = (long)frame;
    }

    public void TogglePlayPause()
    {
        if (player == null) return;

        // Child 0 is shown while paused and child 1 while playing; isPausedElement is visible only
        // while paused.
        if (player.isPlaying)
        {
            player.Pause();
            playPauseButton.transform.GetChild(0).gameObject.SetActive(true);
            playPauseButton.transform.GetChild(1).gameObject.SetActive(false);
            isPausedElement.SetActive(true);
        }
        else
        {
            player.Play();
            playPauseButton.transform.GetChild(0).gameObject.SetActive(false);
            playPauseButton.transform.GetChild(1).gameObject.SetActive(true);
            isPausedElement.SetActive(false);
        }
    }

    public void ToggleHd()
    {
        // remember state so that other actions can restore it
        _wasPlayingBeforeOperation = player.isPlaying;
        _hdAnimator.SetBool(_hdStateParaHash, !_isHd);
        _hdCheckAnimator.SetBool(_hdCheckStateParaHash, !_isHd);
        _hdTextAnimator.SetBool(_hdTextStateParaHash, !_isHd);

        // The animators received the new value first; from here on _isHd means the requested
        // quality.
        _isHd = !_isHd;
        var url = player.url;
        player.Pause();
        // Stored so OnPrepareCompleted can return to this frame after the new URL loads.
        _afterSkipTime = player.frame;
        string loadingText = LocalizationHelper.GetStringSync("Loading", "loading_video");
        string loadingTextHd = LocalizationHelper.GetStringSync("Loading", "loading_video_hd");
        LoadingScript.Loading(_isHd ? loadingTextHd : loadingText, this);

        var hdSuffix = "_hd" + VideoExtension;
        var sdSuffix = "_sd" + VideoExtension;
        // Example: with HD requested, a URL ending in clip_sd.mp4 becomes clip_hd.mp4. If the URL
        // already has the requested suffix, StopLoading restores the play state and nothing
        // reloads. A URL with neither suffix is re-prepared unchanged.
        if (_isHd)
        {
            if (url.Contains(hdSuffix))
            {
                StopLoading();
                return;
            }
            if (url.Contains(sdSuffix))
            {
                player.url = url.Replace(sdSuffix, hdSuffix);
            }
        }
        else
        {
            if (url.Contains(sdSuffix))
            {
                StopLoading();
                return;
            }
            if (url.Contains(hdSuffix))
            {
                player.url = url.Replace(hdSuffix, sdSuffix);
            }
        }
        // The handler unsubscribes itself, so each HD switch runs it once.
        player.prepareCompleted += OnPrepareCompleted;
        player.Prepare();
    }

    public void TogglePlaybackSpeed()
    {
        // Cycles the index 0, 1, 2, 0, giving speeds 1.0, 0.75, 1.5 and then 1.0 again.
        _currentSpeedIndex = (_currentSpeedIndex + 1) % _playbackSpeeds.Length;
        player.playbackSpeed = _playbackSpeeds[_currentSpeedIndex];
        UpdateSpeedButtonText();
    }

    private void UpdateSpeedButtonText()
    {
        if (speedButton != null)
        {
            // Prefers a TextMeshPro label and falls back to a legacy Text; if neither exists, the
            // label is left unchanged.
            var label = speedButton.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.text = _speedLabels[_currentSpeedIndex];
            }
            else
            {
                var labelLegacy = speedButton.GetComponentInChildren<Text>();
                if (labelLegacy != null)
                {
                    labelLegacy.text = _speedLabels[_currentSpeedIndex];
                }
            }
        }
    }

    private void OnPrepareCompleted(VideoPlayer source)
    {
        player.prepareCompleted -= OnPrepareCompleted;
        // Seeks back to the frame saved in ToggleHd, then applies the play or pause state
        // remembered there.
        player.frame = _afterSkipTime;
        if (_wasPlayingBeforeOperation)
        {
            player.Play();
        }
        else
        {
            player.Pause();
        }
        LoadingScript.StopLoading();
    }

    private void SetAspectRatio()
    {
        // 1. Grab the real media dimensions
        float videoWidth = player.width;
        float videoHeight = player.height;
        float videoRatio = videoWidth / videoHeight;

        // 2. Fetch the RectTransforms of the video and the canvas
        RectTransform vRT = player2.GetComponent<RectTransform>();
        RectTransform cRT = canvas.GetComponent<RectTransform>();
        if (vRT == null) return;

        float canvasRatio = cRT.rect.width / cRT.rect.height;

        // Example: a 1920x1080 clip (ratio 1.78) on a 1000x1000 canvas (ratio 1.0) is wider, so
        // the size becomes 1000 by 562.5, that is the canvas height times 1.0 / 1.78.
        if (videoRatio > canvasRatio)
        {
            // Video is “wider” → fit width, letter‑box vertically
            float newH = cRT.rect.height * canvasRatio / videoRatio;
            vRT.sizeDelta = new Vector2(cRT.rect.width, newH);
        }
        else
        {
            // Video is “taller” → fit height, pillar‑box horizontally
            float newW = cRT.rect.width * videoRatio / canvasRatio;
            vRT.sizeDelta = new Vector2(newW, cRT.rect.height);
        }
    }

    private void Loading()
    {
        _isLoading = true;
        // This recorded frame is what CheckBeforeStopLoading compares against.
        _afterSkipTime = player.frame;
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_video"), this);
    }
    void StopLoading()
    {
        // Sizing is redone each time loading ends, using the clip's current width and height.
        SetAspectRatio();
        _isLoading = false;
        LoadingScript.StopLoading();
        // Restore play/pause state remembered at start of the operation
        if (_wasPlayingBeforeOperation)
        {
            if (!player.isPlaying) player.Play();
        }
        else
        {
            player.Pause();
        }
    }
    void CheckBeforeStopLoading()
    {
        // Any difference between the current frame and the recorded one counts as loading
        // finished.
        if (_isLoading && !Mathf.Approximately(player.frame, _afterSkipTime))
        {
            StopLoading();
        }
    }
}
