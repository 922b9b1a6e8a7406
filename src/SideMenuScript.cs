/*
 * Opens and closes a side menu by firing the TrOpen or TrClose Animator trigger and flipping
 * isOpen. The GameController taken from a serialized object refreshes its settings UI at start and
 * its settings button on each toggle.
 */
using System.Collections.Generic;
using Bot;
using UnityEngine;
using UnityEngine.UI;

public class SideMenuScript : MonoBehaviour
{
    private Animator mAnimator;

    [SerializeField]
    private GameObject _controller;

    private GameController gameController;

    public bool isOpen;
    private bool _isSound;
    private bool _isPhantom;
    private bool _isTurbo;

    private Dictionary<string, Sprite> _imageDictionary;

    void Start()
    {
        gameController = _controller.GetComponent<GameController>();
        mAnimator = GetComponent<Animator>();
        gameController.UpdateSettingsUI();
    }

    public void TriggerSideMenu()
    {
        if (mAnimator == null) return;
        if (isOpen)
        {
            mAnimator.SetTrigger("TrClose");
        }
        else
        {
            mAnimator.SetTrigger("TrOpen");
        }
        // Receives the state before the flip, so true here means the menu is closing.
        gameController.UpdateSettingsButtonUI(isOpen);
        isOpen = !isOpen;
    }
}
