/*
 * Turns pointer drags over a grid into sliding blocks and rebuilds the board from saved level
 * data, acting both as an in-game level editor and as the loader used in play. When isEnabled is
 * true, each frame reads the mouse or first touch, maps it to a cell index, collects up to three
 * adjacent free cells in one row or column, draws a line through them, and on release turns two or
 * three cells into a block with a randomly chosen car. An immediate-mode window drives deleting,
 * generating, shuffling, saving, loading and solver-target storage through GameStateData.
 * LoadLevel clears the cars, builds the main block and then the others from the matching saved
 * level, and sets season, music, the best-score panel and a camera angle picked from the level
 * number. LateUpdate pushes the level label and a short-lived action message into TextGui's lists
 * every frame. Static state (instance, handStateMode, wasCameraCarsZoomAnimation) is shared with
 * other scripts and survives level reloads.
 */
#region
using QualatraLevelManager;
using LibTools;
using LibXML;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#endregion

namespace Qualatra {
    public class Constructor : MonoBehaviour {
        /// <summary>
        /// Name of the Resources asset that Awake loads as a TextAsset into xmlLevelsFile.
        /// </summary>
        public const string XML_LEVEL_NAME = "SAVED_LEVELS";
        /// <summary>
        /// Shared music and start-up counter: LoadLevel keeps the music on when it is 2, and
        /// EnableDisableMusic skips picking a track when it is 2 and moves it from 1 to 2 and from
        /// 2 to 3; any other value is left as it is here.
        /// </summary>
        public static int handStateMode = 0;

        /// <summary>
        /// While false, each successful LoadLevel crossfades the cars camera into its zoom clip;
        /// WasCameraZoom sets it true after a delay, and being static it stays true across later
        /// loads.
        /// </summary>
        public static bool wasCameraCarsZoomAnimation = false;

        /// <summary>
        /// Points to the last Constructor whose Awake ran.
        /// </summary>
        public static Constructor instance = null;
        public enum TOUCH_MODE { Init, OnDown, OnDrag, OnUp };
        /// <summary>
        /// Updated on every pointer phase by CheckMouseInput and CheckTouchInput.
        /// </summary>
        public TOUCH_MODE touchMode = TOUCH_MODE.Init;
        /// <summary>
        /// Grid cell indexes (row * cols + column) of the line being drawn, in the order they were
        /// reached; AddNewIndex stops adding at three entries.
        /// </summary>
        public List<int> indexes;
        public Camera cam;
        /// <summary>
        /// Car views created by SetCarViewSeason; ClearCarsView destroys them and empties the list.
        /// </summary>
        public List<CarView> cars;
        public TextAsset xmlLevelsFile;
        private Rect rect;
        /// <summary>
        /// Message that LateUpdate shows while startTime is positive and less than timeDuration
        /// seconds old.
        /// </summary>
        public string actionString;
        /// <summary>
        /// Time.time when actionString was last set; -1 means no message, and LateUpdate writes -1
        /// back once the message has expired.
        /// </summary>
        public float startTime;
        private Vector3 currTouchPos;
        public bool isEnabled = true;
        /// <summary>
        /// With startTime 10 the message shows until Time.time passes 11.7.
        /// </summary>
        public float timeDuration = 1.7f; //foloosit pt startTime, timpul cat se vede afisaj scris
        /// <summary>
        /// Start position and size of the editor window; DrawConstructorTool stores the rect
        /// GUILayout.Window returns, so a dragged window keeps its new place.
        /// </summary>
        private Rect windowRect = new Rect (0, 0, 333, 40);

        /// <summary>
        /// Prefab for the main block, used whether it lies horizontally or vertically.
        /// </summary>
        public Block mainBlockCell;
        public Block blockCellV;
        public Block blockCellH;

        /// <summary>
        /// Main-car prefabs; SetCarViewSeason picks one at random for the main block.
        /// </summary>
        public CarView[] mainCar;

        /// <summary>
        /// The eight arrays below hold car prefabs by length (2 or 3 cells) and facing;
        /// SetCarViewSeason picks a facing by coin flip and then one prefab from that array.
        /// </summary>
        public CarView[] car2cellsRight;
        public CarView[] car2cellsLeft;
        public CarView[] car2cellsUp;
        public CarView[] car2cellsDown;

        public CarView[] car3cellsRight;
        public CarView[] car3cellsLeft;
        public CarView[] car3cellsUp;
        public CarView[] car3cellsDown;

        /// <summary>
        /// Set from the "Is Main" toggle and passed to CreateNewObject for the next block drawn
        /// with the pointer.
        /// </summary>
        public bool isMain = false; //daca blocul e main block
        public bool isHorizontal = true; //daca blocul e orizontal sau vertical
        public string countCellsString; //daca blocul e de 2 sau 3 dreptunghiuri

        public string ijString; //linie si coloana (pozitia blocului :) )
        public string levelNumberString;

        public int countCells; //replica pentru countCellsString
        /// <summary>
        /// Used only when _InstantiateNewObject gets a negative start index: a 1-based row for
        /// horizontal blocks or a 1-based column for vertical ones, clamped to the grid before use.
        /// </summary>
        public int ij; //replica pentru ijString
        /// <summary>
        /// Level being edited or loaded; the editor window keeps it at 1 or more.
        /// </summary>
        public int levelNumber;
        /// <summary>
        /// Line drawn through the collected cells; replaced on every input frame and destroyed when
        /// the line is finished.
        /// </summary>
        private VectorLine vectorLine; //pt line vectoriala :) 

        private int _int; //scratch sa nu se mai aloce memorie de zeci / sute de ori per frame la comanda TryParse
        /// <summary>
        /// Result of the last save, delete or target-save call, used to pick the message.
        /// </summary>
        private bool _flag;

        /// <summary>
        /// Runs before Start, so the cars and indexes lists exist before the first LoadLevel
        /// reaches ClearCarsView.
        /// </summary>
        private void Awake () {
            instance = this;

            cars = new List<CarView> ();
            xmlLevelsFile = Resources.Load (XML_LEVEL_NAME) as TextAsset;
            indexes = new List<int> ();
        }

