/*
 * Reads a QR code, either one saved earlier or one from the camera, and, for codes with the
 * expected short-link prefix, asks the server which grade it stands for before opening the sign-up
 * scene. Update decodes frames while _scanningEnabled is set. VerifyQrCode then stops scanning and
 * checks the prefix, and NotScanned shows red for two seconds before scanning resumes. Every
 * verification deletes the saved code first, so it is tried only once. A non-zero gradeId from the
 * server is stored with the grade name in PlayerPrefs before SignUpScene loads, and user messages
 * come from the QR localization table.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using SimpleJSON;
using AnimationPackage;

namespace QR
{
    public class AndroidCodeReaderSignup : MonoBehaviour
    {
        [SerializeField] private Image qrZone1;
        [SerializeField] private Image qrZone2;

        public RawImage cameraFeed;
        private WebCamTexture _webCamTexture;
        /// <summary>
        /// Also cleared when Start checks a saved code, so camera decoding waits until NotScanned
        /// restores it or the scene changes.
        /// </summary>
        private bool _scanningEnabled = true;

        /// <summary>
        /// Decodes each frame once in its given orientation with the quicker search.
        /// </summary>
        private readonly IBarcodeReader _barcodeReader = new BarcodeReader
        {
            AutoRotate = false,
            Options = new DecodingOptions { TryHarder = false }
        };

        private Result _result;

        private IEnumerator Start()
        {
            // A code saved earlier under tmpCode is verified right away. The camera is started
            // too, so a rejected code can be followed by a scan.
            var _tmpCode = PlayerPrefs.GetString("lormelin_pxjr_global_tmpCode");
            if (!string.IsNullOrEmpty(_tmpCode))
            {
                // Runs before the camera exists, which works because Scanned and NotScanned touch
                // only the zone images and the scanning flag.
                VerifyQrCode(_tmpCode);
            }
            _webCamTexture = new WebCamTexture();
            if (_webCamTexture == null) yield break;
            cameraFeed.texture = _webCamTexture;
            _webCamTexture.Play();
            // The camera reports a 16x16 placeholder size and no rotation until its first frame.
            yield return new WaitUntil(() => _webCamTexture.width > 16);
            // Sizing and rotation read the camera's real dimensions and angle, so they run only
            // after frames arrive.
            AdjustAspectRatio();
            AdjustCameraOrientation();
        }

        private void AdjustCameraOrientation()
        {
            if (_webCamTexture == null || cameraFeed == null) return;
            var angle = _webCamTexture.videoRotationAngle;
            // Counter-rotates the feed, so an angle of 270 gives -270 on z; iPhone feeds are also
            // flipped on y.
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
            // Also false right after Start checked a saved code, so the feed shows but is not
            // decoded until that check fails.
            if (!_scanningEnabled) return;
            try
            {
                var pixels32 = _webCamTexture.GetPixels32();
                _result = _barcodeReader.Decode(pixels32, _webCamTexture.width, _webCamTexture.height);

                if (_result != null)
                {
                    Debug.Log("QR Code Detected: " + _result.Text);
                    VerifyQrCode(_result.Text);
                }
            }
            catch
            {
                // Reading, decoding or verifying errors end here; the scene reloads only with
                // camera permission, otherwise decoding is retried on each later frame.
                Notification.Show(LocalizationHelper.GetStringSync("QR","qr_error_reading"), NotificationType.Error, 0f);
                if (Application.HasUserAuthorization(UserAuthorization.WebCam))
                {
                    GameManager.ReloadScene();
                }
            }
        }

        private void VerifyQrCode(string qrCode)
        {
            Scanned();
            // Removed before the prefix check so a failing saved code is not retried on the next
            // load; Save writes the removal out at once.
            PlayerPrefs.DeleteKey("lormelin_pxjr_global_tmpCode");
            PlayerPrefs.Save();
            if (!qrCode.Contains("https://learning-app.example/short/"))
            {
                Notification.Show(LocalizationHelper.GetStringSync("QR","qr_invalid"), NotificationType.Error, 0f);
                StartCoroutine(NotScanned());
                return;
            }

            Notification.Show(LocalizationHelper.GetStringSync("QR","qr_verifying"), NotificationType.Info, 0f);
            // Keeps what follows the last slash: for "x/y/7Qz" the slash is at 3, so the substring
            // starts at 4 with length 7 - 4 = 3, giving "7Qz"; a trailing slash yields an empty
            // code.
            var shortCode = qrCode.Substring(qrCode.LastIndexOf("/", StringComparison.Ordinal) + 1, qrCode.Length - (qrCode.LastIndexOf("/", StringComparison.Ordinal) + 1));
            StartCoroutine(GetGradeFromQr(shortCode));
        }

        private IEnumerator GetGradeFromQr(string shortCode)
        {
            // Asked before an account exists, so no token is required (as for the cities list).
            yield return GameManager.Instance.lormelinApi.GetData("verify_qr_signup/" + shortCode, HandleQrCodeVerification, false, false);
        }

        private void HandleQrCodeVerification(JSONNode data)
        {
            // A missing gradeId falls back to 0 and a missing name to an empty string; a gradeId
            // reading as 0 counts as invalid and restarts scanning after the red feedback.
            var _gradeId = data["gradeId"] ?? 0;
            var _gradeName = data["gradeName"] ?? "";
            if (_gradeId.AsInt == 0)
            {
                Notification.Show(LocalizationHelper.GetStringSync("QR","qr_invalid"), NotificationType.Error, 0f);
                StartCoroutine(NotScanned());
                return;
            }
            // The nodes convert to their string form here, so the grade id is stored as text; both
            // keys are written to disk before the scene change.
            PlayerPrefs.SetString("lormelin_pxjr_global_GradeId", _gradeId);
            PlayerPrefs.SetString("lormelin_pxjr_global_GradeName", _gradeName);
            PlayerPrefs.Save();
            GameManager.Instance.LoadScene("SignUpScene");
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
            yield return new WaitForSeconds(2f);
            _scanningEnabled = true;
            // Back to the idle blue tint once scanning is allowed again.
            qrZone1.color = new Color(0, 0.75f, 1f, 0.25f);
            qrZone2.color = new Color(0, 0.75f, 1f, 1f);
        }

        private void AdjustAspectRatio()
        {
            if (_webCamTexture == null || cameraFeed == null) return;
            // Width follows the feed's proportions at the parent's height: 640x480 gives 1.33, so
            // a parent 600 high yields a width of 800.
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
                // Stops the camera only if this scene started it.
                _webCamTexture.Stop();
            }
        }
    }
}
