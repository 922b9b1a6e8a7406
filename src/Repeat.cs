/*
 * Forwards a mouse click on this object's collider to the scene's GameController to toggle
 * repetition.
 */
using Bot;
using UnityEngine;

public class Repeat : MonoBehaviour
{
    GameController _gameController;

    void Start()
    {
        _gameController = Object.FindAnyObjectByType<GameController>();
    }

    public void OnMouseDown()
    {
        _gameController.ToggleRepetition();
    }
}