        /// <summary>
        /// Loads the saved data first because LoadLevel searches
        /// GameStateData.instance.myData.levels for the level to build.
        /// </summary>
        private void Start () {
            GameStateData.instance.LoadData ();

            // In play mode the level comes from the current group and the level inside it; the
            // editor always opens on level 1.
            if (!isEnabled) {
                LoadLevel (LevelManager.GetGlobalLevelNumber (LevelManager.GetCurrentGroup (), LevelManager.GetCurrentLevelInCurrentGroup ()));
            } else {
                LoadLevel (1);
            }
            // LoadLevel sets startTime when a level loads; putting it back to -1 hides the "Level
            // Loaded" message at start-up.
            startTime = -1;
        }

        private void Update () {
            if (isEnabled) {
                ProcessConstructorLineInput ();
            }
        }

        /// <summary>
        /// A touch takes priority, so the mouse is read only on frames with no active touch.
        /// </summary>
        private void ProcessConstructorLineInput () {
            if (Input.touchCount > 0) {
                CheckTouchInput ();
            } else {
                CheckMouseInput ();
            }
        }

        /// <summary>
        /// Draws nothing until at least two cells are collected; the points are cell centres in the
        /// order the pointer reached them, so for indexes [14, 15] the line runs from cell 14 to
        /// cell 15.
        /// </summary>
        private void RenderLineInput (Vector3 v3) //aici e cheia render line
        {
            // Destroying before the count check means a new press, which empties indexes, also
            // removes the line left from before.
            DestroyVectorLine (); //neaparat aici :)

            if (indexes.Count < 2) //vezi cate celule a atins mana si animeaza
            {
                return;
            }

            var linePoints = new Vector3[indexes.Count];

            int i = 0;

            foreach (int ii in indexes) {
                linePoints[i++] = Grid.instance.cells[ii];
            }

            // Raising the VectorCam camera's depth to 17 makes it render after cameras with a
            // lower depth, so the line is drawn over the board.
            VectorLine.SetCamera (Camera.main, true);

            vectorLine = new VectorLine ("LINE_CONSTRUCTOR_DRAW", linePoints, Grid.instance.lineMaterial, 5.5f, LineType.Continuous);

            GameObject goVecCam = GameObject.Find ("VectorCam");
            if (null != goVecCam) {
                goVecCam.GetComponent<Camera> ().depth = 17;
            }
            vectorLine.Draw (); //va disparea IN NEXT UPDATE NEXT FRAME :)
        }

        /// <summary>
        /// Sets the field to null afterwards, so calling it again, as RenderLineInput does every
        /// input frame, does nothing.
        /// </summary>
        public void DestroyVectorLine ()
        {
            if (vectorLine != null) {
                VectorLine.Destroy (ref vectorLine);
                vectorLine = null;
            }
        }

        /// <summary>
        /// The press check comes first, so the press frame starts a new line instead of counting as
        /// a drag; the release frame adds the last cell under the pointer before the block is
        /// built.
        /// </summary>
        private void CheckMouseInput () { //PE PC
            if (Input.GetMouseButtonDown (0)) {
                touchMode = TOUCH_MODE.OnDown;
                indexes.Clear ();
                NearestCell (Camera.main.ScreenToWorldPoint (Input.mousePosition));
            } else if (Input.GetMouseButtonUp (0)) {
                touchMode = TOUCH_MODE.OnUp;
                NearestCell (Camera.main.ScreenToWorldPoint (Input.mousePosition));
                CreateBlockFromLineIndexes ();
            } else if (Input.GetMouseButton (0)) {
                touchMode = TOUCH_MODE.OnDrag;
                NearestCell (Camera.main.ScreenToWorldPoint (Input.mousePosition));
            }
        }

        /// <summary>
        /// Only Began, Moved and Ended are handled; a Stationary touch adds nothing, and a Canceled
        /// touch leaves the collected cells until the next Began clears them.
        /// </summary>
        private void CheckTouchInput () { // PE ANDROID
            if (Input.GetTouch (0).phase.Equals (TouchPhase.Began)) {
                touchMode = TOUCH_MODE.OnDown;
                indexes.Clear ();
                NearestCell (Camera.main.ScreenToWorldPoint (Input.GetTouch (0).position));
            } else if (Input.GetTouch (0).phase.Equals (TouchPhase.Ended)) {
                touchMode = TOUCH_MODE.OnUp;
                NearestCell (Camera.main.ScreenToWorldPoint (Input.GetTouch (0).position));
                CreateBlockFromLineIndexes ();
            } else if (Input.GetTouch (0).phase.Equals (TouchPhase.Moved)) {
                touchMode = TOUCH_MODE.OnDrag;
                NearestCell (Camera.main.ScreenToWorldPoint (Input.GetTouch (0).position));
            }
        }

        /// <summary>
        /// Only a line of two or three cells makes a block; any other count is dropped, and the
        /// line and indexes are cleared either way.
        /// </summary>
        private void CreateBlockFromLineIndexes () {
            if (indexes.Count == 2 || indexes.Count == 3) {
                int i, j;

                // Rows are read from the first two entries before sorting; with cols 6, [14, 15]
                // gives rows 2 and 2 (horizontal) while [15, 9] gives rows 2 and 1 (vertical).
                i = indexes[0] / Grid.instance.cols;
                j = indexes[1] / Grid.instance.cols;

                // After sorting, the lowest index is the leftmost cell of a horizontal block or
                // the top cell of a vertical one, which is what _InstantiateNewObject expects as
                // the start index; [15, 9] starts at 9.
                indexes.Sort ();

                CreateNewObject (isMain, (i == j), indexes.Count, indexes[0]);

                actionString = "Success: block created !";
                startTime = Time.time;
            }
            indexes.Clear ();
            DestroyVectorLine ();
        }

