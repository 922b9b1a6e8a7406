/*
 * Shows a live camera feed behind a scan zone and, when the button is pressed, decodes a QR code
 * from the current frame with ZXing. Camera setup waits in Update until the scan zone's rect has a
 * nonzero size, because that size sets the requested texture resolution. After setup, every frame
 * keeps the preview's aspect ratio and rotation in step with the camera. A decoded link that has
 * the expected short-link prefix has its last path segment checked by the server. A returned video
 * URL is then stored in preferences and the video scene loads. Status and error messages appear in
 * a text panel that hides itself when the text is empty.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

public class ActivitiesQrCodeReader : MonoBehaviour
{
    [SerializeField] private RawImage rawImageBg;

    [SerializeField] private AspectRatioFitter aspectRatioFitter;

    [SerializeField] private Image outputParent;

    [SerializeField] private TextMeshProUGUI textOutput;

    [SerializeField] private RectTransform scanZone;

    /// <summary>
    /// Stays false until a texture has been created and started playing.
    /// </summary>
    private bool _cameraInitialized = false;

    private WebCamTexture _webCamTexture;

    private void Update()
    {
        if (!_cameraInitialized)
        {
            Rect scanZoneRect = scanZone.rect;
            if (scanZoneRect.width > 0 && scanZoneRect.height > 0) SetUpCamera();
        }


        UpdateCameraRendering();
    }

    private void SetUpCamera()
    {
        WebCamDevice[] devices = WebCamTexture.devices;

        if (devices.Length == 0)
        {
            _cameraInitialized = false;
            return;
        }

        // Only the first device is used: the loop breaks after one texture, requested at the scan
        // zone's size truncated to whole pixels.
        foreach (WebCamDevice device in devices)
        {
            _webCamTexture = new WebCamTexture(device.name, (int)scanZone.rect.width, (int)scanZone.rect.height);
            break;
        }

        if (!_webCamTexture)
        {
            _cameraInitialized = false;
            Debug.LogError("Failed to initialize WebCamTexture.");
            return;
        }

        _webCamTexture.Play();
        rawImageBg.texture = _webCamTexture;
        _cameraInitialized = true;
    }

    private void UpdateCameraRendering()
    {
        // Update retries setup every frame until the scan zone has a size and a device appears,
        // since an empty device list leaves the flag false.
        if (!_cameraInitialized) return;
        if (_webCamTexture == null)
        {
            Debug.Log("WebCamTexture is not initialized.");
            return;
        }

        // Integer sizes are cast to float first; a 1280 by 720 feed gives the fitter a ratio of
        // about 1.78.
        float ratio = (float)_webCamTexture.width / _webCamTexture.height;
        aspectRatioFitter.aspectRatio = ratio;

        // Negated so the preview counter-rotates the camera's reported angle: a reported 90
        // degrees becomes a -90 degree z rotation.
        int orientation = -_webCamTexture.videoRotationAngle;
        rawImageBg.rectTransform.localEulerAngles = new Vector3(0, 0, orientation);
    }

    private void OnDestroy()
    {
        // Releases the camera when the reader leaves the scene.
        if (_webCamTexture != null) _webCamTexture.Stop();
    }

    public void OnScanButtonClicked()
    {
        Scan();
    }

    private void Scan()
    {
        try
        {
            if (_webCamTexture == null)
            {
                Debug.Log("WebCamTexture is not initialized.");
                return;
            }

            // Decodes only the single frame the texture holds at the moment of the click; nothing
            // is scanned continuously.
            IBarcodeReader barcodeReader = new BarcodeReader();
            Result result = barcodeReader.Decode(_webCamTexture.GetPixels32(), _webCamTexture.width,
                _webCamTexture.height);

            if (result != null)
                VerifyQrCode(result.Text);
            else
                TextOutput("Aucun code QR trouvé.");
        }
        catch (System.Exception e)
        {
            // The exception text is shown in the panel before it is logged and rethrown.
            TextOutput(e.ToString());
            System.Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Null or empty text hides the panel and clears the label; any other text shows the panel with
    /// that text.
    /// </summary>
    private void TextOutput(string text = "")
    {
        if (string.IsNullOrEmpty(text))
        {
            outputParent.enabled = false;
            textOutput.text = "";
        }
        else
        {
            outputParent.enabled = true;
            textOutput.text = text;
        }
    }

    private void VerifyQrCode(string qrCode)
    {
        if (!qrCode.Contains("https://app.example/short/"))
        {
            TextOutput("Code QR invalide.");
            return;
        }

        TextOutput("Vérification du code QR...");

        // Keeps everything after the last slash, so a link ending in /abc123 yields the code
        // abc123.
        string code = qrCode.Substring(qrCode.LastIndexOf("/", System.StringComparison.Ordinal) + 1,
            qrCode.Length - qrCode.LastIndexOf("/", System.StringComparison.Ordinal) - 1);
        StartCoroutine(GetVideoFromQr(code));
    }

    private IEnumerator GetVideoFromQr(string shortCode)
    {
        yield return GameManager.Instance.lormelinApi.GetData("verify_qr_video/" + shortCode,
            HandleQrCodeVerification);
    }

    private void HandleQrCodeVerification(SimpleJSON.JSONNode data)
    {
        // An empty or missing video field in the server reply is reported as an invalid code.
        SimpleJSON.JSONNode videoUrl = data["video"] ?? "";

        if (string.IsNullOrEmpty(videoUrl))
        {
            TextOutput("Code QR invalide.");
            return;
        }

        PlayerPrefs.SetString("lormelin_pxjr_global_videoURL", videoUrl);
        // Sets the quiz flag to zero before the video scene loads.
        PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", 0);
        PlayerPrefs.Save();
        GameManager.Instance.LoadScene("VideoScene");
    }
}
