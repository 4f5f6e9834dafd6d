// The host's part: builds the scene that the engine would load, with the game's own classes, and
// runs typed commands as frames of input. Art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalneNex;
using LibTools;
using Qualatra;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Static driver that other code never instantiates: Build fills the fields below once per
    /// game, and Run and Screen then read and change them between frames.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// The layer is used twice: as the layer of each car's Plane object and as the only bit in
        /// grid.carPlaneLayer (1 &lt;&lt; 8 = 256), so both must change together.
        /// </summary>
        public const int CAR_PLANE_LAYER = 8;
        /// <summary>
        /// CarPrefab adds one rider clip per name. Screen reports the first name in this order that
        /// is playing, so the order decides which name shows when several clips play at once.
        /// </summary>
        public static readonly string[] riderClips = { "Start", "Move", "Stop", "Idle", "Interaction", "Exit" };
        /// <summary>
        /// Build sets these. Screen reads entryPage's first child to tell which menu page is up.
        /// </summary>
        static GameObject root, entryPage, optionsPage;
        /// <summary>
        /// Last pointer position sent by down, up or drag. A drag starts from here, so a drag with
        /// no earlier down starts at the origin.
        /// </summary>
        static Vector3 pointer;
        /// <summary>
        /// Button state kept across commands, so each step of a drag after "down" is sent as a
        /// pressed move.
        /// </summary>
        static bool pressed;

        /// <summary>
        /// Places the new object at local (x, y) with z 0 under parent. Callers pass the root or a
        /// child of it.
        /// </summary>
        static GameObject Make(string name, Transform parent, float x = 0, float y = 0)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>
        /// Make followed by AddComponent, for the common case of one component on its own child
        /// object.
        /// </summary>
        static T Add<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component, new()
        {
            return Make(name, parent, x, y).AddComponent<T>();
        }

        /// <summary>
        /// Placeholder clip that has only a name and a length, in seconds.
        /// </summary>
        static AudioClip Clip(string name, float length) { return new AudioClip { name = name, length = length }; }
        /// <summary>
        /// One-element list of a 120-second clip, for fields that pick a random clip from a list.
        /// </summary>
        static AudioClip[] Clips(string name) { return new[] { Clip(name, 120) }; }

        /// <summary>Builds the scene and runs its first frames; constructorMode starts the level editor.</summary>
        public static void Build(bool constructorMode)
        {
            Host.Reset();
            pointer = Vector3.zero;
            pressed = false;
            // Every object below hangs under this root.
            root = new GameObject("Scene");
            // The root stays inactive while the scene is built. As in Unity, no component's Awake
            // then runs before its fields are set. Grid's Awake calls Init, which reads
            // upperLeftPoint, lowerRightPoint, rows and cols.
            root.SetActive(false);
            Transform r = root.transform;

            GameObject cameraObject = Make("Main Camera", r);
            cameraObject.tag = "MainCamera";
            // The camera sits 10 units in front of the z = 0 plane where the board and buttons
            // lie.
            cameraObject.transform.position = new Vector3(0, 0, -10);
            Camera mainCamera = cameraObject.AddComponent<Camera>();

            Grid grid = Add<Grid>("Grid", r);
            // With the corners below, Init gives cells one unit square: (3 - -3) / 6 = 1. Cell 0
            // is centred at (-2.5, 2.5) and cell 35 at (2.5, -2.5).
            grid.rows = grid.cols = 6;
            grid.upperLeftPoint = Make("UpperLeft", grid.transform, -3, 3).transform;
            grid.lowerRightPoint = Make("LowerRight", grid.transform, 3, -3).transform;
            grid.levelNumber = Make("LevelNumber", grid.transform, 2.5f, 3.6f).transform;
            grid.carsPlane = Make("CarsPlane", r).transform;
            grid.carsCameraGameObject = Make("CarsCamera", r);
            grid.carsCameraGameObject.AddComponent<Camera>();
            grid.blocksCameraGameObject = Make("BlocksCamera", r);
            grid.blocksCameraGameObject.AddComponent<Camera>();
            grid.carPlaneLayer = new LayerMask { value = 1 << CAR_PLANE_LAYER };
            grid.lineMaterial = new Material();
            grid.bestScorePanel = Add<Renderer>("BestScorePanel", r, -2, 3.6f).gameObject;
            grid.bestClock = Add<Renderer>("BestClock", r, -1, 3.6f).gameObject;
            grid.carsMultiMeshBaker = Add<MultiMeshBaker>("CarsMeshBaker", r);
            grid.mainAudioSource = Add<AudioSource>("Music", r);
            grid.mainAudioSource.loop = true;
            grid.mainAudioClipsRandom = Clips("Main theme");
            grid.summerAudioClipsRandom = Clips("Summer theme");
            grid.autumnAudioClipsRandom = Clips("Autumn theme");
            grid.winterAudioClipsRandom = Clips("Winter theme");
            grid.springAudioClipsRandom = Clips("Spring theme");
            grid.babiesBgAudioClip = Clip("Babies background", 10);
            grid.snowImpactAudioClip = Clip("Snow impact", 1);
            grid.splashAudioClip = Clip("Splash", 1);

            // LevelGenerator takes the exit's row from its y: (3 - 0.5) / 1 = 2.5, truncated to
            // row 2. A generated main block therefore starts at cell 2 * 6 = 12.
            Add<Exit>("Exit", r, 2.5f, 0.5f);

            Seasons seasons = Add<Seasons>("Seasons", r);
            seasons.crossFadeAnimation = 0.2f;
            string[] names = { "Summer", "Autumn", "Winter", "Spring" };
            // Seasons indexes these arrays by its season order, so each array lists Summer,
            // Autumn, Winter and Spring in that order.
            seasons.levelCompletedBackgrounds = names.Select(n => new Texture { name = n + " background" }).ToArray();
            seasons.mainPlaneViewColors = new[] { new Color(1, 0, 0), new Color(1, 0.5f, 0), new Color(0, 0, 1), new Color(1, 0, 1) };
            seasons.twoCellsPlaneViewColors = new[] { new Color(1, 1, 0), new Color(0.6f, 0.3f, 0), new Color(0.5f, 0.5f, 1), new Color(0, 1, 0) };
            seasons.threeCellsPlaneViewColors = new[] { new Color(0, 1, 1), new Color(0.4f, 0.2f, 0), new Color(1, 1, 1), new Color(0.5f, 1, 0.5f) };

            Add<Solver>("Solver", r);
            Add<SolverButton>("SolverButton", r);
            Add<TextGui>("TextGui", r);

            ButtonsTouchCheck buttons = Add<ButtonsTouchCheck>("Buttons", r);
            entryPage = Make("EntryPage", buttons.transform);
            optionsPage = Make("OptionsPage", buttons.transform);
            buttons.buttonsEntryPage = new[] { Make("PlayButton", entryPage.transform, -2, -5).transform, Make("OptionsButton", entryPage.transform, 2, -5).transform };
            ButtonBack back = Add<ButtonBack>("BackButton", optionsPage.transform, 0, -5);
            buttons.buttonsOptions = new[] { back.transform };
            // ButtonsTouchCheck tests presses only against buttonsTransforms, so at first only the
            // Back button can be pressed.
            buttons.buttonsTransforms = buttons.buttonsOptions;
            // A button's hit rectangle is its scale centred on its position. PlayButton at (-2,
            // -5) covers x from -3 to -1 and y from -5.5 to -4.5. The test is strict, so a press
            // exactly on an edge misses.
            foreach (Transform b in buttons.buttonsEntryPage.Concat(buttons.buttonsOptions)) b.localScale = new Vector3(2, 1, 1);
            // With PlayButton inactive, Screen reports the options page until something turns the
            // entry page's buttons back on.
            ButtonsTouchCheck.SetActiveButtons(buttons.buttonsEntryPage, false);

            Constructor constructor = Add<Constructor>("Constructor", r);
            // Carries the --constructor flag into the level editor.
            constructor.isEnabled = constructorMode;
            constructor.cam = mainCamera;
            constructor.mainBlockCell = BlockPrefab("MainBlockPrefab");
            constructor.blockCellH = BlockPrefab("BlockHPrefab");
            constructor.blockCellV = BlockPrefab("BlockVPrefab");
            // Each car slot holds a one-element array. The main car is a horizontal two-cell car
            // with no orientation.
            constructor.mainCar = new[] { CarPrefab("MainCarPrefab", 2, true, CarView.Orientype.None) };
            constructor.car2cellsRight = new[] { CarPrefab("Car2RightPrefab", 2, true, CarView.Orientype.Right) };
            constructor.car2cellsLeft = new[] { CarPrefab("Car2LeftPrefab", 2, true, CarView.Orientype.Left) };
            constructor.car2cellsUp = new[] { CarPrefab("Car2UpPrefab", 2, false, CarView.Orientype.Up) };
            constructor.car2cellsDown = new[] { CarPrefab("Car2DownPrefab", 2, false, CarView.Orientype.Down) };
            constructor.car3cellsRight = new[] { CarPrefab("Car3RightPrefab", 3, true, CarView.Orientype.Right) };
            constructor.car3cellsLeft = new[] { CarPrefab("Car3LeftPrefab", 3, true, CarView.Orientype.Left) };
            constructor.car3cellsUp = new[] { CarPrefab("Car3UpPrefab", 3, false, CarView.Orientype.Up) };
            constructor.car3cellsDown = new[] { CarPrefab("Car3DownPrefab", 3, false, CarView.Orientype.Down) };

            // Activation is the point where the components' Awake methods can run, after all the
            // links above are in place.
            root.SetActive(true);
            // The first frame loads the level, the second puts the cars on their blocks.
            Host.Frame();
            // Build returns only after these frames, so the first Screen already shows the loaded
            // board.
            Host.Frame();
        }

        /// <summary>
        /// Block template kept inactive, so the template itself does not join the board.
        /// </summary>
        static Block BlockPrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<Block>();
        }

        /// <summary>
        /// A named 0.6-second sound on its own child object. RandomAudioClip's list holds the same
        /// single clip. Screen counts the sound as on only while this object is activeSelf.
        /// </summary>
        static GameObject Sound(string name, Transform parent)
        {
            AudioClip clip = Clip(name, 0.6f);
            AudioSource source = Add<AudioSource>(name, parent);
            source.clip = clip;
            source.gameObject.AddComponent<RandomAudioClip>().clipList = new[] { clip };
            return source.gameObject;
        }

        /// <summary>
        /// Car template: an inactive object carrying its own AudioSource, a plane sized to its
        /// cells, an animated rider, four sounds and effect objects.
        /// </summary>
        static CarView CarPrefab(string name, int cells, bool horizontal, CarView.Orientype orientype)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            CarView car = go.AddComponent<CarView>();
            car.orientype = orientype;
            car.moveFrontAnimName = car.moveBackAnimName = "Move";
            // Six keys, 2.5 down to -2.5, one per cell-centre coordinate of a 6-cell row between
            // -3 and 3, all with zero offset. The car and its PlaneView share this one list
            // instance.
            List<OffsetView> offsets = Enumerable.Range(0, 6).Select(i => new OffsetView { key = 2.5f - i, offsetVec3 = Vector3.zero }).ToList();
            car.offsetsView = offsets;

            Renderer plane = Add<Renderer>("Plane", go.transform);
            plane.gameObject.layer = CAR_PLANE_LAYER;
            plane.gameObject.AddComponent<BoxCollider>();
            plane.gameObject.AddComponent<PlaneView>().offsetsView = offsets;
            // Length along the car's axis is the cell count and width is 0.95 of a cell. A
            // vertical three-cell car gets (0.95, 3, 1).
            plane.transform.localScale = horizontal ? new Vector3(cells, 0.95f, 1) : new Vector3(0.95f, cells, 1);
            car.planeView = plane;

            Animation animation = Add<Animation>("Rider", go.transform);
            foreach (string clip in riderClips)
            {
                // Only Move loops; the other clips play once, for 0.8 s each.
                animation.AddClip(new AnimationClip { name = clip, length = 0.8f, wrapMode = "Move" == clip ? WrapMode.Loop : WrapMode.Default }, clip);
            }
            car.baby = animation.transform;
            car.idleAnims = new List<string> { "Idle" };
            car.moveAnims = new List<string> { "Move" };
            car.interactionAnimsStart = new List<string> { "Interaction" };
            car.interactionAnimsReply = new List<string> { "Interaction" };
            car.exitAnims = new List<string> { "Exit" };
            animation.gameObject.AddComponent<SummerSplashBaby>().splashEffect = Make("SplashEffect", animation.transform);
            SnowBall snow = Add<SnowBall>("SnowBall", animation.transform);
            snow.isEnabled = true;
            snow.snowBall = Make("Ball", snow.transform);
            // The ball starts hidden, so Screen lists "snowball" only once something activates it.
            snow.snowBall.SetActive(false);

            car.startSound = Sound("StartSound", go.transform);
            car.moveSound = Sound("MoveSound", go.transform);
            car.stopSound = Sound("StopSound", go.transform);
            car.hornSound = Sound("HornSound", go.transform);
            car.splashAquascooterEffect = Make("AquascooterSplash", go.transform);
            Renderer body = Add<Renderer>("Body", go.transform);
            body.gameObject.AddComponent<RandomView>().renderers = new[] { body };
            return car;
        }

        /// <summary>Runs one typed command; false for quit.</summary>
        public static bool Run(string line)
        {
            // Splits at the first space only, so "click NEXT LEVEL" gives the command "click" and
            // the argument "NEXT LEVEL". A bare command gets an empty argument.
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "down":
                case "up":
                    pointer = Point(rest);
                    pressed = "down" == words[0];
                    Input.SetMouse(pointer, pressed);
                    Host.Frame();
                    break;
                case "drag":
                    Vector3 target = Point(rest);
                    // About one step per 0.1 unit, at least one. From (0, 0) to (1, 0) is 10 steps
                    // of 0.1; a zero-length drag is one step. The last step lands exactly on the
                    // target.
                    int steps = Math.Max(1, (int)Math.Ceiling(Vector3.Distance(pointer, target) / 0.1f));
                    Vector3 from = pointer;
                    for (int i = 1; i <= steps; i++)
                    {
                        pointer = from + (target - from) * ((float)i / steps);
                        Input.SetMouse(pointer, pressed);
                        Host.Frame();
                    }
                    break;
                case "click":
                    // The label stays set for exactly one frame. A label still set after that
                    // frame means no drawn control took it, which the next line reports.
                    GUI.click = rest;
                    Host.Frame();
                    if (null != GUI.click) Console.WriteLine("no control \"" + rest + "\" on screen");
                    GUI.click = null;
                    // One more frame, so the screen shows what the click did.
                    Host.Frame();
                    break;
                case "type":
                    // The text is handed over for the next frame and is not cleared here.
                    GUI.typed = rest;
                    Host.Frame();
                    break;
                case "send":
                    // The active objects are copied to an array first, so handlers that create or
                    // destroy objects do not change the list being walked.
                    foreach (GameObject go in Host.objects.Where(g => g.activeInHierarchy).ToArray()) go.SendMessage(rest);
                    Host.Frame();
                    break;
                case "wait":
                    // Invariant culture, so "wait 1.5" reads 1.5 under any locale.
                    Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "quit":
                    Host.Quit();
                    return false;
                default:
                    // An unknown command only prints the list and keeps the loop running.
                    Console.WriteLine("commands: down X Y, drag X Y, up X Y, click LABEL, type TEXT, send NAME, wait SECONDS, quit");
                    break;
            }
            // Every command except quit keeps the loop going.
            return true;
        }

        /// <summary>
        /// Runs frames until the summed deltaTime reaches seconds. The 0.0001 margin keeps float
        /// rounding from adding a frame. With deltaTime 0.5 and 1 second, frames run at t = 0 and
        /// 0.5, then t = 1.0 stops. A wait of 0 runs none.
        /// </summary>
        public static void Wait(float seconds)
        {
            for (float t = 0; t < seconds - 0.0001f; t += Time.deltaTime) Host.Frame();
        }

        static Vector3 Point(string text)
        {
            // Expects numbers separated by single spaces. Only the first two are used, as x and y
            // with z 0.
            float[] xy = text.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xy[0], xy[1], 0);
        }

        /// <summary>
        /// Reports the name only when the object exists and is itself active, whatever its parents'
        /// state.
        /// </summary>
        static string On(GameObject go, string name) { return null != go && go.activeSelf ? " " + name : ""; }

        /// <summary>What the screen shows after the last frame.</summary>
        public static string Screen()
        {
            Grid grid = Grid.instance;
            // First line: every control label drawn in the last frame, joined by " | ".
            List<string> lines = new List<string> { "screen: " + string.Join(" | ", GUI.drawn) };
            // Null entries in the block list are skipped.
            foreach (Block b in grid.blocks.Where(b => null != b))
            {
                string car = "no car";
                CarView cv = Constructor.instance.FindCarByBlock(b);
                if (null != cv)
                {
                    Animation animation = cv.baby.GetComponent<Animation>();
                    // "-" when no rider clip is playing.
                    string playing = riderClips.FirstOrDefault(animation.IsPlaying) ?? "-";
                    AudioSource own = cv.GetComponent<AudioSource>();
                    // The car's own AudioSource counts only while it is both enabled and playing.
                    // Grid.EnableBabyBgAudio switches the enabled flag.
                    car = "car " + cv.name + " anim " + playing + " sounds:" + On(cv.startSound, "start") + On(cv.moveSound, "move")
                        + On(cv.stopSound, "stop") + On(cv.hornSound, "horn") + (own.enabled && own.isPlaying ? " " + own.clip.name : "")
                        + " effects:" + On(cv.splashAquascooterEffect, "aquascooter")
                        + On(cv.baby.GetComponent<SummerSplashBaby>().splashEffect, "splash")
                        + On(cv.baby.GetComponentInChildren<SnowBall>()?.snowBall, "snowball")
                        + (cv.planeView.enabled ? " plane " + cv.planeView.material.GetColor("_Color") : "");
                }
                // One line per block: id, " main" for the main block, its direction, its cells
                // joined by commas, then the car description.
                lines.Add(string.Format("block {0}{1} {2} cells {3} {4}", b.id, b.isMain ? " main" : "", b.direction,
                    string.Join(",", b.ij), car));
            }
            // Invariant culture, time to two decimals. Music shows the current clip's name or
            // "off".
            lines.Add(string.Format(CultureInfo.InvariantCulture, "state {0} moves {1} time {2:0.00} season {3} music {4}", grid.state,
                grid.moves.Count, grid.gameTimeDuration, Seasons.CURRENT_SEASON_STRING,
                grid.mainAudioSource.isPlaying ? grid.mainAudioSource.clip.name : "off"));
            // The record is shown only while the best-score panel's Renderer is enabled.
            lines.Add(grid.bestScorePanel.GetComponent<Renderer>().enabled
                ? string.Format(CultureInfo.InvariantCulture, "best score {0} moves {1:0.00} s", grid.bestScoreMoves, grid.bestScoreTimeDuration)
                : "best score hidden");
            // PlayButton is the entry page's first child; its own active flag decides which page
            // is named.
            lines.Add("menu " + (entryPage.transform.GetChild(0).gameObject.activeSelf ? "entry page" : "options page"));
            return string.Join(Environment.NewLine, lines);
        }
    }
}
