/*
 * Base class for the test classes. It snapshots the shipped levels file and the prefs file when a
 * test object is made and writes them back on dispose. It also resets the prefs and the static
 * game flags before each test. Its helpers turn coordinates into scene command strings and read
 * blocks, cars and the board back out.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using Qualatra;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Keeps the shipped levels and the prefs as found; each test starts from clean prefs and statics.
    public abstract class GameTest : IDisposable
    {
        static readonly string LevelsFile = Path.Combine(Application.dataPath, "Resources", "SAVED_LEVELS.xml");
        /// <summary>
        /// Field initializers run before the constructor body, so both snapshots are taken before
        /// SetPrefs deletes the prefs file.
        /// </summary>
        readonly byte[] levels = File.ReadAllBytes(LevelsFile);
        /// <summary>
        /// Null means there was no prefs file, and Dispose then deletes the one the test created.
        /// </summary>
        readonly byte[] prefs = File.Exists(PlayerPrefs.FilePath) ? File.ReadAllBytes(PlayerPrefs.FilePath) : null;

        protected GameTest()
        {
            SetPrefs();
            Block.lastTouchedBlock = null;
            Block.isMovingBlock = Block.wasHandTutorial = false;
            Constructor.handStateMode = 0;
            Constructor.wasCameraCarsZoomAnimation = false;
            GUI.click = GUI.typed = null;
        }

        public void Dispose()
        {
            File.WriteAllBytes(LevelsFile, levels);
            if (null == prefs) File.Delete(PlayerPrefs.FilePath);
            else File.WriteAllBytes(PlayerPrefs.FilePath, prefs);
            Host.Reset();
        }

        /// <summary>Replaces the prefs file with these key, value pairs (int or float).</summary>
        protected static void SetPrefs(params object[] kv)
        {
            // Called with no pairs, it leaves no prefs file at all and saves nothing.
            File.Delete(PlayerPrefs.FilePath);
            Host.Reset();
            for (int i = 0; i < kv.Length; i += 2)
            {
                // Pairs must be complete, and each value must be a boxed int or float; a double
                // such as 9.5 without the f suffix fails the float unboxing cast.
                if (kv[i + 1] is int n) PlayerPrefs.SetInt((string)kv[i], n);
                else PlayerPrefs.SetFloat((string)kv[i], (float)kv[i + 1]);
            }
            if (kv.Length > 0) PlayerPrefs.Save();
        }

        protected static Grid G { get { return Grid.instance; } }
        protected static Constructor C { get { return Constructor.instance; } }

        protected static void Run(string command, params float[] xy)
        {
            // Formats with the invariant culture so a float always prints with a dot: Run("down",
            // 0.5f, 1) sends "down 0.5 1".
            Scene.Run(command + string.Concat(xy.Select(v => " " + v.ToString(CultureInfo.InvariantCulture))));
        }

        protected static void Drag(float x1, float y1, float x2, float y2)
        {
            // Presses at the start point, makes one drag step straight to the end point, then
            // releases there.
            Run("down", x1, y1);
            Run("drag", x2, y2);
            Run("up", x2, y2);
        }

        protected static void Click(string label) { Scene.Run("click " + label); }

        /// <summary>Level 1: the blocker down, then the main car to the exit.</summary>
        protected static void Solve()
        {
            Drag(0.5f, 1, 0.5f, -3);
            Drag(-2, 0.5f, 3, 0.5f);
        }

        /// <summary>
        /// Skips null entries and returns null when no block holds the cell.
        /// </summary>
        protected static Block At(int cell) { return G.blocks.FirstOrDefault(b => null != b && b.ij.Contains(cell)); }
        protected static int[] Ij(Block b) { return b.ij.ToArray(); }
        protected static CarView Car(Block b) { return C.FindCarByBlock(b); }
        protected static bool Alive(UnityEngine.Object o) { return null != o; }
        /// <summary>
        /// Joins blocks with spaces and their cells with commas, as in "12,13 9,15 18,24".
        /// </summary>
        protected static string Board() { return string.Join(" ", G.blocks.Select(b => string.Join(",", b.ij))); }
    }
}
