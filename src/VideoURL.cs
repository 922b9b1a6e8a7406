/*
 * Plays the video whose URL VideoButton stored. Once playback nears the end, it loads QuizScene if
 * the quiz flag is positive, otherwise marks the competition video done, otherwise returns to the
 * previous scene.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoURL : MonoBehaviour
{
    private int _loadQuiz;
    private int _competitionDone;
    private bool _proceed;

    public VideoPlayer player;

    private static string VideoExtension => ".mp4";

    private void Start()
    {
        var url = PlayerPrefs.GetString("lormelin_pxjr_global_videoURL", "https://app-site.example/app/videos/example" + VideoExtension);
        _competitionDone = PlayerPrefs.GetInt("lormelin_pxjr_global_competitionVideoId");
        _loadQuiz = PlayerPrefs.GetInt("lormelin_pxjr_global_loadQuiz");
        // VideoExtension is fixed at ".mp4", so only the second arm can apply, and it rewrites a
        // URL ending in ".webm" to ".mp4".
        url = VideoExtension switch
        {
            ".webm" when url.EndsWith(".mp4") => url.Replace(".mp4", ".webm"),
            ".mp4" when url.EndsWith(".webm") => url.Replace(".webm", ".mp4"),
            _ => url
        };
        player.url = url;
    }

    private void Update()
    {
        // Waits until the video is prepared (frameCount above 0) and within two frames of the end.
        // For example, with 300 frames this triggers from frame 298.
        if (player.frameCount <= 0 || player.frame < player.frameCount - 2f) return;
        if (_loadQuiz > 0)
        {
            GameManager.Instance.LoadScene("QuizScene");
        }
        else if (_competitionDone > 0)
        {
            // Update keeps running on the final frames, so this flag makes SetCompetitionDone run
            // only once.
            if (_proceed) return;
            Competition.CompetitionUtility.SetCompetitionDone(this, _competitionDone);
            _proceed = true;
        }
        else
        {
            GameManager.Instance.PreviousScene();
        }
    }
}