        /// <summary>
        /// Turns a world point into a cell: column from the x distance right of the upper-left
        /// point, row from the y distance below it, both divided by the cell size and clamped, so a
        /// point off the grid maps to an edge cell.
        /// </summary>
        private void NearestCell (Vector3 v3) {
            int i = (int) ((v3.x - Grid.instance.upperLeftPoint.position.x) / Grid.instance.cellWidth);
            i = Mathf.Clamp (i, 0, Grid.instance.cols - 1);

            // Rows grow downward: with cellHeight 1, a point 2.4 below the upper-left point gives
            // row 2, and with cols 6 and column 3 the index is 2 * 6 + 3 = 15.
            int j = (int) ((Grid.instance.upperLeftPoint.position.y - v3.y) / Grid.instance.cellHeight);
            j = Mathf.Clamp (j, 0, Grid.instance.rows - 1);

            AddNewIndex (j * Grid.instance.cols + i);

            // Runs on every input frame, even when AddNewIndex rejected the cell, so the line is
            // always rebuilt from the current indexes.
            RenderLineInput (v3); //render vizual care episteuka 
        }

        /// <summary>
        /// Adds a cell to the line only if no block and no earlier point of the line holds it, and
        /// no block is moving; the first cell is always accepted once it passes that check.
        /// </summary>
        private void AddNewIndex (int index) {
            if (!IsEmptyIndexGrid (index) || Block.isMovingBlock) {
                return;
            }

            if (indexes.Count == 0) {
                indexes.Add (index);
                return;
            }

            if (indexes.Count > 2) {
                return;
            }

            int i, j, x, y;

            // i and j are the rows, and x and y the columns, of the last accepted cell and of the
            // new one.
            i = indexes[indexes.Count - 1] / Grid.instance.cols;
            j = index / Grid.instance.cols;

            x = indexes[indexes.Count - 1] % Grid.instance.cols;
            y = index % Grid.instance.cols;

            if (indexes.Count == 1) {
                // The second cell must share a row or column with the first and be next to it:
                // with cols 6 and first cell 14 (row 2, column 2), 15 and 8 pass, while 16 (two
                // columns over) and 21 (diagonal) are rejected.
                if ((i != j && x != y) || (Mathf.Abs (i - j) != 1 && Mathf.Abs (x - y) != 1)) {
                    return;
                }
            }

            if (indexes.Count > 1) {
                int a, b, c, d;

                a = indexes[0] / Grid.instance.cols;
                b = indexes[1] / Grid.instance.cols;

                c = indexes[0] % Grid.instance.cols;
                d = indexes[1] % Grid.instance.cols;

                // The third cell must keep the direction set by the first two and be next to the
                // last one added; after [14, 15] cell 16 is accepted, but 13 is rejected because
                // it is two columns from 15.
                if ((a == b && (i != j || Mathf.Abs (x - y) != 1)) || (c == d && (x != y || Mathf.Abs (i - j) != 1))) {
                    return;
                }
            }

            indexes.Add (index);
        }

        /// <summary>
        /// Walks every block's ij cells and then the current line, so the cost grows with the
        /// number of blocks on each call.
        /// </summary>
        private bool IsEmptyIndexGrid (int index) {
            foreach (Block b in Grid.instance.blocks) {
                foreach (int a in b.ij) {
                    if (index == a) {
                        return false;
                    }
                }
            }

            foreach (int a in indexes) {
                if (index == a) {
                    return false;
                }
            }

            return true;
        }

        private void LateUpdate () {
            // In play mode the level-completed screen hides the level label, so no entry is added.
            if (!isEnabled && null != QualatraLevelCompleted.LevelCompleted.instance) {
                return;
            }

            // Each label adds one entry to each of the six TextGui lists in the same order,
            // keeping them the same length.
            TextGui.instance.cameras.Add (null);
            TextGui.instance.alignments.Add (TextAnchor.MiddleRight);
            TextGui.instance.fontSizes.Add ((int) (TextGui.instance.fontSize * 0.255f));
            TextGui.instance.colors.Add (Color.white);

            // The editor shows its own levelNumber; play mode shows the level inside the current
            // group.
            if (isEnabled) {
                TextGui.instance.labels.Add ("Level " + levelNumber.ToString ());
            } else {
                TextGui.instance.labels.Add ("Level " + LevelManager.GetCurrentLevelInCurrentGroup ().ToString ());
            }

            TextGui.instance.positions.Add (new Vector2 (Grid.instance.levelNumber.position.x, Grid.instance.levelNumber.position.y));
            // In play mode this test always fails, so startTime is reset to -1 every frame and no
            // action message is shown.
            if (isEnabled && startTime > 0 && (Time.time - startTime <= timeDuration)) {
                TextGui.instance.cameras.Add (null);
                TextGui.instance.alignments.Add (TextAnchor.MiddleCenter);
                TextGui.instance.fontSizes.Add ((int) (TextGui.instance.fontSize * 0.73f));
                TextGui.instance.colors.Add (Color.blue);
                TextGui.instance.labels.Add (actionString);
                TextGui.instance.positions.Add (new Vector2 (0, Grid.instance.upperLeftPoint.position.y + Grid.instance.cellHeight * 0.5f));
            } else {
                startTime = -1;
            }
        }

        /// <summary>
        /// Adds 1-based row numbers just left of the grid and 1-based column numbers just above it,
        /// using the same TextGui lists as LateUpdate.
        /// </summary>
        private void DrawDebugCellNumbers () {
            for (int i = 0; i < Grid.instance.rows; i++) {
                TextGui.instance.cameras.Add (null);
                TextGui.instance.alignments.Add (TextAnchor.MiddleCenter);
                TextGui.instance.fontSizes.Add ((int) (TextGui.instance.fontSize * 0.33f));
                TextGui.instance.colors.Add (Color.blue);
                TextGui.instance.labels.Add ((i + 1).ToString ());
                TextGui.instance.positions.Add (new Vector2 (Grid.instance.upperLeftPoint.position.x - Grid.instance.cellWidth * 0.15f, Grid.instance.cells[i * Grid.instance.rows].y));
            }

            for (int j = 0; j < Grid.instance.cols; j++) {
                TextGui.instance.cameras.Add (null);
                TextGui.instance.alignments.Add (TextAnchor.MiddleCenter);
                TextGui.instance.fontSizes.Add ((int) (TextGui.instance.fontSize * 0.33f));
                TextGui.instance.colors.Add (Color.blue);
                TextGui.instance.labels.Add ((j + 1).ToString ());
                TextGui.instance.positions.Add (new Vector2 (Grid.instance.cells[j].x, Grid.instance.upperLeftPoint.position.y + Grid.instance.cellHeight * 0.15f));
            }
        }

