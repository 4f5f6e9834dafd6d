/*
 * Drives the level editor through scripted pointer and GUI commands and checks the board it
 * produces: drawing blocks, deleting them, loading, saving and deleting levels, generating and
 * shuffling boards, and storing solver targets. Each test first rebuilds the scene in editor mode,
 * then reads the results from the grid's block list, the cars and the texts the GUI drew. Cells
 * are numbered row by row on a board six cells wide, so cell / 6 is the row and cell % 6 is the
 * column.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using LibXML;
using Qualatra;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EditorTests : GameTest
    {
        [Fact]
        public void DrawingALineCreatesABlockWithItsCar()
        {
            // The editor scene starts with four blocks, which is why one drawn line makes the
            // count five.
            Scene.Build(true);
            // By the cells asserted below, x -1.5 and y -1.5 fall on cell 25 (column 1, row 4) and
            // x 0.5 on column 3, so this line covers cells 25 to 27.
            Drag(-1.5f, -1.5f, 0.5f, -1.5f);
            Block made = G.blocks.Last();
            Assert.Equal(5, G.blocks.Count);
            Assert.Equal(new[] { 25, 26, 27 }, Ij(made));
            Assert.False(made.isMain);
            Assert.Equal(Block.DIRECTION.Horizontal, made.direction);
            Assert.True(Alive(Car(made)));
            // The toggle applies to lines drawn after it, so the next line becomes the main block
            // and gets the main car prefab.
            Click("Is Main");
            Assert.Contains("[x] Is Main", GUI.drawn);
            Drag(-2.5f, 2.5f, -1.5f, 2.5f);
            made = G.blocks.Last();
            Assert.Equal(new[] { 0, 1 }, Ij(made));
            Assert.True(made.isMain);
            Assert.StartsWith("MainCarPrefab", Car(made).name);
            // The success text is still shown 1.6 seconds after the block was made and is gone by
            // 1.8 seconds.
            Scene.Wait(1.6f);
            Assert.Contains("Success: block created !", GUI.drawn);
            Scene.Wait(0.2f);
            Assert.DoesNotContain("Success: block created !", GUI.drawn);
        }

        [Fact]
        public void DeleteLastTouchedBlockAndDeleteAllBlocks()
        {
            Scene.Build(true);
            // No block has been touched yet, so this click leaves all four blocks in place.
            Click("DELETE LAST TOUCHED BLOCK");
            Assert.Equal(4, G.blocks.Count);
            Block h3 = At(30);
            // Point -1.5, -2.5 is cell 31, which lies inside the three-cell block that starts at
            // 30, so that block becomes the last touched one.
            Run("down", -1.5f, -2.5f);
            Run("up", -1.5f, -2.5f);
            Click("DELETE LAST TOUCHED BLOCK");
            Assert.Equal("12,13 9,15 18,24", Board());
            Assert.False(Alive(h3));
            Assert.Contains("Success: block deleted !", GUI.drawn);
            Click("DELETE ALL BLOCKS");
            Assert.Empty(G.blocks);
            Assert.Empty(C.cars);
            Assert.Contains("Success: blockS deleted !", GUI.drawn);
        }

        [Fact]
        public void LevelNumberFieldLoadPrevAndNext()
        {
            Scene.Build(true);
            Scene.Run("type 3");
            Click("LOAD LEVEL");
            const string level3 = "12,13 2,8,14 30,31,32 29,35 16,22 3,4 18,19";
            Assert.Equal(level3, Board());
            Assert.Contains("Level 3", GUI.drawn);
            // Level 4 is expected to have nine blocks with the main block first at 13,14, and its
            // number is drawn as "{4}".
            Click("NEXT LEVEL");
            Assert.Equal(9, G.blocks.Count);
            Assert.Equal(new[] { 13, 14 }, Ij(G.blocks[0]));
            Assert.Contains("{4}", GUI.drawn);
            Click("PREV LEVEL");
            Assert.Equal(level3, Board());
            Assert.All(G.blocks, b => Assert.True(Alive(Car(b))));
        }

        [Fact]
        public void GenerateAndShuffleMakeLegalBoards()
        {
            Scene.Build(true);
            // A fixed seed makes the generated board the same on every run, so the cells asserted
            // below hold.
            UnityEngine.Random.InitState(7);
            Click("GENERATE BLOCKS");
            Assert.True(G.blocks[0].isMain);
            Assert.Equal(new[] { 12, 13 }, Ij(G.blocks[0]));
            Assert.True(G.blocks.Count > 4);
            AssertLegal();
            // No horizontal block other than the main one may start in row 2, which is the main
            // block's row.
            Assert.All(G.blocks.Skip(1), b => Assert.False(Block.DIRECTION.Horizontal == b.direction && 2 == b.ij[0] / 6));
            Assert.All(G.blocks, b => Assert.True(Alive(Car(b))));
            string before = Board();
            // Records each block's row or column before the shuffle, because the shuffle may only
            // move blocks along their own line.
            Dictionary<Block, int> lines = G.blocks.ToDictionary(b => b, Line);
            Click("SHUFFLE BLOCKS");
            AssertLegal();
            Assert.NotEqual(before, Board());
            Assert.All(G.blocks, b => Assert.Equal(lines[b], Line(b)));
        }

        /// <summary>
        /// Maps a block to one number for its line: the row, 0 to 5, for a horizontal block, and 10
        /// plus the column for a vertical one, so rows and columns never collide. A vertical block
        /// starting at 9 gives 10 + 3 = 13.
        /// </summary>
        static int Line(Block b) { return Block.DIRECTION.Horizontal == b.direction ? b.ij[0] / 6 : 10 + b.ij[0] % 6; }

        /// <summary>
        /// Checks that no cell is used twice and that every block is a run of countCells cells,
        /// stepping by 1 across or by 6 down.
        /// </summary>
        static void AssertLegal()
        {
            List<int> cells = G.blocks.SelectMany(b => b.ij).ToList();
            Assert.Equal(cells.Count, cells.Distinct().Count());
            foreach (Block b in G.blocks)
            {
                int step = Block.DIRECTION.Horizontal == b.direction ? 1 : 6;
                Assert.Equal(Enumerable.Range(0, b.countCells).Select(k => b.ij[0] + k * step), b.ij);
                // A horizontal run must not wrap: cells 5 and 6 would give rows 0 and 1 and fail.
                if (1 == step) Assert.Equal(b.ij[0] / 6, b.ij.Last() / 6);
            }
        }

        [Fact]
        public void SaveLevelAndDeleteLevel()
        {
            Scene.Build(true);
            Drag(-1.5f, -1.5f, 0.5f, -1.5f);
            string board = Board();
            Scene.Run("type 7");
            Click("SAVE LEVEL");
            Assert.Contains("Success: Level Saved !", GUI.drawn);
            // The rebuild reloads data from the saved files, so finding level 7 again shows that
            // it was written and not only held in memory.
            Scene.Build(true);
            Scene.Run("type 7");
            Click("LOAD LEVEL");
            Assert.Equal(board, Board());
            Click("DELETE LEVEL");
            Assert.Contains("Success: Level Deleted !", GUI.drawn);
            Assert.Empty(G.blocks);
            // After the delete and a rebuild, only the four stored levels remain.
            Scene.Build(true);
            Assert.Equal(new[] { 1, 2, 3, 4 }, GameStateData.instance.myData.levels.Select(l => l.levelNumber));
        }

        [Fact]
        public void SolverTargetsSaveClearAndCount()
        {
            Scene.Build(true);
            Assert.Contains("Count Solver Targets: 0", GUI.drawn);
            // The target stores the start cell of each current block in board order, so the saved
            // target lists 12, 9, 30 and 18.
            Click("SAVE TARGET for SOLVER");
            Assert.Contains("Success: Target Saved !", GUI.drawn);
            Assert.Contains("Count Solver Targets: 1", GUI.drawn);
            Scene.Build(true);
            List<BlockTransform> target = Assert.Single(GameStateData.instance.myData.levels[0].targetBoardsSolver);
            Assert.Equal(new[] { 12, 9, 30, 18 }, target.Select(t => t.startIndex));
            Assert.Contains("Count Solver Targets: 1", GUI.drawn);
            // Clearing is persisted too, as the rebuild below shows.
            Click("CLEAR TARGETs for SOLVER");
            Assert.Contains("Count Solver Targets: 0", GUI.drawn);
            Scene.Build(true);
            Assert.Contains("Count Solver Targets: 0", GUI.drawn);
        }
    }
}
