/*
 * Runs one level of a grid puzzle in which the player queues moves for a robot and then plays them
 * back. Start reads the current level from GameManager and builds the map, the action slots, the
 * drag box and a translucent ghost. The ghost is a copy of the robot that shows where the queued
 * moves would end. AddAction, RemoveAction, ClearActions and ToggleRepetition edit the shared
 * _actions list and _repeat count, and each edit moves the ghost. PerformActions animates the
 * robot through the list while tracking its cell, then either records the result or shows the
 * failure popup. The _inAction flag blocks every list edit while playback runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AnimationPackage;
using Challenges.Scripts;
using Lean.Gui;
using Lean.Transition;
using Lean.Transition.Method;
using SimpleJSON;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Bot
{
    public class GameController : MonoBehaviour
    {
        [Header("UI References")] public GameObject successPopup;
        public GameObject failurePopup;
        public GameObject actionBtnForward;
        public GameObject actionBtnBackward;
        public GameObject actionBtnLeft;
        public GameObject actionBtnRight;
        public TMP_Text repetitionText;
        public TMP_Text timerText;
        public TMP_Text missionTitle;
        public TMP_Text missionText;

        [Header("Map Settings")] public Transform map;
        public GameObject mapSquare;
        public Transform mapElements;
        public GameObject mapElementSquare;
        public Transform mapExtraBg;
        public GameObject mapExtraPrefab;
        public Transform controlBg;
        public GameObject controlBgSquare;
        public Transform controlActions;
        public Transform dragBox;
        public Transform bot;

        [Header("Misc")] public Transform canvas;
        public Transform settings;
        public Transform settingsZone;

        public int actionsCount;
        public int maxRepeat = 4;
        public int squareSize = 148;
        public int spacing = 12;

        #region Data Members

        /// <summary>
        /// Number of times the whole action list runs per playback; ToggleRepetition cycles it from
        /// 1 to maxRepeat.
        /// </summary>
        private int _repeat = 1;
        private int _mapRows;
        private int _mapCols;
        private int _botRow;
        private int _botCol;
        private int _endRow;
        private int _endCol;
        /// <summary>
        /// Linear cell indices (row * _mapCols + col) of the stopovers, in the order they must be
        /// visited.
        /// </summary>
        private List<int> _stopoverIndices;
        private int _stopoversVisited;
        /// <summary>
        /// Grid cell the robot occupies during playback, restarted from the start cell on each run
        /// and checked against the map bounds and obstacles.
        /// </summary>
        private int _execBotRow;
        private int _execBotCol;
        private bool _hitObstacle;

        private List<Action> _actions;
        private bool _inAction;

        private List<GameObject> _controlBgList;
        /// <summary>
        /// Index of the control slot currently highlighted during playback; it goes back to 0 at
        /// the start of each repetition.
        /// </summary>
        private int _thisControlBgList;

        private readonly Color _color = new Color(1, 1, 1, 1);
        private readonly Color _activeColor = new Color(0.5f, 0.75f, 0.5f, 1);

        private Dictionary<string, Sprite> _imageDictionary;
        /// <summary>
        /// Settings and menu button sprites from Resources "Buttons/Side", looked up by sprite name
        /// such as "SoundOn" or "MenuOpen".
        /// </summary>
        private Dictionary<string, Sprite> _imageDictionary2;
        private Sprite[] _settingsSprites;
        private Image _imageComponentButton;
        private Image _imageComponentSound;
        private Image _imageComponentGhost;
        private Image _imageComponentTurbo;

        private bool _isTimer = true;
        private float _levelTimer;

        private GameObject _phantomObject;
        private Image _phantomImage;
        private bool _isSound;
        private bool _isPhantom;
        private bool _isTurbo;

        #endregion

        #region Lifecycle Methods

        private void Start()
        {
            // The three saved settings are read before anything else, so Update and playback use
            // them from the first frame.
            _isSound = GameManager.Instance.GetSetting("sound");
            _isPhantom = GameManager.Instance.GetSetting("phantom");
            _isTurbo = GameManager.Instance.GetSetting("turbo");
            _imageDictionary2 = new Dictionary<string, Sprite>();
            _settingsSprites = Resources.LoadAll<Sprite>("Buttons/Side");

            foreach (var sprite in _settingsSprites) _imageDictionary2.TryAdd(sprite.name, sprite);

            _imageComponentButton = settings.transform.Find("Cap").GetComponent<Image>();
            _imageComponentSound = settingsZone.transform.Find("Sound/Cap").GetComponent<Image>();
            _imageComponentGhost = settingsZone.transform.Find("Ghost/Cap").GetComponent<Image>();
            _imageComponentTurbo = settingsZone.transform.Find("Turbo/Cap").GetComponent<Image>();

            // The ghost is a copy of the robot placed in dragBox and starts fully transparent;
            // Update sets its alpha every frame from _isPhantom.
            _phantomObject = Instantiate(bot.gameObject, new Vector3(0, 0, 0), Quaternion.identity, dragBox);
            _phantomObject.transform.localPosition = new Vector3(0, 0, 0);
            _phantomImage = _phantomObject.GetComponent<Image>();
            _phantomImage.color = new Color(1, 1, 1, 0);

            var missionData = GameManager.Instance.currentMissionData;
            var levelIndex = GameManager.Instance.currentMissionLevelIndex;
            // With no mission loaded the level cannot be built, so the scene goes back one step
            // and no other setup runs.
            if (missionData.MissionId == null)
            {
                Debug.LogError("Current Mission Data is null");
                GameManager.Instance.PreviousScene(1);
                return;
            }

            _mapRows = missionData.LevelsList[levelIndex].MapRows;
            _mapCols = missionData.LevelsList[levelIndex].MapCols;
            _botRow = missionData.LevelsList[levelIndex].StartRow;
            _botCol = missionData.LevelsList[levelIndex].StartCol;
            _endRow = missionData.LevelsList[levelIndex].EndRow;
            _endCol = missionData.LevelsList[levelIndex].EndCol;

            _actions = new List<Action>();

            _controlBgList = new List<GameObject>();

            // MapStopovers holds one string per cell. A numeric entry gives that cell's visit
            // order, and other entries are skipped. For example, "2" at index 7 and "1" at index 3
            // give the list [3, 7]. List.Sort is not stable, so cells sharing an order number have
            // no fixed order between them.
            var stopoverNames = missionData.LevelsList[levelIndex].MapStopovers;
            _stopoverIndices = new List<int>();
            if (stopoverNames != null)
            {
                var ordered = new List<(int order, int index)>();
                for (int i = 0; i < stopoverNames.Count; i++)
                {
                    if (string.IsNullOrEmpty(stopoverNames[i])) continue;
                    if (int.TryParse(stopoverNames[i], out int order))
                        ordered.Add((order, i));
                }

                ordered.Sort((a, b) => a.order.CompareTo(b.order));
                foreach (var o in ordered) _stopoverIndices.Add(o.index);
            }

            _imageDictionary = new Dictionary<string, Sprite>();
            // Cell, element and extra sprites all come from Resources "Maps" and are matched by
            // name; the first sprite loaded under a name is kept.
            foreach (var sprite in Resources.LoadAll<Sprite>("Maps"))
                _imageDictionary.TryAdd(sprite.name, sprite);

            dragBox.GetComponent<LeanDrag>().interactable = missionData.LevelsList[levelIndex].DragRobot;
            dragBox.GetComponent<LeanSnap>().HorizontalIntervalPixel = squareSize + spacing;
            dragBox.GetComponent<LeanSnap>().VerticalIntervalPixel = squareSize + spacing;
            // The drag box is one cell step in size, 148 + 12 = 160 by default, and snaps in steps
            // of that size.
            dragBox.GetComponent<RectTransform>().sizeDelta = new Vector2(squareSize + spacing, squareSize + spacing);
            // Offsets the box from the map centre by the start cell. With 5 columns and default
            // sizes, x = (740 + 72 - 148) / -2 = -332, plus 160 for each start column. The
            // arithmetic is integer, so an odd numerator is truncated toward zero.
            dragBox.localPosition = new Vector3(
                (squareSize * _mapCols + spacing * (_mapCols + 1) - squareSize) / -2 + _botCol * (squareSize + spacing),
                (squareSize * _mapRows + spacing * (_mapRows + 1) - squareSize) / 2 - _botRow * (squareSize + spacing),
                0);
            // With an even number of cells along an axis, cell centres fall half a step off the
            // map centre, so the snap grid is shifted by half a step (80 by default).
            if (_mapCols % 2 == 0)
                dragBox.GetComponent<LeanSnap>().HorizontalOffset = (squareSize + spacing) / 2;
            if (_mapRows % 2 == 0)
                dragBox.GetComponent<LeanSnap>().VerticalOffset = (squareSize + spacing) / 2;

            map.GetComponent<Image>().color = missionData.LevelsList[levelIndex].MapColor;
            // The map's parent is sized to all the cells plus one spacing gap on each side of
            // every cell: 5 columns give 148 * 5 + 12 * 6 = 812.
            mapElements.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(squareSize * _mapCols + spacing * (_mapCols + 1), squareSize * _mapRows + spacing * (_mapRows + 1));

            // One background slot per allowed action; playback tints these slots by position to
            // show which queued action is running.
            for (var i = 0; i < actionsCount; i++)
            {
                var controlBgSquareGo = Instantiate(controlBgSquare, controlBg);
                _controlBgList.Add(controlBgSquareGo);
            }

            missionTitle.SetText("Mission " + missionData.LevelsList[levelIndex].LevelName + " :");
            missionText.SetText(GetLocalizedDescription(missionData.LevelsList[levelIndex].Desc.ToArray()));
            var mapElementsSprites = missionData.LevelsList[levelIndex].MapElements;
            var mapSquaresSprites = missionData.LevelsList[levelIndex].MapSquares;
            var mapGrid = map.GetComponent<GridLayoutGroup>();
            var mapElementsGrid = mapElements.GetComponent<GridLayoutGroup>();

            mapGrid.constraintCount = _mapCols;
            mapGrid.cellSize = new Vector2(squareSize, squareSize);
            mapGrid.spacing = new Vector2(spacing, spacing);

            mapElementsGrid.constraintCount = _mapCols;
            mapElementsGrid.cellSize = new Vector2(squareSize, squareSize);
            mapElementsGrid.spacing = new Vector2(spacing, spacing);

            // The map is built cell by cell in row-major order, matching the grid's column count.
            // mapElementsSprites must be at least as long as mapSquaresSprites, since both are
            // read at index i.
            for (var i = 0; i < mapSquaresSprites.Count; i++)
            {
                var mapSquareGo = Instantiate(mapSquare, map);

                if (!string.IsNullOrEmpty(mapSquaresSprites[i]) &&
                    _imageDictionary.TryGetValue(mapSquaresSprites[i], out var squareSprite))
                {
                    var img = mapSquareGo.GetComponent<Image>();
                    if (img != null) img.sprite = squareSprite;
                }

                var mapElementGo = Instantiate(mapElementSquare, mapElements);
                if (!string.IsNullOrEmpty(mapElementsSprites[i]) &&
                    _imageDictionary.TryGetValue(mapElementsSprites[i], out var elementSprite))
                {
                    var img = mapElementGo.GetComponent<Image>();
                    if (img != null) img.sprite = elementSprite;
                }
                else
                {
                    // A cell with no element sprite keeps a transparent placeholder, so the
                    // element grid stays aligned with the square grid.
                    mapElementGo.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
            }

            // The robot is reset before the ghost because ResetPhantom copies the robot's position
            // and rotation.
            ResetRobot();
            ResetPhantom();

            var mapExtraSpriteName = missionData.LevelsList[levelIndex].MapExtra;
            // The optional extra image is stretched to fill mapExtraBg by anchoring it to all four
            // corners with zero offsets.
            if (!string.IsNullOrEmpty(mapExtraSpriteName) &&
                _imageDictionary.TryGetValue(mapExtraSpriteName, out var extraSprite))
            {
                var extraGo = Instantiate(mapExtraPrefab, new Vector3(0, 0, 0), Quaternion.identity, mapExtraBg);
                var img = extraGo.GetComponent<Image>();
                if (img != null) img.sprite = extraSprite;
                var rect = extraGo.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }
        }

        private void Update()
        {
            // Applied every frame, so TogglePhantom shows or hides the ghost on the next frame
            // without any other call.
            _phantomImage.color = _isPhantom ? new Color(1, 1, 1, 0.5f) : new Color(1, 1, 1, 0);
            // The timer stops for good once a level succeeds, because playback sets _isTimer to
            // false.
            if (!_isTimer) return;
            _levelTimer += Time.deltaTime;
            string timeString;
            int hours = Mathf.FloorToInt(_levelTimer / 3600);
            int minutes = Mathf.FloorToInt((_levelTimer % 3600) / 60);
            int seconds = Mathf.FloorToInt(_levelTimer % 60);
            // Leading fields are dropped while they are zero: 9 s shows "09", 75.4 s shows
            // "01:15", and 3725 s shows "01:02:05".
            if (hours > 0)
                timeString = $"{hours:00}:{minutes:00}:{seconds:00}";
            else if (minutes > 0)
                timeString = $"{minutes:00}:{seconds:00}";
            else
                timeString = $"{seconds:00}";
            timerText.SetText(timeString);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the list of action icons from scratch from _actions, then moves the ghost to
        /// match. Actions other than the four moves get no icon.
        /// </summary>
        private void UpdateActionListUI()
        {
            // Unity's Destroy takes effect at the end of the frame, so the new icons are added
            // before the old ones disappear.
            foreach (Transform child in controlActions) Destroy(child.gameObject);

            foreach (var action in _actions)
            {
                GameObject actionPrefab;
                switch (action)
                {
                    case Action.Forward:
                        actionPrefab = actionBtnForward;
                        break;
                    case Action.Backward:
                        actionPrefab = actionBtnBackward;
                        break;
                    case Action.Left:
                        actionPrefab = actionBtnLeft;
                        break;
                    case Action.Right:
                        actionPrefab = actionBtnRight;
                        break;
                    default:
                        continue;
                }

                Instantiate(actionPrefab, controlActions);
            }

            MovePhantom();
        }

        /// <summary>
        /// Sets the three setting icons in order: sound, ghost, turbo. If a sprite name is not
        /// found, the method stops there and leaves the remaining icons unchanged.
        /// </summary>
        public void UpdateSettingsUI()
        {
            var stateSound = _isSound ? "SoundOn" : "SoundOff";
            var stateGhost = _isPhantom ? "GhostOn" : "GhostOff";
            var stateTurbo = _isTurbo ? "TurboOn" : "TurboOff";

            if (string.IsNullOrEmpty(stateSound) || !_imageDictionary2.TryGetValue(stateSound, out var spriteSound))
                return;
            if (_imageComponentSound != null)
                _imageComponentSound.sprite = spriteSound;

            if (string.IsNullOrEmpty(stateGhost) || !_imageDictionary2.TryGetValue(stateGhost, out var spriteGhost))
                return;
            if (_imageComponentGhost != null)
                _imageComponentGhost.sprite = spriteGhost;

            if (string.IsNullOrEmpty(stateTurbo) || !_imageDictionary2.TryGetValue(stateTurbo, out var spriteTurbo))
                return;
            if (_imageComponentTurbo != null)
                _imageComponentTurbo.sprite = spriteTurbo;
        }

        public void UpdateSettingsButtonUI(bool isOpen)
        {
            // An open menu shows the "MenuClosed" sprite, and a closed menu shows "MenuOpen".
            var state = isOpen ? "MenuClosed" : "MenuOpen";
            if (!string.IsNullOrEmpty(state) && _imageDictionary2.TryGetValue(state, out var stateOfMenu))
                if (_imageComponentButton != null)
                    _imageComponentButton.sprite = stateOfMenu;
        }

        public void PerformActions()
        {
            // A second press during playback is ignored, so only one playback coroutine runs at a
            // time.
            if (_inAction) return;
            StartCoroutine(PerformActionsCoroutine());
        }

        private IEnumerator PerformActionsCoroutine()
        {
            _inAction = true;
            // The tracked cell restarts from the level's start cell and not from the robot's
            // current pose. This matches ResetRobot, which moves the robot to its start pose after
            // a failure.
            _execBotRow = _botRow;
            _execBotCol = _botCol;
            _stopoversVisited = 0;
            _hitObstacle = false;

            if (!_isTurbo) yield return new WaitForSeconds(0.5f);

            // One cell step converted by the canvas scale, because Translate moves in world-sized
            // steps along the robot's own axes. The final snap to target uses local units instead.
            var scaleFactor = canvas.localScale.x;
            var distance = (squareSize + spacing) * scaleFactor;

            var levelIndex = GameManager.Instance.currentMissionLevelIndex;
            var level = GameManager.Instance.currentMissionData.LevelsList[levelIndex];
            var mapObstacles = level.MapObstacles;

            bool earlyExit = false;
            for (var j = 0; j < _repeat; j++)
            {
                _thisControlBgList = 0;
                foreach (var action in _actions)
                {
                    if (_isSound) AudioManager.Instance.PlaySound("BotSFX");

                    // Turbo triples the speed, so a move lasts distance / speedFactor: 1 s
                    // normally and 1/3 s in turbo.
                    float speedFactor = _isTurbo ? 3 * distance : distance;

                    if (0 <= _thisControlBgList && _controlBgList.Count > _thisControlBgList)
                        _controlBgList[_thisControlBgList].GetComponent<Image>().color = _activeColor;

                    // Translate works in the robot's own frame, so forward is always local up and
                    // backward local down, whatever the heading.
                    var direction = action == Action.Forward ? (Vector3)Vector2.up : (Vector3)Vector2.down;

                    Vector3 direction360;
                    if (action == Action.Forward || action == Action.Backward)
                    {
                        var startRotation = bot.rotation;
                        var angleRadian = startRotation.eulerAngles.z * Mathf.Deg2Rad;
                        // The heading in map axes from the z angle: 0° gives (0, 1), which is up,
                        // and 90° gives (-1, 0), which is left. This vector sets both the snap
                        // target and the grid step.
                        direction360 = new Vector3(-Mathf.Sin(angleRadian), Mathf.Cos(angleRadian), 0);
                        if (action == Action.Backward) direction360 = -direction360;
                    }
                    else
                    {
                        direction360 = Vector3.zero;
                    }

                    var target = bot.localPosition;
                    var startTime = Time.time;
                    var startRotation2 = bot.rotation;
                    // Left turns add 90° on z and Right turns subtract 90°; the value is unused
                    // for moves.
                    var targetRotation = action == Action.Left
                        ? startRotation2 * Quaternion.Euler(0, 0, 90)
                        : startRotation2 * Quaternion.Euler(0, 0, -90);

                    float duration;
                    switch (action)
                    {
                        case Action.Left:
                        case Action.Right:
                            duration = _isTurbo ? 0.2f : 1;
                            break;
                        case Action.Forward:
                        case Action.Backward:
                            duration = distance / speedFactor;
                            target += direction360 * (squareSize + spacing);
                            break;
                        default:
                            continue;
                    }

                    // Time-based loop that advances one frame per iteration, turning by Lerp or
                    // moving by Translate. Frame timing leaves the robot slightly off, so the pose
                    // is snapped to the exact target afterwards.
                    while (Time.time < startTime + duration)
                    {
                        var t = (Time.time - startTime) / duration;

                        switch (action)
                        {
                            case Action.Left:
                            case Action.Right:
                                bot.rotation = Quaternion.Lerp(startRotation2, targetRotation, t);
                                break;
                            case Action.Forward:
                            case Action.Backward:
                                bot.Translate(direction * (speedFactor * Time.deltaTime));
                                break;
                        }

                        yield return null;
                    }

                    if (action == Action.Left || action == Action.Right)
                    {
                        bot.rotation = targetRotation;
                    }
                    else
                    {
                        bot.localPosition = target;
                        // Screen up means a lower row number, so y is negated. Heading up gives a
                        // row change of -1, and heading left gives a column change of -1.
                        var rowDelta = Mathf.RoundToInt(-direction360.y);
                        var colDelta = Mathf.RoundToInt(direction360.x);
                        _execBotRow += rowDelta;
                        _execBotCol += colDelta;

                        // Leaving the grid counts as hitting an obstacle and ends the whole
                        // playback, including any remaining repetitions.
                        if (_execBotRow < 0 || _execBotRow >= _mapRows ||
                            _execBotCol < 0 || _execBotCol >= _mapCols)
                        {
                            _hitObstacle = true;
                            earlyExit = true;
                        }
                        else
                        {
                            var linear = _execBotRow * _mapCols + _execBotCol;
                            // Any non-empty MapObstacles entry at the cell is an obstacle; a null
                            // list or a shorter list means no obstacle there.
                            if (mapObstacles != null && linear < mapObstacles.Count &&
                                !string.IsNullOrEmpty(mapObstacles[linear]))
                            {
                                _hitObstacle = true;
                                earlyExit = true;
                            }

                            // Stopovers count only in order: a cell counts only if it is the next
                            // unvisited one, so passing stopover 2 before stopover 1 does not
                            // count.
                            if (!earlyExit && _stopoversVisited < _stopoverIndices.Count &&
                                linear == _stopoverIndices[_stopoversVisited])
                            {
                                _stopoversVisited++;
                            }
                        }
                    }

                    AudioManager.Instance.StopSound("BotSFX");

                    // Without turbo there is a one-second pause after each action, before its slot
                    // highlight is cleared.
                    if (!_isTurbo) yield return new WaitForSeconds(1);

                    if (0 <= _thisControlBgList && _controlBgList.Count > _thisControlBgList)
                        _controlBgList[_thisControlBgList].GetComponent<Image>().color = _color;

                    _thisControlBgList++;
                    if (earlyExit) break;
                }

                if (earlyExit) break;
            }

            // Success needs a run with no collision, all stopovers visited, and the robot resting
            // near the end cell, as checked by IsSuccess.
            if (!_hitObstacle && IsSuccess())
            {
                _isTimer = false;
                // Adds this level's whole seconds to the mission total that is reported after the
                // last level.
                GameManager.Instance.currentMissionTotalTime += (int)_levelTimer;
                LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_saving"), this);
                if (_isSound) AudioManager.Instance.PlaySound("WinSFX");
                StartCoroutine(PostMissionData());
            }
            else
            {
                failurePopup.GetComponent<LeanWindow>().On = true;
                if (_isSound) AudioManager.Instance.PlaySound("LoseSFX");
                // After a failure the robot returns to its start pose, while the queued actions
                // stay in place.
                ResetRobot();
            }

            _inAction = false;
        }

        /// <summary>
        /// Reports the result only after the mission's last level; for earlier levels it just shows
        /// the success popup. Students post {mission, time} to "bot/response" and see the popup
        /// from the callback. Other users save the result through GameManager. The loading overlay
        /// is closed once the post or save has finished.
        /// </summary>
        private IEnumerator PostMissionData()
        {
            if (GameManager.Instance.currentMissionLevelIndex >= GameManager.Instance.currentMissionData.LevelsList.Count - 1)
            {
                var missionOffset = GameManager.Instance.currentMissionData.MissionId;
                var time = GameManager.Instance.currentMissionTotalTime;

                if (GameManager.IsStudent())
                {
                    var data = new JSONObject
                    {
                        ["mission"] = missionOffset,
                        ["time"] = time
                    };
                    yield return GameManager.Instance.lormelinApi.PostData("bot/response", HandlePostMissionData, true, data);
                }
                else
                {
                    GameManager.Instance.SaveTeacherMissionResult(missionOffset, time);
                    successPopup.GetComponent<LeanWindow>().On = true;
                }
            }
            else
            {
                successPopup.GetComponent<LeanWindow>().On = true;
            }

            LoadingScript.StopLoading();
        }

        private void HandlePostMissionData(bool obj)
        {
            if (!obj)
                Debug.LogError("Failed to post mission data");
            // The success popup opens even when the post fails; the failure is only logged.
            successPopup.GetComponent<LeanWindow>().On = true;
        }

        private void MovePhantom()
        {
            // The ghost stands where the queued actions, repeated, would take the robot from its
            // start pose, by the same steps as PerformActionsCoroutine, with no animation.
            var position = Vector3.zero;
            // The ghost's position is measured from the robot's local origin, the same origin that
            // ResetRobot uses.
            var angle = StartAngle();
            for (var j = 0; j < _repeat; j++)
                foreach (var action in _actions)
                {
                    var angleRadian = angle * Mathf.Deg2Rad;
                    // The step is computed for every action, but it only changes the position on
                    // Forward and Backward; turns change only the angle, which can grow past 360
                    // without harm.
                    var step = new Vector3(-Mathf.Sin(angleRadian), Mathf.Cos(angleRadian), 0) * (squareSize + spacing);
                    switch (action)
                    {
                        case Action.Forward: position += step; break;
                        case Action.Backward: position -= step; break;
                        case Action.Left: angle += 90; break;
                        case Action.Right: angle -= 90; break;
                    }
                }

            var rotation = _phantomObject.transform.localRotation.eulerAngles;
            _phantomObject.transform.localPosition = position;
            // Only z is replaced, keeping any x and y tilt the ghost already has.
            _phantomObject.transform.localRotation = Quaternion.Euler(rotation.x, rotation.y, angle);
        }

        public void AddAction(Action thisAction)
        {
            if (_inAction) return;
            _actions.Add(thisAction);
            UpdateActionListUI();
        }

        public void RemoveAction()
        {
            if (_inAction || _actions.Count == 0) return;
            _actions.RemoveAt(_actions.Count - 1);
            // The robot is put back at its start so that a pose left over from an earlier run does
            // not linger after the list changes.
            ResetRobot();
            UpdateActionListUI();
        }

        public void ClearActions()
        {
            if (_inAction || _actions.Count == 0) return;
            _actions.Clear();
            ResetRobot();
            UpdateActionListUI();
        }

        public void ToggleRepetition()
        {
            if (_inAction) return;
            // Cycles 1, 2, …, maxRepeat, then back to 1; with maxRepeat 4, pressing at 4 gives 1.
            if (++_repeat > maxRepeat)
                _repeat = 1;
            repetitionText.SetText(_repeat.ToString());
            MovePhantom();
        }

        /// <summary>
        /// Measured in local units from the start cell. One cell is squareSize + spacing (160 by
        /// default), so the goal two columns right and one row up is (320, 160).
        /// </summary>
        private bool IsSuccess()
        {
            if (_stopoversVisited < _stopoverIndices.Count) return false;
            // The end cell relative to the start cell; the robot's local origin is the start cell.
            var rowDiff = _endRow - _botRow;
            var colDiff = _endCol - _botCol;
            var localPos = bot.localPosition;

            // Compare against target using row/col coordinates directly in local space
            // target local pos: x = colDiff * step, y = rowDiff * -step
            var tolerance = 50f; // pixels tolerance
            var targetX = colDiff * (squareSize + spacing);
            var targetY = rowDiff * -(squareSize + spacing);
            return Mathf.Abs(localPos.x - targetX) <= tolerance &&
                   Mathf.Abs(localPos.y - targetY) <= tolerance;
        }

        private void ResetRobot()
        {
            bot.localPosition = new Vector3(0, 0, 0);
            var rotation = bot.localRotation.eulerAngles;
            bot.localRotation = Quaternion.Euler(rotation.x, rotation.y, StartAngle());

            // Replays the robot's UIAnimationPlayer after each reset.
            bot.GetComponent<UIAnimationPlayer>().Play();
        }

        /// <summary>
        /// The z heading of the level's start direction: 0° is up and 90° is left.
        /// </summary>
        private static float StartAngle()
        {
            var startDir = GameManager.Instance.currentMissionData.LevelsList[GameManager.Instance.currentMissionLevelIndex].StartDir;
            switch (startDir)
            {
                case Direction.Left:
                    return 90;
                case Direction.Right:
                    return -90;
                case Direction.Bottom:
                    return 180;
                case Direction.Top:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Puts the ghost exactly on the robot. Start calls it only after ResetRobot, so the ghost
        /// begins on the start cell.
        /// </summary>
        private void ResetPhantom()
        {
            _phantomObject.transform.localPosition = bot.localPosition;
            _phantomObject.transform.localRotation = bot.localRotation;
        }

        public void ToggleSound()
        {
            _isSound = !_isSound;
            // Each toggle saves its new value through GameManager so it carries over to later
            // levels, then redraws the setting icons.
            GameManager.Instance.SetSetting("sound", _isSound);
            UpdateSettingsUI();
        }

        public void ToggleTurbo()
        {
            _isTurbo = !_isTurbo;
            GameManager.Instance.SetSetting("turbo", _isTurbo);
            UpdateSettingsUI();
        }

        public void TogglePhantom()
        {
            _isPhantom = !_isPhantom;
            GameManager.Instance.SetSetting("phantom", _isPhantom);
            UpdateSettingsUI();
        }

        public void NextMission()
        {
            // After the last level the scene goes back one step. Otherwise the level index is
            // increased and the game scene reloads, so Start builds the next level.
            if (GameManager.Instance.currentMissionLevelIndex >=
                GameManager.Instance.currentMissionData.LevelsList.Count - 1)
            {
                GameManager.Instance.PreviousScene(1);
            }
            else
            {
                GameManager.Instance.currentMissionLevelIndex++;
                SceneManager.LoadScene("PxBotJrGameScene");
            }
        }
        
        #endregion

        /// <summary>
        /// Picks the description slot for the current language: Arabic uses slot 0, English slot 1,
        /// French and any other language slot 2. If that slot is missing or empty, it falls back to
        /// slot 2 and then to slot 0. For example, English with ["a", "", "c"] returns "c". An
        /// empty array returns "".
        /// </summary>
        private string GetLocalizedDescription(string[] descArray)
        {
            if (descArray.Length == 0)
                return "";
            string langCode = LocalizationHelper.GetCurrentLanguageCode();
            int index;
            switch (langCode)
            {
                case "en": index = 1; break;
                case "fr": index = 2; break;
                case "ar": index = 0; break;
                default:  index = 2; break;
            }
            if (index < descArray.Length && !string.IsNullOrEmpty(descArray[index]))
                return descArray[index];
            if (descArray.Length > 2 && !string.IsNullOrEmpty(descArray[2]))
                return descArray[2];
            return descArray[0];
        }
    }
}
