/*
 * Shows a target word and tracks typed progress in a WordInside child text. ShowWord must run
 * first because it caches the Animator and the child that AddLetter, IsWordComplete, ActiveWord
 * and DestroyWord use.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Challenges.Scripts
{
    public class WordScript : MonoBehaviour
    {
        private int _wordStateParaHash;
        private Animator _wordAnimator;
        private string _word;
        private GameObject _wordInside;
        private TextMeshProUGUI _wordInsideText;

        public void ShowWord(string word)
        {
            _wordStateParaHash = Animator.StringToHash("WordState");
            _wordAnimator = GetComponent<Animator>();
            _wordAnimator.SetInteger(_wordStateParaHash, 0);

            _wordInside = gameObject.transform.Find("WordInside").gameObject;
            _wordInsideText = _wordInside.GetComponent<TextMeshProUGUI>();


            _word = word;
            gameObject.GetComponent<TextMeshProUGUI>().text = word;
            _wordInsideText.text = "";
        }

        public void ActiveWord()
        {
            _wordAnimator.SetInteger(_wordStateParaHash, 1);
        }

        /// <summary>
        /// A letter is kept only if the typed text stays a prefix of the word. For cat, typed ca
        /// plus t becomes cat and returns true, while ca plus x is rejected and leaves ca.
        /// </summary>
        public bool AddLetter(string letter)
        {
            string wordToCheck = _wordInsideText.text;
            wordToCheck += letter;
            bool hasBeenAdded = _word.StartsWith(wordToCheck);
            if (hasBeenAdded)
            {
                _wordInsideText.text = wordToCheck;
            }

            return hasBeenAdded;
        }

        public int IsWordComplete()
        {
            Debug.Log(_wordInsideText.text + " == " + _word);
            // Returns the word length once the word is complete (3 for cat), otherwise 0.
            return _wordInsideText.text == _word ? _word.Length : 0;
        }

        public IEnumerator DestroyWord()
        {
            _wordAnimator.SetInteger(_wordStateParaHash, 2);
            // Update(0) applies the parameter change at once, and the wait then ends halfway
            // through the hide animation.
            _wordAnimator.Update(0);
            while (!_wordAnimator.GetCurrentAnimatorStateInfo(0).IsName("WordHideAnimation"))
            {
                yield return null;
            }

            while (_wordAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.5f)
            {
                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
