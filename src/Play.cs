/*
 * Forwards a mouse click on this object's collider to the scene's GameController to perform its
 * actions.
 */
using Bot;
using UnityEngine;

public class Play : MonoBehaviour
{
    GameController _gameController;

    void Start()
    {
        _gameController = Object.FindAnyObjectByType<GameController>();
    }

    public void OnMouseDown()
    {
        _gameController.PerformActions();
    }
}
