using System.Collections.Generic;
using System.Xml.Serialization;

namespace LibXML {
    // The saved levels, as read from and written to XML.
    public class ManagerData {
        public List<LevelData> levels = new List<LevelData> ();

        public class LevelData {
            [XmlAttribute] public int levelNumber;
            public BlockTransform mainBlock;
            public List<BlockTransform> blocks = new List<BlockTransform> ();
            // Boards saved for the solver, each a list of blocks, the main block first.
            public List<List<BlockTransform>> targetBoardsSolver = new List<List<BlockTransform>> ();
        }
    }

    // One block: its axis, length in cells and top or left cell index.
    public class BlockTransform {
        [XmlAttribute] public bool isHorizontal;
        [XmlAttribute] public int count;
        [XmlAttribute] public int startIndex;
    }
}
