/*
 * Drives a heart icon's Animator. A heart starts in HeartState 2, and DestroyHeart switches it to
 * state 1, waits for HeartHideAnimation to play through once, then destroys the heart.
 */
using System.Collections;
using UnityEngine;

namespace Challenges.Scripts
{
    public class HeartScript : MonoBehaviour
    {
        private int _heartStateParaHash;
        private Animator _heartAnimator;

        private void Start()
        {
            _heartStateParaHash = Animator.StringToHash("HeartState");
            _heartAnimator = GetComponent<Animator>();
            _heartAnimator.SetInteger(_heartStateParaHash, 2);
        }

        public void DestroyHeart()
        {
            _heartAnimator.SetInteger(_heartStateParaHash, 1);
            StartCoroutine(WaitForAnimation());
        }

        private IEnumerator WaitForAnimation()
        {
            // The new state only takes effect on a later Animator update, so normalizedTime is
            // checked only once the hide state is current.
            while (!_heartAnimator.GetCurrentAnimatorStateInfo(0).IsName("HeartHideAnimation"))
            {
                yield return null;
            }

            while (_heartAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