        void OnGUI () {
            if (isEnabled) {
                DrawConstructorTool ();
            }
        }

        /// <summary>
        /// Window id 1; the returned rect is stored so the window keeps its dragged position
        /// between frames.
        /// </summary>
        void DrawConstructorTool () {
            windowRect = GUILayout.Window (1, windowRect, DoControlsWindow, "CONSTRUCTOR LEVEL");
        }

        /// <summary>
        /// Each GUILayout.Button returns true only during the event in which it is clicked, so each
        /// action runs once per click.
        /// </summary>
        void DoControlsWindow (int windowID) {
            if (GUILayout.Button ("DELETE ALL BLOCKS", GUILayout.Width (255), GUILayout.Height (35))) {
                DeleteAllBlocks (true);
            }

            if (GUILayout.Button ("DELETE LAST TOUCHED BLOCK", GUILayout.Width (255), GUILayout.Height (35))) {
                DeleteLastTouchedBlock ();
            }

            isMain = GUILayout.Toggle (isMain, "Is Main");

            // The field is refilled from levelNumber on every GUI event, so text that does not
            // parse (such as "abc" or an empty field) falls back to the last valid number.
            levelNumberString = levelNumber.ToString ();
            GUILayout.Label ("Level Number: ");
            levelNumberString = GUILayout.TextField (levelNumberString);
            levelNumber = int.TryParse (levelNumberString, out _int) ? _int : levelNumber;
            // Entering 0 or a negative number turns it into 1.
            levelNumber = Mathf.Clamp (levelNumber, 1, Int32.MaxValue);

            if (GUILayout.Button ("GENERATE BLOCKS", GUILayout.Width (255), GUILayout.Height (35))) {
                LevelGenerator.GenerateBlocks (true);
            }

            if (GUILayout.Button ("SHUFFLE BLOCKS", GUILayout.Width (255), GUILayout.Height (35))) {
                LevelGenerator.ShuffleBlocks ();
            }

            if (GUILayout.Button ("SAVE LEVEL", GUILayout.Width (125), GUILayout.Height (35))) {
                SaveLevel ();
            }

            if (GUILayout.Button ("DELETE LEVEL", GUILayout.Width (125), GUILayout.Height (35))) {
                DeleteLevel ();
            }

            if (GUILayout.Button ("LOAD LEVEL", GUILayout.Width (125), GUILayout.Height (35))) {
                LoadLevel ();
            }

            GUILayout.BeginHorizontal ();
            // Each step is clamped to 1 or more before the level is loaded; loading a number with
            // no saved level clears the board and shows "Level not found !".
            if (GUILayout.Button ("PREV LEVEL", GUILayout.Width (125), GUILayout.Height (35))) {
                levelNumber--;
                levelNumber = Mathf.Clamp (levelNumber, 1, Int32.MaxValue);
                LoadLevel ();
            }
            if (GUILayout.Button ("NEXT LEVEL", GUILayout.Width (125), GUILayout.Height (35))) {
                levelNumber++;
                levelNumber = Mathf.Clamp (levelNumber, 1, Int32.MaxValue);
                LoadLevel ();
            }
            GUILayout.EndHorizontal ();

            if (GUILayout.Button ("SAVE TARGET for SOLVER", GUILayout.Width (250), GUILayout.Height (35))) {
                SaveTargetLevel ();
            }

            // The clear button appears only when a saved level with this number exists; only the
            // first match is used, and the cleared list is written out at once.
            foreach (ManagerData.LevelData levelData in GameStateData.instance.myData.levels) {
                if (levelData.levelNumber == levelNumber) {
                    if (GUILayout.Button ("CLEAR TARGETs for SOLVER", GUILayout.Width (250), GUILayout.Height (35))) {
                        levelData.targetBoardsSolver.Clear ();
                        GameStateData.instance.SaveData ();
                    }
                    break;
                }
            }

            foreach (ManagerData.LevelData levelData in GameStateData.instance.myData.levels) {
                if (levelData.levelNumber == levelNumber) {
                    if (null != levelData.targetBoardsSolver) {
                        GUILayout.Label ("Count Solver Targets: " + levelData.targetBoardsSolver.Count);
                    }
                    break;
                }
            }

            // Called last so the buttons above get their clicks first; the rest of the window then
            // drags it.
            GUI.DragWindow ();
        }

        /// <summary>
        /// Blocks already destroyed are skipped; the message is set only when showActionString is
        /// true and at least one live block was destroyed, and the cars are removed as well.
        /// </summary>
        private void DeleteAllBlocks (bool showActionString) {
            foreach (Block block in Grid.instance.blocks) {
                if (null == block) {
                    continue;
                }
                Destroy (block.gameObject);
                if (showActionString) {
                    actionString = "Success: blockS deleted !";
                    startTime = Time.time;
                }
            }
            Grid.instance.blocks.Clear ();
            ClearCarsView ();
        }

        /// <summary>
        /// Removes the block from the grid list before destroying it and clears the static
        /// reference so the same block cannot be deleted twice.
        /// </summary>
        private void DeleteLastTouchedBlock () {
            if (null != Block.lastTouchedBlock) {
                Grid.instance.blocks.Remove (Block.lastTouchedBlock);
                Destroy (Block.lastTouchedBlock.gameObject);
                Block.lastTouchedBlock = null;
                actionString = "Success: block deleted !";
                startTime = Time.time;
            }
        }

