/*
 * Builds the production list screen. Start tints the shared modal's backing by production type,
 * sets a localized title and starts a coroutine that fetches the missions for the stored grade and
 * type. The handler parses each mission and its levels and creates a card from the prefab under
 * the canvas for each mission that has levels. It passes in the modal, so clicking a card fills
 * and opens it. The loading indicator starts in Start and is stopped at the end of the handler,
 * after success or failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bot;
using SimpleJSON;
using TMPro;
using UnityEngine.UI;

namespace Bot {
public class ProductionsListScript : MonoBehaviour
{
    public GameObject buttonPrefab;
    public Transform canvas;
    public GameObject title;
    public GameObject modal;
    private String _type;
    // Start is called before the first frame update
    void Start()
    {
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);
        _type = PlayerPrefs.GetString("lormelin_pxjr_global_missionType");
        // These colours match the cap colours MissionCard uses: green for production1, yellow for
        // production2, and red for production3 or any other type.
        modal.transform.Find("Panel/BackingColor").GetComponent<Image>().color = _type switch
        {
            "production1" => new Color(0.58f, 0.76f, 0.34f),
            "production2" => new Color(0.99f, 0.83f, 0.27f),
            _ => new Color(0.90f, 0.15f, 0.15f)
        };
        // Only production1, production2 and production3 have titles; any other type asks
        // GameManager to load the home scene.
        var titleStr = _type switch
        {
            "production1" => LocalizationHelper.GetStringSync("Bot", "bot_production_1"),
            "production2" => LocalizationHelper.GetStringSync("Bot", "bot_production_2"),
            "production3" => LocalizationHelper.GetStringSync("Bot", "bot_production_3"),
            _ => "",
        };
        if (titleStr == "")
            GameManager.Instance.LoadHome();
        title.GetComponent<TextMeshProUGUI>().text = titleStr;
        
        StartCoroutine(GetMissionsList());
    }

    IEnumerator GetMissionsList()
    {
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_missions"), this);
        int activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade");
        // The request path has the form bot/missions/{grade}/{type}, for example
        // bot/missions/2/production1, and HandleMissionsList receives the result. An unset grade
        // reads as 0.
        yield return GameManager.Instance.lormelinApi.GetData(
            "bot/missions/" + activeGrade + "/" + _type,
            HandleMissionsList,
            false
        );
    }

    void HandleMissionsList(JSONNode result)
    {
        // The placeholder is shown first so that an empty or failed response leaves it visible.
        // Activating it also lets the later GameObject.Find reach it, since Find ignores inactive
        // objects.
        GameObject.Find("levels_empty").SetActive(true);
        if (result.Count == 0) {
            LoadingScript.StopLoading();
            return;
        }
        try {
            // Try to get from server
            List<Mission> outpussList = new List<Mission>();
            foreach (KeyValuePair<string, JSONNode> o in result) {
                JSONArray levels = o.Value["levels"].AsArray;
                // The time is the mission's stored result, and each stars value is read as an int,
                // in order, for MissionCard to compare against that time.
                int time = o.Value["time"].AsInt;
                JSONArray stars = o.Value["stars"].AsArray;

                List<int> starsList = new List<int>();
                for (int j = 0; j < stars.Count; j++)
                {
                    starsList.Add(stars[j].AsInt);
                }

                Mission mission = new Mission
                {
                    MissionId = o.Value["mission_id"].Value,
                    MissionName = GetLocalizedTitle(o.Value),
                    IsActive = o.Value["isActive"].AsInt == 1,
                    LevelsList = new List<Level>(),
                    Stars = starsList
                };
                for (int j = 0; j < levels.Count; j++) {
                    // level_package holds a JSON string, which JsonUtility parses into a
                    // LevelWrapper. A known map name fills in MapRegistry's defaults before the
                    // copy below; an unknown one only logs a warning.
                    LevelWrapper levelWrapper = JsonUtility.FromJson<LevelWrapper>(levels[j]["level_package"].Value);

                    // Resolve map definition before constructing Level
                    if (!string.IsNullOrEmpty(levelWrapper.MapName)) {
                        var mapData = Levels.Maps.MapRegistry.Get(levelWrapper.MapName);
                        if (mapData != null) {
                            levelWrapper.ApplyMapDefaults(mapData);
                        } else {
                            Debug.LogWarning($"MapRegistry: unknown map name '{levelWrapper.MapName}'");
                        }
                    }

                    // Enum.Parse needs StartDir to be an exact Direction member name. Otherwise it
                    // throws into the catch, which stops the loop and leaves earlier cards in
                    // place.
                    Level level = new Level {
                        LevelName = levelWrapper.LevelName,
                        MapRows = levelWrapper.MapRows,
                        MapCols = levelWrapper.MapCols,
                        DragRobot = levelWrapper.DragRobot,
                        StartRow = levelWrapper.StartRow,
                        StartCol = levelWrapper.StartCol,
                        StartDir = (Direction)Enum.Parse(typeof(Direction), levelWrapper.StartDir),
                        EndRow = levelWrapper.EndRow,
                        EndCol = levelWrapper.EndCol,
                        Desc = levelWrapper.Desc,
                        MapElements = levelWrapper.MapElements,
                        MapSquares = levelWrapper.MapSquares,
                        MapObstacles = levelWrapper.MapObstacles,
                        MapStopovers = levelWrapper.MapStopovers,
                        MapExtra = levelWrapper.MapExtra,
                        MapColor = levelWrapper.MapColor
                    };
                    mission.LevelsList.Add(level);
                }
                // Only missions with at least one level get a card, which keeps MissionCard's read
                // of the first level's description in range.
                if (mission.LevelsList.Count > 0) {
                    // Create Button from prefab
                    GameObject missionButtonObject = Instantiate(buttonPrefab, canvas);

                    // Add data
                    if (!GameManager.IsStudent()) {
                        int teacherMissionTime = GameManager.Instance.GetTeacherMissionResult(mission.MissionId);
                        if (teacherMissionTime > 0) {
                            time = teacherMissionTime;
                        }
                    }
                    missionButtonObject.GetComponent<MissionCard>().SetMission(mission, _type, modal, time);
                    outpussList.Add(mission);
                }
            }
            if (outpussList.Count > 0)
                GameObject.Find("levels_empty").SetActive(false);
        }
        catch (Exception e) {
            // A parsing exception is logged here, and the remaining missions are not built.
            Debug.LogError("Failed to parse data from server. Error: " + e.Message);
        }
        LoadingScript.StopLoading();
    }

    /// <summary>
    /// The lookup tries title_ plus the current language code, then title_fr, then title, ignoring
    /// missing or empty values. With code ar and only title set, title is returned; with nothing
    /// set, the result is Mission.
    /// </summary>
    private string GetLocalizedTitle(JSONNode mission)
    {
        string langCode = LocalizationHelper.GetCurrentLanguageCode();
        string key = "title_" + langCode;

        if (mission[key] != null && !string.IsNullOrEmpty(mission[key].Value))
        {
            return mission[key].Value;
        }
        if (mission["title_fr"] != null && !string.IsNullOrEmpty(mission["title_fr"].Value))
        {
            return mission["title_fr"].Value;
        }
        if (mission["title"] != null && !string.IsNullOrEmpty(mission["title"].Value))
        {
            return mission["title"].Value;
        }

        return "Mission";
    }
}
}
