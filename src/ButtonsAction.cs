/*
 * Forwards button presses to the bot game controller found at Start: the direction buttons queue
 * moves, and the other buttons toggle repetition or run the queue. Clear tells a single tap from a
 * double tap: two taps within clickDelta clear every action.
 */
using UnityEngine;

public class ButtonsAction : MonoBehaviour
{
    private bool _click;
    private float _clickTime;
    private Bot.GameController _gameController;
    public float clickDelta = 0.35f;

    private void Start()
    {
        _gameController = FindAnyObjectByType<Bot.GameController>();
    }

    private void Update()
    {
        // A single tap calls RemoveAction only once the delay expires without a second tap; with
        // 0.35, a tap at 10.0 fires on the first frame after 10.35.
        if (!_click || !(Time.time > _clickTime + clickDelta)) return;
        _gameController.RemoveAction();
        _click = false;
    }


    public void Forward()
    {
        _gameController.AddAction(Bot.Action.Forward);
    }

    public void Backward()
    {
        _gameController.AddAction(Bot.Action.Backward);
    }

    public void Left()
    {
        _gameController.AddAction(Bot.Action.Left);
    }

    public void Right()
    {
        _gameController.AddAction(Bot.Action.Right);
    }

    public void Repeat()
    {
        _gameController.ToggleRepetition();
    }

    public void Play()
    {
        _gameController.PerformActions();
    }

    public void Clear()
    {
        if (_click && Time.time <= _clickTime + clickDelta)
        {
            _gameController.ClearActions();
            _click = false;
            return;
        }

        _click = true;
        _clickTime = Time.time;
    }
}