        /// <summary>
        /// The data is written out whatever the result; a false result is reported as an empty
        /// level.
        /// </summary>
        private void SaveTargetLevel () {
            _flag = GameStateData.instance.SaveTargetBoardsSolver (levelNumber);
            GameStateData.instance.SaveData ();

            if (_flag) {
                actionString = "Success: Target Saved !";
                startTime = Time.time;
            } else {
                actionString = "Level empty !";
                startTime = Time.time;
            }
        }

        /// <summary>
        /// ManageData with false stores the current board under levelNumber; the same call with
        /// true deletes that level in DeleteLevel.
        /// </summary>
        private void SaveLevel () {
            _flag = GameStateData.instance.ManageData (levelNumber, false);
            GameStateData.instance.SaveData ();

            if (_flag) {
                actionString = "Success: Level Saved !";
                startTime = Time.time;
            } else {
                actionString = "Level empty !";
                startTime = Time.time;
            }
        }

        /// <summary>
        /// The board is cleared whether or not a saved level was found.
        /// </summary>
        private void DeleteLevel () {
            _flag = GameStateData.instance.ManageData (levelNumber, true);
            GameStateData.instance.SaveData ();

            if (_flag) {
                actionString = "Success: Level Deleted !";
                startTime = Time.time;
            } else {
                actionString = "Level not found !";
                startTime = Time.time;
            }

            DeleteAllBlocks (false);
        }

        /// <summary>
        /// When a mesh baker is set, the renderer objects of every car's RandomView are first
        /// handed to it to be deleted and Apply is called, so the combined mesh no longer shows
        /// those cars before they are destroyed.
        /// </summary>
        public void ClearCarsView () {
            if (null == cars || cars.Count == 0) {
                return;
            }

            if (null != Grid.instance && null != Grid.instance.carsMultiMeshBaker) {
                List<GameObject> listGO = new List<GameObject> ();

                foreach (CarView cv in cars) {
                    if (null == cv) {
                        continue;
                    }

                    RandomView rv = cv.GetComponentInChildren<RandomView> ();
                    if (null == rv || null == rv.renderers || rv.renderers.Length == 0) {
                        continue;
                    }

                    foreach (Renderer rr in rv.renderers) {
                        listGO.Add (rr.gameObject);
                    }
                }

                // An empty list becomes null, so nothing is passed for deletion when no car had
                // renderers.
                if (listGO.Count == 0) {
                    listGO = null;
                }

                Grid.instance.carsMultiMeshBaker.AddDeleteGameObjects (null, null != listGO ? listGO.ToArray () : null);
                Grid.instance.carsMultiMeshBaker.Apply ();
            }

            foreach (CarView cv in cars) {
                if (null == cv) {
                    continue;
                }

                // DestroyImmediate removes the cars at once, so LoadLevel can create new cars in
                // the same frame without the old ones remaining.
                DestroyImmediate (cv.gameObject);
            }
            cars.Clear ();
        }

