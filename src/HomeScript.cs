/*
 * Drives the home screen. Start shows the loading overlay, with a timeout tied to this object, and
 * begins an API check whose callback sets up the competition button and hides the overlay. While
 * that request runs, the character sprite and the bot and quit buttons are set from the stored
 * active grade and the platform, and a one-time log-out notice is shown. The public Load methods
 * are scene switches for UI buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Lean.Gui;
using SimpleJSON;


public class HomeScript : MonoBehaviour
{
    public LeanWindow logOutMoved;
    public GameObject quitBtn;
    public GameObject botJrBtn;
    public GameObject botBtn;
    public GameObject competitionBtn;
    
    [Space] 
    
    public Image character;
    public Sprite[] characterSprites1;
    public Sprite[] characterSprites2;

    void Start()
    {
        // Passing this runs LoadingScript's 30-second timeout coroutine on this behaviour, so only
        // StopLoading in HandleIsScratch cancels it.
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);
        StartCoroutine(IsScratch());
        
        UpdateCharacterSprite();
        ActivateBotBtn();
        ActivateQuitBtn();
        ShowLogOutMoved();
    }

    void ShowLogOutMoved()
    {
        // GetInt returns 0 when the key is missing, so the notice shows on the first visit only
        // and then the flag stays at 1.
        if (PlayerPrefs.GetInt(GameUtility.PlayerPrefKeyGlobal + "isMoved") == 1)
        {
            return;
        }
        
        logOutMoved.TurnOn();
        PlayerPrefs.SetInt(GameUtility.PlayerPrefKeyGlobal + "isMoved", 1);
        PlayerPrefs.Save();
    }

    void UpdateCharacterSprite()
    {
        var _activeGrade = PlayerPrefs.GetInt(GameUtility.PlayerPrefKeyGlobal + "activeGrade");
        // Grades 1–2 use the first sprite set and grades 3–6 the second. Any other value,
        // including 0 when nothing is stored, gives an empty array, which leaves the current
        // sprite unchanged.
        Sprite[] sprites = _activeGrade switch
        {
            1 or 2 => characterSprites1,
            3 or 4 or 5 or 6 => characterSprites2,
            _ => Array.Empty<Sprite>()
        };

        if (sprites.Length == 0)
        {
            return;
        }
        // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
        // Length-1.
        var random = UnityEngine.Random.Range(0, sprites.Length);
        character.sprite = sprites[random];
    }

    private void ActivateQuitBtn()
    {
        // The quit button is hidden on Android and shown on every other platform.
        if (Application.platform == RuntimePlatform.Android)
        {
            quitBtn.SetActive(false);
        }
        else
        {
            quitBtn.SetActive(true);
        }
    }

    void ActivateBotBtn()
    {

        var activeGrade = PlayerPrefs.GetInt(GameUtility.PlayerPrefKeyGlobal + "activeGrade");
        // The button is hidden first, so any grade other than 1 or 2 leaves it off.
        botJrBtn.SetActive(false);
        if (activeGrade is 1 or 2)
        {
            botJrBtn.SetActive(true);
        }
    }

    IEnumerator IsScratch()
    {
        yield return GameManager.Instance.lormelinApi.GetData("scratch/isScratch", HandleIsScratch);
    }
    
    
    void HandleIsScratch(JSONNode data)
    {
        // Any value other than 1 makes the button non-interactable.
        if(data["is_scratch"].AsInt == 1)
        {
            competitionBtn.GetComponent<LeanButton>().interactable = true;
            // The "Disabled" child under "Cap" is visible exactly when the button is not
            // interactable.
            competitionBtn.transform.Find("Cap").Find("Disabled").gameObject.SetActive(false);
        }
        else
        {
            competitionBtn.GetComponent<LeanButton>().interactable = false;
            competitionBtn.transform.Find("Cap").Find("Disabled").gameObject.SetActive(true);
        }
        
        // If this callback never runs, the overlay stays up until LoadingScript's timeout switches
        // it to the error state.
        LoadingScript.StopLoading();
    }

    public void LoadActivities()
    {
        GameManager.Instance.LoadScene("ActivitiesCategoriesScene");
    }
    
    public void LoadChallenge()
    {
        GameManager.Instance.LoadScene("ChallengesScene");
    }
    
    public void LoadPxBotJr()
    {
        GameManager.Instance.LoadScene("PxBotJrScene");
    }
    
    public void LoadPxBot()
    {
        GameManager.Instance.LoadScene("PxBotScene");
    }
    
    public void LoadCompetition()
    {
        GameManager.LoadSceneCompetition("");
    }
}
