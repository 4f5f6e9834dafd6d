/*
 * Keeps one ManagerData in a static instance. LoadData reads it from the Constructor's levels text
 * asset, or starts empty when there is none. ManageData and SaveTargetBoardsSolver change it from
 * the blocks now on the grid. SaveData writes it as XML into a Resources folder under dataPath,
 * creating the folder if needed. Each block is stored as axis, length and first cell.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Qualatra;

namespace LibXML {
    // Loads, edits and saves the levels file (Resources/SAVED_LEVELS.xml).
    public class GameStateData {
        public static GameStateData instance = new GameStateData ();
        public ManagerData myData = new ManagerData ();
        private static readonly XmlSerializer serializer = new XmlSerializer (typeof (ManagerData));

        public void LoadData () {
            UnityEngine.TextAsset file = Constructor.instance.xmlLevelsFile;
            myData = null == file ? new ManagerData () : (ManagerData) serializer.Deserialize (new StringReader (file.text));
        }

        public void SaveData () {
            string dir = Path.Combine (UnityEngine.Application.dataPath, "Resources");
            Directory.CreateDirectory (dir);
            using (StreamWriter writer = new StreamWriter (Path.Combine (dir, Constructor.XML_LEVEL_NAME + ".xml"))) {
                serializer.Serialize (writer, myData);
            }
        }

        // delete: removes level n. Otherwise stores the board as level n, keeping its solver targets.
        public bool ManageData (int n, bool delete) {
            ManagerData.LevelData level = FindLevel (n);
            if (delete) {
                // False when level n does not exist.
                return null != level && myData.levels.Remove (level);
            }

            List<Block> board = Board ();
            // A board without a main block is not stored. Board puts the main block first, so
            // checking the first entry is enough.
            if (0 == board.Count || !board[0].isMain) {
                return false;
            }
            if (null == level) {
                level = new ManagerData.LevelData { levelNumber = n };
                myData.levels.Add (level);
            }
            level.mainBlock = ToTransform (board[0]);
            // Replaces the level's blocks but leaves its targetBoardsSolver untouched.
            level.blocks = board.Skip (1).Select (ToTransform).ToList ();
            return true;
        }

        public bool SaveTargetBoardsSolver (int n) {
            ManagerData.LevelData level = FindLevel (n);
            List<Block> board = Board ();
            if (null == level || 0 == board.Count) {
                return false;
            }
            // Each call appends one more target board and keeps the earlier ones.
            level.targetBoardsSolver.Add (board.Select (ToTransform).ToList ());
            return true;
        }

        private ManagerData.LevelData FindLevel (int n) {
            return myData.levels.Find (l => l.levelNumber == n);
        }

        // The blocks on the board, destroyed ones left out, the main block first.
        private static List<Block> Board () {
            // Descending order on a bool puts true, the main block, first. The sort is stable, so
            // the other blocks keep their grid order.
            return Grid.instance.blocks.Where (b => null != b).OrderByDescending (b => b.isMain).ToList ();
        }

        private static BlockTransform ToTransform (Block b) {
            // The first cell is ij[0], the block's top or left cell.
            return new BlockTransform { isHorizontal = Block.DIRECTION.Horizontal == b.direction, count = b.countCells, startIndex = b.ij[0] };
        }
    }
}
