/*
 * Reads QR codes from the device camera and, for codes carrying the expected short-link prefix,
 * asks the server for a video and opens the video scene. Start plays the camera, waits for real
 * frames, then sizes and rotates the feed. After that, Update decodes one frame per call while the
 * _scanningEnabled flag is set. A decoded text goes to VerifyQrCode, which clears the flag and
 * tints the zone images green. An invalid code or an empty server answer runs NotScanned, which
 * shows red, waits two seconds and re-enables scanning, while a valid answer stores the video link
 * in PlayerPrefs and loads VideoScene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using AnimationPackage;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using SimpleJSON;

namespace QR
{
    public class AndroidCodeReader : MonoBehaviour
    {
        /// <summary>
        /// Frame images around the scan area, tinted green on a read, red on rejection and blue
        /// when scanning resumes; each needs a UIAnimationPlayer, which is played on the green and
        /// red tints.
        /// </summary>
        [SerializeField] private Image qrZone1;
        [SerializeField] private Image qrZone2;

        public RawImage cameraFeed;
        private WebCamTexture _webCamTexture;
        /// <summary>
        /// Set false by Scanned and back to true at the end of NotScanned, so one code is handled
        /// at a time.
        /// </summary>
        private bool _scanningEnabled = true;

        /// <summary>
        /// AutoRotate and TryHarder are off, so each frame is tried once in its given orientation
        /// with the quicker search, keeping the per-frame cost down.
        /// </summary>
        private readonly IBarcodeReader _barcodeReader = new BarcodeReader
        {
            AutoRotate = false,
            Options = new DecodingOptions { TryHarder = false }
        };

        /// <summary>
        /// Last decode result; null when the frame held no readable code.
        /// </summary>
        private Result _result;

        private IEnumerator Start()
        {
            // The camera is started before sizing and rotation, which read its dimensions and
            // rotation angle once its first frame has arrived (until then it reports a 16x16
            // placeholder and no rotation).
            _webCamTexture = new WebCamTexture();
            if (_webCamTexture == null) yield break;
            cameraFeed.texture = _webCamTexture;
            _webCamTexture.Play();
            yield return new WaitUntil(() => _webCamTexture.width > 16);
            AdjustAspectRatio();
            AdjustCameraOrientation();
        }

        private void AdjustCameraOrientation()
        {
            if (_webCamTexture == null || cameraFeed == null) return;
            var angle = _webCamTexture.videoRotationAngle;
            // Counter-rotates the feed, so an angle of 90 gives a z rotation of -90; on iPhone the
            // image is also mirrored on the y axis.
            cameraFeed.rectTransform.localEulerAngles = new Vector3(0, 0, -angle);
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                cameraFeed.rectTransform.localScale = new Vector3(1, -1, 1);
            }
        }

        private void Update()
        {
            if (_webCamTexture != null && _webCamTexture.isPlaying)
            {
                UpdateCameraRendering();
            }
        }

        private void UpdateCameraRendering()
        {
            // Skipped while a code is being checked, so the same code is not decoded and sent
            // again on every frame.
            if (!_scanningEnabled) return;
            try
            {
                var pixels32 = _webCamTexture.GetPixels32();
                // The whole frame is decoded at the texture's current size; a null result means
                // only that this frame held no code.
                _result = _barcodeReader.Decode(pixels32, _webCamTexture.width, _webCamTexture.height);
                
                if (_result != null)
                {
                    Debug.Log("QR Code Detected: " + _result.Text);
                    VerifyQrCode(_result.Text);
                }
            }
            catch
            {
                // Any exception from reading, decoding or verifying lands here; the scene reloads
                // only with camera permission, otherwise only the message is shown and decoding
                // goes on in later frames.
                Notification.Show("Erreur lors de la lecture du code QR.", NotificationType.Error, 0f);
                if (Application.HasUserAuthorization(UserAuthorization.WebCam))
                {
                    GameManager.ReloadScene();
                }
            }
        }

        private void VerifyQrCode(string qrCode)
        {
            // Scanning stops before the check, so frames arriving during the server request are
            // ignored.
            Scanned();
            // Contains accepts the prefix anywhere in the text, not just at its start.
            if (!qrCode.Contains("https://learning-app.example/short/"))
            {
                Notification.Show("Code QR invalide.", NotificationType.Error, 0f);
                StartCoroutine(NotScanned());
                return;
            }

            Notification.Show("Vérification du code QR...", NotificationType.Info, 0f);
            // Takes everything after the last slash: for "a/b/ab12" the last slash is at 3, so the
            // substring starts at 4 with length 8 - 4 = 4, giving "ab12"; text ending in a slash
            // gives an empty code.
            var shortCode = qrCode.Substring(qrCode.LastIndexOf("/", StringComparison.Ordinal) + 1, qrCode.Length - (qrCode.LastIndexOf("/", StringComparison.Ordinal) + 1));
            StartCoroutine(GetVideoFromQr(shortCode));
        }

        private IEnumerator GetVideoFromQr(string shortCode)
        {
            yield return GameManager.Instance.lormelinApi.GetData("verify_qr_video/" + shortCode, HandleQrCodeVerification, false, true);
        }

        private void HandleQrCodeVerification(JSONNode data)
        {
            // A missing or empty video field becomes an empty string, which is rejected like a bad
            // prefix.
            var _url = data["video"] ?? "";
            if (string.IsNullOrEmpty(_url))
            {
                Notification.Show("Code QR invalide.", NotificationType.Error, 0f);
                StartCoroutine(NotScanned());
                return;
            }
            // Saved to disk before the scene change, together with loadQuiz set to 0.
            PlayerPrefs.SetString("lormelin_pxjr_global_videoURL", _url);
            PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", 0);
            PlayerPrefs.Save();
            GameManager.Instance.LoadScene("VideoScene");
        }

        private void Scanned()
        {
            _scanningEnabled = false;
            qrZone1.color = new Color(0, 1f, 0.1f, 0.25f);
            qrZone2.color = new Color(0, 1f, 0.1f, 1f);
            qrZone1.GetComponent<UIAnimationPlayer>().Play();
            qrZone2.GetComponent<UIAnimationPlayer>().Play();
        }

        private IEnumerator NotScanned()
        {
            qrZone1.color = new Color(1f, 0, 0, 0.25f);
            qrZone2.color = new Color(1f, 0, 0, 1f);
            qrZone1.GetComponent<UIAnimationPlayer>().Play();
            qrZone2.GetComponent<UIAnimationPlayer>().Play();
            // Red stays for two seconds before scanning resumes with the idle blue tint.
            yield return new WaitForSeconds(2f);
            _scanningEnabled = true;
            qrZone1.color = new Color(0, 0.75f, 1f, 0.25f);
            qrZone2.color = new Color(0, 0.75f, 1f, 1f);
        }

        private void AdjustAspectRatio()
        {
            if (_webCamTexture == null || cameraFeed == null) return;
            // Keeps the feed's proportions at the parent's full height: 1280x720 gives 1.78, so a
            // parent 900 high yields a width of 1600.
            var webCamAspectRatio = (float)_webCamTexture.width / _webCamTexture.height;
            var rectTransform = cameraFeed.rectTransform;
            var parentHeight = rectTransform.parent.GetComponent<RectTransform>().rect.height;
            var newWidth = parentHeight * webCamAspectRatio;
            rectTransform.sizeDelta = new Vector2(newWidth, parentHeight);
        }

        private void OnDestroy()
        {
            if (_webCamTexture != null)
            {
                // Releases the camera when this object is destroyed, as on a scene change.
                _webCamTexture.Stop();
            }
        }
    }
}
