/*
 * Builds the mission list screen. Start reads the stored mission type, sets a localized title and
 * starts a coroutine that asks the server for the missions of the stored grade and type. The
 * response handler turns each mission's JSON into a Mission with its levels and creates a button
 * from the prefab under the canvas for each mission that has levels. It hides the empty-list
 * placeholder once a button exists. The loading indicator is shown in Start and stopped at the end
 * of the handler, whether or not parsing succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bot;
using SimpleJSON;
using TMPro;

namespace Bot {
/// <summary>
/// A serializable wrapper whose missions array starts empty rather than null.
/// </summary>
[Serializable]
public class Missions {
    public Mission[] missions = Array.Empty<Mission>();
}

public class MissionsListScript : MonoBehaviour
{
    public GameObject buttonPrefab;
    public Transform canvas;
    public GameObject title;
    private String _type;
    // Start is called before the first frame update
    void Start()
    {
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);
        // The stored type decides both the title and the server path; only guided and discover get
        // a title here.
        _type = PlayerPrefs.GetString("lormelin_pxjr_global_missionType");
        var titleStr = _type switch
        {
            "guided" => LocalizationHelper.GetStringSync("Activities", "activity_type_guided"),
            "discover" => LocalizationHelper.GetStringSync("Activities", "activity_type_discovery"),
            _ => "",
        };
        // An unknown type sends the player home and asks for no missions.
        if (titleStr == "")
        {
            GameManager.Instance.LoadHome();
            return;
        }
        title.GetComponent<TextMeshProUGUI>().text = titleStr;

        StartCoroutine(GetMissionsList());
    }

    IEnumerator GetMissionsList()
    {
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_missions"), this);
        int activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade");
        // The path has the form bot/missions/{grade}/{type}, for example bot/missions/3/guided,
        // and HandleMissionsList receives the result. An unset grade reads as 0.
        yield return GameManager.Instance.lormelinApi.GetData(
            "bot/missions/" + activeGrade + "/" + _type,
            HandleMissionsList,
            false
        );
    }

    void HandleMissionsList(JSONNode result)
    {
        // The placeholder is shown first so that an empty or failed response leaves it visible.
        // Activating it also lets the second GameObject.Find below locate it, since Find skips
        // inactive objects.
        GameObject.Find("levels_empty").SetActive(true);
        if (result.Count == 0) {
            LoadingScript.StopLoading();
            return;
        }
        try {
            // Try to get from server
            List<Mission> outpussList = new List<Mission>();
            // Each entry of the response is read as one mission, whatever its key.
            foreach (KeyValuePair<string, JSONNode> o in result) {
                JSONArray levels = o.Value["levels"].AsArray;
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
                    // Each level's level_package is itself a JSON string, which JsonUtility parses
                    // into a LevelWrapper. A map name known to MapRegistry applies that map's
                    // defaults before the fields are copied; an unknown name only logs a warning.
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

                    // StartDir must match a Direction member name exactly. Enum.Parse throws
                    // otherwise, which jumps to the catch and ends the loop; buttons already
                    // created stay on screen.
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
                // A mission with no levels gets no button and does not count toward hiding the
                // placeholder.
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
                    missionButtonObject.GetComponent<MissionButton>().SetMission(mission, _type, time);
                    outpussList.Add(mission);
                }
            }
            if (outpussList.Count > 0)
                GameObject.Find("levels_empty").SetActive(false);
        }
        catch (Exception e) {
            // Any exception during parsing is logged here, and the remaining missions are skipped.
            Debug.LogError("Failed to parse data from server. Error: " + e.Message);
        }
        LoadingScript.StopLoading();
    }

    /// <summary>
    /// The title is looked up as title_ plus the current language code, then title_fr, then title,
    /// skipping missing or empty values. With code de and only title_fr set, title_fr is used; with
    /// none set, the name is Mission.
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