        /// <summary>
        /// Compares blocks by reference and returns the first car linked to b; returns null when b
        /// is null, the list is empty or no car matches.
        /// </summary>
        public CarView FindCarByBlock (Block b) {
            if (null != cars && cars.Count > 0) {
                if (null != b) {
                    foreach (CarView cv in cars) {
                        if (null == cv || null == cv.block) {
                            continue;
                        }

                        if (cv.block != b) {
                            continue;
                        }

                        return cv;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Toggles all car planes together: the first car with a plane sets the new state to the
        /// opposite of its own, and every other plane gets that same state, so mixed states become
        /// uniform.
        /// </summary>
        public bool EnableDisableCarPlanes () {
            bool enablePlaneView = false;
            bool enablePlaneViewSetted = false;

            if (null != cars && cars.Count > 0) {
                foreach (CarView cv in cars) {
                    if (null == cv || null == cv.planeView) {
                        continue;
                    }

                    if (!enablePlaneViewSetted) {
                        enablePlaneViewSetted = true;
                        enablePlaneView = !cv.planeView.enabled;
                    }

                    cv.planeView.enabled = enablePlaneView;

                    // Only when enabling, the colour is set per block kind: main, then two-cell,
                    // and any other count gets the three-cell colour.
                    if (enablePlaneView) {
                        if (cv.block.isMain) {
                            cv.planeView.material.SetColor ("_Color", Seasons.instance.GetMainPlaneViewColor ());
                        } else if (cv.block.countCells == 2) {
                            cv.planeView.material.SetColor ("_Color", Seasons.instance.Get2CellsPlaneViewColor ());
                        } else {
                            cv.planeView.material.SetColor ("_Color", Seasons.instance.Get3CellsPlaneViewColor ());
                        }
                    }
                }
            }

            // Returns the new state, or false when no car has a plane; if the first plane was on,
            // all are turned off and false is returned.
            return enablePlaneView;
        }

        /// <summary>
        /// Sets the car's flag, its own renderer and the active state of each direct child to the
        /// same value.
        /// </summary>
        public void EnableCarView (CarView cv, bool flag) {
            cv.isCarEnabled = flag;

            if (null != cv && null != cv.GetComponent<Renderer> ()) {
                cv.GetComponent<Renderer> ().enabled = flag;
            }

            for (int i = 0; i < cv.transform.childCount; i++) {
                cv.transform.GetChild (i).gameObject.SetActive (flag);
            }
        }

        /// <summary>
        /// Loads the level matching the current group and level inside it, as Start does in play
        /// mode.
        /// </summary>
        public void LoadLevelEvent () {
            levelNumber = LevelManager.GetGlobalLevelNumber (LevelManager.GetCurrentGroup (), LevelManager.GetCurrentLevelInCurrentGroup ());
            LoadLevel ();
        }

        public void LoadLevel (int num) {
            levelNumber = num;
            LoadLevel ();
        }

        /// <summary>
        /// Returns true when a saved level matches levelNumber; otherwise it clears the board,
        /// shows "Level not found !" and returns false.
        /// </summary>
        bool LoadLevel () {
            // Block ids start again from 0 for every load.
            Block.lastID = 0;
            if (handStateMode != 2) { //new game BUTTON sa nu mai apeleze asta
                DisableMusic ();
            }

            if (null != QualatraLevelCompleted.LevelCompleted.instance) {
                DestroyImmediate (QualatraLevelCompleted.LevelCompleted.instance.gameObject);
            }

            // Cars go first; the blocks below are made with _InstantiateNewObject, which attaches
            // no car view.
            ClearCarsView ();

            // The cars plane goes back to the origin, no rotation and unit scale before the new
            // level is built.
            Grid.instance.carsPlane.position = new Vector3 (0f, 0f, 0f);
            Grid.instance.carsPlane.rotation = Quaternion.Euler (new Vector3 (0f, 0f, 0f));
            Grid.instance.carsPlane.localScale = new Vector3 (1f, 1f, 1f);

            foreach (ManagerData.LevelData levelDataInList in GameStateData.instance.myData.levels) {
                if (levelDataInList.levelNumber != levelNumber) {
                    continue;
                }

                Grid.instance.Init ();

                Block newObject;

                // The main block is built before the other blocks, from the level's saved
                // orientation, length and start cell.
                newObject = _InstantiateNewObject (true, levelDataInList.mainBlock.isHorizontal, levelDataInList.mainBlock.count, levelDataInList.mainBlock.startIndex);
                newObject.Init ();

                foreach (BlockTransform levelBlockInList in levelDataInList.blocks) {
                    newObject = _InstantiateNewObject (false, levelBlockInList.isHorizontal, levelBlockInList.count, levelBlockInList.startIndex);
                    newObject.Init ();
                }

                Seasons.SetSeason ();
                EnableDisableMusic ();

                actionString = "Success: Level Loaded !";
                startTime = Time.time;

                // Clears the solver's stored moves so none are kept from the previous level.
                Solver.instance.solutionMoves.Clear ();

                SetBestScorePanelStatus ();


                int currentSector = 0; //0,1,2,3
                if (null != Grid.instance && null != Grid.instance.carsCameraGameObject && null != Grid.instance.blocksCameraGameObject) {
                    // Levels cycle through four camera sectors: levels 1, 5, 9 use sector 0 and
                    // level 6 uses sector 1, which places the cars camera at (9.4, -1, 5) and sets
                    // the blocks camera's z rotation to 90 while keeping its x and y.
                    currentSector = (levelNumber - 1) % 4;

                    var eulerAngles = new Vector3 (330, 0, 0);
                    var position = Grid.instance.carsCameraGameObject.transform.position;
                    float planeEuler = 0;
                    switch (currentSector) {
                        case 0:
                            eulerAngles = new Vector3 (330, 0, 0);
                            planeEuler = 0;
                            position = new Vector3 (0.35f, -10, 6);
                            break;
                        case 1:
                            eulerAngles = new Vector3 (0, 330, 90);
                            planeEuler = 90;
                            position = new Vector3 (9.4f, -1, 5);
                            break;
                        case 2:
                            eulerAngles = new Vector3 (30, 0, 180);
                            planeEuler = 180;
                            position = new Vector3 (0.4f, 8.5f, 5);
                            break;
                        case 3:
                            eulerAngles = new Vector3 (0, 30, 270);
                            planeEuler = 270;
                            position = new Vector3 (-9, -1, 5);
                            break;
                    }
                    Grid.instance.carsCameraGameObject.transform.position = position;
                    Grid.instance.carsCameraGameObject.transform.rotation = Quaternion.Euler (eulerAngles);
                    eulerAngles = Grid.instance.blocksCameraGameObject.transform.eulerAngles;
                    eulerAngles.z = planeEuler;
                    Grid.instance.blocksCameraGameObject.transform.rotation = Quaternion.Euler (eulerAngles);
                }






                if (null != Grid.instance
                    && null != Grid.instance.carsCameraGameObject
                    && null != Grid.instance.carsCameraGameObject.GetComponent<Camera> ()
                    && null != Grid.instance.carsCameraGameObject.GetComponent<Animation> ()
                    && false == wasCameraCarsZoomAnimation) {

                    // The coroutine starts before the crossfade and sets the flag only after its
                    // delay, so a second load inside that delay plays the zoom again.
                    StartCoroutine (WasCameraZoom ());

                    Animation myAnim = Grid.instance.carsCameraGameObject.GetComponent<Animation> ();
                    // The clip name joins the sector and the main block's start index minus 11;
                    // sector 1 with a start index of 12 gives "CameraCarsAnimation_1_1".
                    myAnim.CrossFade ("CameraCarsAnimation_" + currentSector + "_" + (levelDataInList.mainBlock.startIndex - 11), 0.1f);
                }

                return true;
            }

            actionString = "Level not found !";
            startTime = Time.time;

            DeleteAllBlocks (false);
            return false;
        }

        /// <summary>
        /// Waits longer while the hand is shown, then marks the zoom as done so later loads skip
        /// it.
        /// </summary>
        IEnumerator WasCameraZoom () {
            float sec = 0;
            if (Hand.IsHandEnabled ()) {
                sec = Hand.instance.secondsToWait + 0.17f; //+fraction ca sa fie sigur :)
            } else {
                sec = 0.1f;
            }
            yield return new WaitForSeconds (sec);
            wasCameraCarsZoomAnimation = true;
        }

        /// <summary>
        /// Destroys any existing MusicController object first; then, unless handStateMode is 2,
        /// picks a random track for the current season, falling back to the main list when that
        /// season's list is empty.
        /// </summary>
        public static void EnableDisableMusic () {
            if (null != QualatraTools.MusicController.instance) {
                DestroyImmediate (QualatraTools.MusicController.instance.gameObject);
            }

            if (handStateMode != 2) { //fara piesa la prima aparitie
                //e apelat de blocking car si in loadlevel :)
                if ("SUMMER" == Seasons.GetCurrentSeason ()) {
                    if (Grid.instance.summerAudioClipsRandom.Length > 0) {
                        // UnityEngine.Random.Range with int arguments excludes the maximum, so the
                        // index is always inside the array; if both lists are empty, or the season
                        // matches none of the four, the current clip is kept.
                        Grid.instance.mainAudioSource.clip = Grid.instance.summerAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.summerAudioClipsRandom.Length)];
                    } else if (Grid.instance.mainAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.mainAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.mainAudioClipsRandom.Length)];
                    }
                } else if ("AUTUMN" == Seasons.GetCurrentSeason ()) {
                    if (Grid.instance.autumnAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.autumnAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.autumnAudioClipsRandom.Length)];
                    } else if (Grid.instance.mainAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.mainAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.mainAudioClipsRandom.Length)];
                    }
                } else if ("WINTER" == Seasons.GetCurrentSeason ()) {
                    if (Grid.instance.winterAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.winterAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.winterAudioClipsRandom.Length)];
                    } else if (Grid.instance.mainAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.mainAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.mainAudioClipsRandom.Length)];
                    }
                } else if ("SPRING" == Seasons.GetCurrentSeason ()) {
                    if (Grid.instance.springAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.springAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.springAudioClipsRandom.Length)];
                    } else if (Grid.instance.mainAudioClipsRandom.Length > 0) {
                        Grid.instance.mainAudioSource.clip = Grid.instance.mainAudioClipsRandom[UnityEngine.Random.Range (0, Grid.instance.mainAudioClipsRandom.Length)];
                    }
                }

                // A missing "MusicActive" setting counts as 1, turning the background audio on;
                // the second audio is turned off in both cases.
                if (1 == UnityEngine.PlayerPrefs.GetInt ("MusicActive", 1)) {
                    Grid.instance.EnableBgAudio (true);
                    Grid.instance.EnableBabyBgAudio (false);
                } else {
                    Grid.instance.EnableBgAudio (false);
                    Grid.instance.EnableBabyBgAudio (false);
                }
            }

            // With mode 1 a track is picked and the mode becomes 2; the next call picks nothing
            // and moves it to 3, after which it stays 3 and a track is picked on every call.
            if (handStateMode == 1) {
                handStateMode++;
            } else if (handStateMode == 2) {
                handStateMode++;
            }
        }

        public static void DisableMusic () {
            Grid.instance.EnableBgAudio (false);
            Grid.instance.EnableBabyBgAudio (false);
        }

        /// <summary>
        /// In play mode it reads the best moves and time saved under keys such as BEST_SCORE_TAG +
        /// "_Group_2_Level_5_MOVES"; missing keys give -1, and the panel is shown only when both
        /// values are positive.
        /// </summary>
        public void SetBestScorePanelStatus () {
            if (!isEnabled) {
                int group = LevelManager.GetCurrentGroup ();
                int level = LevelManager.GetCurrentLevelInCurrentGroup ();

                int bestScoreMoves = LevelManager.GetInt (Grid.BEST_SCORE_TAG + "_Group_" + group + "_Level_" + level + "_MOVES", -1);
                float bestScoreTimeDuration = LevelManager.GetFloat (Grid.BEST_SCORE_TAG + "_Group_" + group + "_Level_" + level + "_TIME", -1f);

                if (bestScoreMoves <= 0 || bestScoreTimeDuration <= 0) {
                    Grid.instance.bestScorePanel.GetComponent<Renderer> ().enabled = false;
                    Grid.instance.bestClock.GetComponent<Renderer> ().enabled = false;
                } else {
                    Grid.instance.bestScorePanel.GetComponent<Renderer> ().enabled = true;
                    Grid.instance.bestClock.GetComponent<Renderer> ().enabled = true;

                    // When the panel is hidden these grid values are not changed.
                    Grid.instance.bestScoreMoves = bestScoreMoves;
                    Grid.instance.bestScoreTimeDuration = bestScoreTimeDuration;
                }
            } else {
                Grid.instance.bestScorePanel.GetComponent<Renderer> ().enabled = false;
                Grid.instance.bestClock.GetComponent<Renderer> ().enabled = false;
            }
        }

        /// <summary>
        /// Main blocks always use the main prefab; other blocks use the horizontal or vertical
        /// prefab, and the new block's isMain follows the main argument.
        /// </summary>
        private Block _InstantiateNewObject (bool main, bool horizontal, int count, int startIndex) {
            Block newObject;

            if (main) {
                newObject = Instantiate (mainBlockCell);
                newObject.isMain = true;
            } else {
                if (horizontal) {
                    newObject = Instantiate (blockCellH);
                } else {
                    newObject = Instantiate (blockCellV);
                }
                newObject.isMain = false;
            }

            if (horizontal) {
                // The block is count cells long and 95% of a cell wide; with cellWidth 1 and count
                // 3 the scale is (3, 0.95 * cellHeight), and the z scale is copied from this
                // object.
                newObject.transform.localScale = new Vector3 (Grid.instance.cellWidth * count, Grid.instance.cellHeight * 0.95f, transform.localScale.z);
                newObject.scaleWidth = newObject.transform.localScale.x;
                newObject.scaleHeight = newObject.transform.localScale.y;

                // With a negative start index the block is placed in row ij at each column from
                // the left and stays at the first spot where CheckRectIntersect is false; if every
                // spot intersects, it stays at the last one tried.
                if (startIndex < 0) {
                    ij = Mathf.Clamp (ij, 1, Grid.instance.rows);

                    for (int i = 0; i < Grid.instance.cols; i++) {
                        newObject.transform.position = new Vector3 (Grid.instance.cells[(ij - 1) * Grid.instance.cols + i].x - Grid.instance.cellWidth * 0.5f + newObject.transform.localScale.x * 0.5f, Grid.instance.cells[(ij - 1) * Grid.instance.cols].y, newObject.transform.position.z);

                        if (!newObject.CheckRectIntersect ()) {
                            break;
                        }
                    }
                } else {
                    // The left edge lines up with the left edge of the start cell: x = cell x -
                    // 0.5 + 1.5 = cell x + 1 for a three-cell block with cellWidth 1, the centre
                    // of its middle cell.
                    newObject.transform.position = new Vector3 (Grid.instance.cells[startIndex].x - Grid.instance.cellWidth * 0.5f + newObject.transform.localScale.x * 0.5f, Grid.instance.cells[startIndex].y, newObject.transform.position.z);
                }
            } else {
                newObject.transform.localScale = new Vector3 (Grid.instance.cellWidth * 0.95f, Grid.instance.cellHeight * count, transform.localScale.z);
                newObject.scaleWidth = newObject.transform.localScale.x;
                newObject.scaleHeight = newObject.transform.localScale.y;

                // The vertical case does the same down column ij, trying rows from the top.
                if (startIndex < 0) {
                    ij = Mathf.Clamp (ij, 1, Grid.instance.cols);

                    for (int i = 0; i < Grid.instance.rows; i++) {
                        newObject.transform.position = new Vector3 (Grid.instance.cells[(ij - 1)].x, Grid.instance.cells[i * Grid.instance.cols + (ij - 1)].y + Grid.instance.cellHeight * 0.5f - newObject.transform.localScale.y * 0.5f, newObject.transform.position.z);

                        if (!newObject.CheckRectIntersect ()) {
                            break;
                        }
                    }

                } else {
                    // The top edge lines up with the top of the start cell, so the block reaches
                    // down over the next cells.
                    newObject.transform.position = new Vector3 (Grid.instance.cells[startIndex].x, Grid.instance.cells[startIndex].y + Grid.instance.cellHeight * 0.5f - newObject.transform.localScale.y * 0.5f, newObject.transform.position.z);
                }

            }

            newObject.transform.parent = transform;
            // The name's "Prefab(Clone)" part is replaced by the current block count, so with four
            // blocks on the grid "XPrefab(Clone)" becomes "X4".
            newObject.name = newObject.name.Replace ("Prefab(Clone)", Grid.instance.blocks.Count.ToString ());
            newObject.Init ();

            // Each block is listed once, even if Init or CheckRectIntersect already added it.
            if (!Grid.instance.blocks.Contains (newObject)) {
                Grid.instance.blocks.Add (newObject);
            }

            return newObject;
        }

        /// <summary>
        /// The path used for blocks drawn with the pointer: it builds the block and then gives it a
        /// car.
        /// </summary>
        public Block CreateNewObject (bool main, bool horizontal, int count, int startIndex) {
            Block newObject = _InstantiateNewObject (main, horizontal, count, startIndex);
            SetCarViewSeason (newObject);
            return newObject;
        }

        /// <summary>
        /// Replaces any car already linked to the block; DestroyImmediate leaves its entry in cars,
        /// but that entry then compares equal to null, which the loops in this class skip.
        /// </summary>
        public void SetCarViewSeason (Block b) {
            CarView cv = FindCarByBlock (b);
            if (null != cv) {
                DestroyImmediate (cv.gameObject);
                cv = null;
            }

            if (b.isMain) {
                cv = Instantiate (mainCar[UnityEngine.Random.Range (0, mainCar.Length)]);
            } else if (b.countCells == 2) {
                if (b.direction == Block.DIRECTION.Horizontal) {
                    // Range(0, 1234) yields 0 to 1233, 617 even and 617 odd values, so each facing
                    // is picked with equal chance.
                    if (UnityEngine.Random.Range (0, 1234) % 2 == 0) {
                        cv = Instantiate (car2cellsLeft[UnityEngine.Random.Range (0, car2cellsLeft.Length)]);
                    } else {
                        cv = Instantiate (car2cellsRight[UnityEngine.Random.Range (0, car2cellsRight.Length)]);
                    }
                } else if (UnityEngine.Random.Range (0, 1234) % 2 == 0) {
                    cv = Instantiate (car2cellsUp[UnityEngine.Random.Range (0, car2cellsUp.Length)]);
                } else {
                    cv = Instantiate (car2cellsDown[UnityEngine.Random.Range (0, car2cellsDown.Length)]);
                }
            } else if (b.countCells == 3) {
                if (b.direction == Block.DIRECTION.Horizontal) {
                    if (UnityEngine.Random.Range (0, 1234) % 2 == 0) {
                        cv = Instantiate (car3cellsLeft[UnityEngine.Random.Range (0, car3cellsLeft.Length)]);
                    } else {
                        cv = Instantiate (car3cellsRight[UnityEngine.Random.Range (0, car3cellsRight.Length)]);
                    }
                } else if (UnityEngine.Random.Range (0, 1234) % 2 == 0) {
                    cv = Instantiate (car3cellsUp[UnityEngine.Random.Range (0, car3cellsUp.Length)]);
                } else {
                    cv = Instantiate (car3cellsDown[UnityEngine.Random.Range (0, car3cellsDown.Length)]);
                }
            }

            // The new car gets the block's id in its name, is placed under the cars plane, starts
            // with its plane hidden and its AudioSource stopped and disabled, and is added to
            // cars.
            if (null != cv) {
                cv.block = b;
                cv.name = cv.name.Replace ("(Clone)", b.id.ToString ());
                cv.transform.parent = Grid.instance.carsPlane;
                cv.planeView.enabled = false;
                if (null != cv.GetComponent<AudioSource> ()) {
                    cv.GetComponent<AudioSource> ().Stop ();
                    cv.GetComponent<AudioSource> ().enabled = false;
                }
                cars.Add (cv);
            }

            // b.cv is set even when no car was made, which happens for a non-main block whose
            // countCells is neither 2 nor 3.
            b.cv = cv;
            b.DisableAllSounds ();
        }

        /// <summary>
        /// Unity calls this before the application quits, so stored preferences are saved on exit.
        /// </summary>
        public void OnApplicationQuit () {
            QualatraTools.PlayerPrefs.Save ();
        }
    }
}
