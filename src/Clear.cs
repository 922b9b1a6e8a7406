/*
 * Uses the same single/double tap rule as the clear button, driven by mouse clicks on this
 * object's collider: a second click within clickDelta clears all actions, otherwise RemoveAction
 * runs after the delay.
 */
using UnityEngine;

public class Clear : MonoBehaviour
{
    public float clickDelta = 0.35f;
    private Bot.GameController _gameController;

    private bool click;
    private float clickTime;

    private void Start()
    {
        _gameController = FindAnyObjectByType<Bot.GameController>();
    }

    private void Update()
    {
        if (click && Time.time > clickTime + clickDelta)
        {
            _gameController.RemoveAction();
            click = false;
        }
    }

    public void OnMouseDown()
    {
        if (click && Time.time <= clickTime + clickDelta)
        {
            _gameController.ClearActions();
            click = false;
            return;
        }

        click = true;
        clickTime = Time.time;
    }
}
