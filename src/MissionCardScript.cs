/*
 * Animates a card flip between a resting spot and the centre of its parent. OpenCard and CloseCard
 * each start the ToggleCard coroutine. That coroutine rotates the card through 180 degrees in
 * fixed steps, scales it, and swaps the back and face objects at the midpoint. It also shows or
 * hides a shared backdrop Image. Two flags drop requests while a flip is running and requests that
 * match the current state, and the opened state changes only when an animation finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MissionCardScript : MonoBehaviour
{
    SpriteRenderer _rend;

    [SerializeField]
    private GameObject faceSprite;

    [SerializeField]
    private GameObject backSprite;

    /// <summary>
    /// Cleared while a flip coroutine runs, so OpenCard or CloseCard calls made mid-animation are
    /// dropped rather than queued or overlapped.
    /// </summary>
    private bool _coroutineAllowed;
    /// <summary>
    /// Changes only when a toggle finishes; ToggleCard compares it with the requested state so
    /// opening an open card or closing a closed one does nothing.
    /// </summary>
    private bool _cardOpened;

    private Vector3 _originalPosition;

    private Image _background;

    // Start is called before the first frame update
    void Start()
    {
        _originalPosition = transform.localPosition;
        // Requires a scene object named LevelsBackground with an Image; it serves as the backdrop
        // enabled while the card is open.
        _background = GameObject.Find("LevelsBackground").transform.GetComponent<Image>();

        _coroutineAllowed = true;
        _cardOpened = false;
    }

    public void OpenCard()
    {
        StartCoroutine(ToggleCard());
    }

    public void CloseCard()
    {
        StartCoroutine(ToggleCard(false));
    }

    private IEnumerator ToggleCard(bool open = true)
    {
        if (_cardOpened == open || !_coroutineAllowed)
        {
            yield break;
        }
        _coroutineAllowed = false;

        float speed;

        if (open)
        {
            // Moving the backdrop and then the card to the last sibling draws the backdrop over
            // the other UI and the card above the backdrop.
            _background.transform.SetAsLastSibling();
            _background.enabled = true;
            transform.SetAsLastSibling();
            Vector3 target = new Vector3(0, 0, 0);
            // The Lerp factor per step is this distance divided by 15, times deltaTime, so the
            // card covers a fraction of the remaining distance each step; the snap after the loop
            // places it exactly at the centre.
            speed = Vector3.Distance(transform.localPosition, target) / 15f;
            // Steps of 9 degrees from 0 to 180 give 21 steps at 0.025 s each, about half a second;
            // scale grows 0.05 per step while below 1, e.g. from 0.25 it reaches 1 in 15 steps.
            for (float i = 0; i <= 180; i += 9)
            {
                if (transform.localScale.x < 1)
                {
                    transform.localScale += new Vector3(0.05f, 0.05f, 0);
                }

                transform.rotation = Quaternion.Euler(0f, i, 0f);
                // From 90 degrees on the card has turned past edge-on, so the face replaces the
                // back there.
                if (i >= 90)
                {
                    backSprite.SetActive(false);
                    faceSprite.SetActive(true);
                }
                if (Vector3.Distance(transform.localPosition, target) > 0.01f)
                {
                    transform.localPosition = Vector3.Lerp(transform.localPosition, target, speed * Time.deltaTime);
                }

                yield return new WaitForSeconds(0.025f);
            }
            transform.localPosition = target;
        }
        else
        {
            // Closing mirrors opening in reverse: the backdrop hides at once, scale shrinks toward
            // 0.25, the back returns at 90 degrees and the card snaps to the position captured in
            // Start.
            _background.enabled = false;
            speed = Vector3.Distance(transform.localPosition, _originalPosition) / 15f;
            for (float i = 180; i >= 0; i -= 9)
            {
                if (transform.localScale.x > 0.25f)
                {
                    transform.localScale -= new Vector3(0.05f, 0.05f, 0);
                }

                transform.rotation = Quaternion.Euler(0f, i, 0f);
                if (i <= 90)
                {
                    backSprite.SetActive(true);
                    faceSprite.SetActive(false);
                }
                if (Vector3.Distance(transform.localPosition, _originalPosition) > 0.01f)
                {
                    transform.localPosition = Vector3.Lerp(transform.localPosition, _originalPosition, speed * Time.deltaTime);
                }

                yield return new WaitForSeconds(0.025f);
            }
            transform.localPosition = _originalPosition;
        }

        // Both flags are updated only after the full animation, which is what blocks overlapping
        // toggles.
        _coroutineAllowed = true;
        _cardOpened = !_cardOpened;
    }
}
