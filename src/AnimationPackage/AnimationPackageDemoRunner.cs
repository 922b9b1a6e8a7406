/*
 * Plays a set of UI animation players one after another when the scene starts, waiting a fixed
 * delay between each so their starts are staggered.
 */
using System.Collections;
using UnityEngine;

namespace AnimationPackage
{
    public class AnimationPackageDemoRunner : MonoBehaviour
    {
        [SerializeField] private UIAnimationPlayer[] players;
        [SerializeField, Min(0f)] private float staggerDelay = 0.12f;

        private IEnumerator Start()
        {
            // An unassigned or empty array falls back to every UIAnimationPlayer on this object or
            // below it, inactive ones included.
            if (players == null || players.Length == 0)
            {
                players = GetComponentsInChildren<UIAnimationPlayer>(true);
            }

            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null)
                {
                    players[i].Play();
                }

                if (staggerDelay > 0f)
                {
                    yield return new WaitForSeconds(staggerDelay);
                }
            }
        }
    }
}
