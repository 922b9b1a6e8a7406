/*
 * Runs a colour-pairing game on a grid of buttons. CreateSquares fills balloonsHolder with eight
 * copies of balloonPrefab, and each copy gets a random colour code. SquareClicked then pairs them:
 * a first click highlights a square, and clicking it again clears the highlight. Clicking another
 * square with a different code moves the highlight to it, while one with the same code scores a
 * point and recolours both squares. Init must run first so the score label exists; StartGame opens
 * play, and GameOver locks every button and returns the final score.
 */
using Challenges.Scripts;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Managers
{
    public class ChallengeClick01Script : MonoBehaviour
    {
        public GameObject balloonPrefab;
        public Transform balloonsHolder;
        /// <summary>
        /// This is the number of squares, and it is also the exclusive upper bound of Random.Range
        /// when codes are drawn. Codes therefore run from 0 to 6, so only the first seven entries
        /// of ChallengeUtility.Colors appear.
        /// </summary>
        int _maxSquare = 8;


        private TextMeshProUGUI _scoreText;
        private int Score { get; set; }
        /// <summary>
        /// A value of -1 means no square is highlighted. Real codes start at 0, so a click never
        /// matches this empty state.
        /// </summary>
        private int _clickedSquareId = -1;
        private int _clickedSquareCode = -1;
        private bool _isGameRunning;


        private void Start()
        {
            Debug.Log("ChallengeClick01Script Start");
        }

        public void Init()
        {
            // The label is found by object names, so the scene needs a TheCanvas object with a
            // direct child named Score. Otherwise only an error is logged and _scoreText stays
            // null.
            GameObject canvas = GameObject.Find("TheCanvas");
            if (canvas != null)
            {
                Transform scoreObject = canvas.transform.Find("Score");
                if (scoreObject != null)
                {
                    _scoreText = scoreObject.GetComponent<TextMeshProUGUI>();
                    Score = 0;
                    _scoreText.text = "Score : " + Score;
                }
                else
                {
                    Debug.LogError("Score object not found in Canvas");
                }
            }
            else
            {
                Debug.LogError("Canvas not found");
            }
        }


        public void StartGame()
        {
            _isGameRunning = true;
            CreateSquares();
        }

        private void CreateSquares()
        {
            for (int i = 0; i < _maxSquare; i++)
            {
                // Children are added in order, so a child's index equals its id. The later
                // GetChild(id) lookups depend on balloonsHolder holding only these squares.
                GameObject square = Instantiate(balloonPrefab, balloonsHolder);
                int code = Random.Range(0, _maxSquare - 1);
                square.name = "Square" + i;
                square.GetComponent<SquareScript>().code = code;
                square.GetComponent<SquareScript>().id = i;
                square.transform.Find("Cap").GetComponent<Image>().color = ChallengeUtility.Colors[code];
                // The lambda captures this iteration's square, so each button reports its own
                // SquareScript. The code is read at click time, which picks up codes changed by
                // ReplaceSquare.
                square.GetComponent<LeanButton>().OnClick.AddListener(() => { SquareClicked(square.GetComponent<SquareScript>()); });
            }
        }

        private void SquareClicked(SquareScript squareScript)
        {
            if (!_isGameRunning)
            {
                return;
            }

            int id = squareScript.id;
            int code = squareScript.code;
            Debug.Log("id: " + id + " - code: " + code);
            //square already active
            if (code == _clickedSquareCode)
            {
                // Clicking the same square twice toggles its highlight off; clicking a different
                // square with the same code completes a pair.
                if (id == _clickedSquareId)
                {
                    DeactivateSquare(_clickedSquareId);
                }
                else
                {
                    AudioManager.Instance.PlaySound("GreatSFX");
                    ReplaceSquare(id);
                    // Both replacements use _clickedSquareId before DeactivateSquare resets it to
                    // -1, so this order must stay.
                    ReplaceSquare(_clickedSquareId);
                    DeactivateSquare(_clickedSquareId);
                    Score++;
                    _scoreText.text = "Score : " + Score;
                }
            }
            else
            {
                ActivateSquare(id, code);
            }
        }


        private void ActivateSquare(int id, int code)
        {
            // Any earlier highlight is cleared first, so at most one square shows its Active
            // overlay.
            if (_clickedSquareId != -1)
            {
                DeactivateSquare(_clickedSquareId);
            }

            // Full alpha on the Active child shows the highlight; DeactivateSquare and
            // ReplaceSquare set alpha 0 to hide it.
            balloonsHolder.GetChild(id).transform.Find("Active").GetComponent<Image>().color =
                new Color(1f, 1f, 1f, 1f);
            _clickedSquareId = id;
            _clickedSquareCode = code;
        }

        private void DeactivateSquare(int id)
        {
            balloonsHolder.GetChild(id).transform.Find("Active").GetComponent<Image>().color =
                new Color(1f, 1f, 1f, 0f);
            _clickedSquareId = -1;
            _clickedSquareCode = -1;
        }

        private void ReplaceSquare(int id)
        {
            Component balloon = balloonsHolder.GetChild(id);
            // The new code may equal the old one or another square's code, so matches can keep
            // appearing anywhere on the grid.
            int newCode = Random.Range(0, _maxSquare - 1);
            balloon.transform.Find("Cap").GetComponent<Image>().color = ChallengeUtility.Colors[newCode];
            balloon.transform.Find("Active").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            balloon.GetComponent<SquareScript>().code = newCode;
        }


        public int GameOver()
        {
            _isGameRunning = false;
            // Disabling each button stops clicks on top of _isGameRunning. ChallengeInit reads the
            // returned Score through reflection.
            foreach (Transform balloon in balloonsHolder)
            {
                balloon.GetComponent<LeanButton>().interactable = false;
            }

            return Score;
        }
    }
}
