/*
 * Checks the game rules behind dragging, scoring, records, editor lines, level files and group
 * progress. Play tests run on level 1, where the main block sits at 12,13 and a vertical blocker
 * at 9,15 blocks its way in column 3. Finish moves the blocker out of the way, waits, then drives
 * the main block out, so any setup and waiting time feed into the stars and score.
 */
using System;
using System.Linq;
using Example;
using LibXML;
using Qualatra;
using QualatraLevelCompleted;
using QualatraLevelManager;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RuleTests : GameTest
    {
        [Fact]
        public void DragIsStoppedByABlockAndClampedAtTheGridEdge()
        {
            Scene.Build(false);
            Block main = G.blocks[0], blocker = At(9);
            Run("down", -2, 0.5f);
            Run("drag", 3, 0.5f);
            // Stopped by the blocker in column 3, the main block gets only one cell to the right:
            // its centre moves from -2 to -1.
            Assert.InRange(main.transform.position.x, -1.05f, -0.95f);
            Run("up", 3, 0.5f);
            Assert.Equal(new[] { 13, 14 }, Ij(main));
            Run("down", 0.5f, 1);
            Run("drag", 0.5f, 6);
            // Dragged up past the board, the blocker stops with its cells in rows 0 and 1, at
            // centre y 2.
            Assert.Equal(2f, blocker.transform.position.y);
            Run("up", 0.5f, 6);
            Assert.Equal(new[] { 3, 9 }, Ij(blocker));
            Assert.Equal(Grid.STATE.Running, G.state);
        }

        [Fact]
        public void ReleaseSnapsToCellsAndRecordsNoMoveUnderATenth()
        {
            Scene.Build(false);
            Block blocker = At(9);
            Drag(0.5f, 1, 0.5f, 0.95f);
            // A drag of 0.05 snaps back to y 1, the centre between rows 1 and 2, records no move
            // and leaves the state at None.
            Assert.Equal(1f, blocker.transform.position.y, 4);
            Assert.Empty(G.moves);
            Assert.Equal(Grid.STATE.None, G.state);
            Run("down", 0.5f, 1);
            Run("drag", 0.5f, 0.3f);
            // While held, the block follows the finger exactly; on release, a drop of 0.7 rounds
            // to one row, giving 15,21 with centre 0 and one move of -1.
            Assert.Equal(0.3f, blocker.transform.position.y, 3);
            Run("up", 0.5f, 0.3f);
            Assert.Equal(new[] { 15, 21 }, Ij(blocker));
            Assert.Equal(0f, blocker.transform.position.y, 4);
            Assert.Equal(-1f, Assert.Single(G.moves).vector, 4);
            Assert.Equal(Grid.STATE.Running, G.state);
        }

        /// <summary>
        /// Plays level 1 to the finish. Setup runs after the build so it can change grid or solver
        /// values, and the wait falls between the blocker move and the main move, so it counts
        /// towards the time.
        /// </summary>
        static void Finish(Action setup, float wait)
        {
            Scene.Build(false);
            setup();
            Drag(0.5f, 1, 0.5f, -3);
            Scene.Wait(wait);
            Drag(-2, 0.5f, 3, 0.5f);
            Assert.Equal(Grid.STATE.Finished, G.state);
        }

        [Fact]
        public void StarsAndScoreFollowTimeAndStepCancels()
        {
            Finish(() => { }, 20);
            // After 20 seconds, moves times time passes 17.23, so the score follows the formula
            // below instead of the 60890 of an instant solve, and the stars drop to two.
            float product = G.moves.Count * G.gameTimeDuration;
            Assert.True(product > 17.23f && G.gameTimeDuration > 20);
            Assert.Equal(2, LevelCompleted.stars);
            Assert.Equal((int)(357.5432f + 98765.125f / product) * 10, LevelCompleted.score);
            // A solver counter of 2 costs one star and 100 points; a counter of -2 costs 300
            // points.
            Finish(() => SolverButton.instance.limitSolverCounter = 2, 0);
            Assert.Equal(2, LevelCompleted.stars);
            Assert.Equal(60790, LevelCompleted.score);
            Finish(() => SolverButton.instance.limitSolverCounter = -2, 0);
            Assert.Equal(60590, LevelCompleted.score);
            // Thresholds of half a second drop an instant solve to one star while the score stays
            // 60890, so the stars follow the thresholds and the score does not.
            Finish(() => G.SECONDS_FOR_THREE_STARS = G.SECONDS_FOR_TWO_STARS = 0.5f, 0);
            Assert.Equal(1, LevelCompleted.stars);
            Assert.Equal(60890, LevelCompleted.score);
        }

        [Fact]
        public void ANewRecordMustBeatTheOldMovesTimesTime()
        {
            const string key = "BEST_SCORE_Group_1_Level_1_";
            // An old record of 1 move in 0.5 s is kept, while 2 moves in 5 s (product 10) is
            // beaten by a one-move solve. Only a beaten record overwrites the stored moves and
            // time and the moves shown.
            foreach ((int moves, float time, bool beaten) in new[] { (1, 0.5f, false), (2, 5f, true) })
            {
                SetPrefs(key + "MOVES", moves, key + "TIME", time);
                Scene.Build(false);
                Solve();
                Assert.Equal(beaten, LevelCompleted.hasNewRecord);
                Assert.Equal(beaten ? 1 : moves, LevelManager.GetInt(key + "MOVES", -1));
                Assert.Equal(beaten ? G.gameTimeDuration : time, LevelManager.GetFloat(key + "TIME", -1));
                Assert.Equal(beaten ? 1 : moves, G.bestScoreMoves);
            }
        }

        [Fact]
        public void EditorLinesNeedTwoOrThreeEmptyCellsInALine()
        {
            Scene.Build(true);
            // A drag that starts and ends on one cell makes no block. The next line would run
            // through the blocker's cell 15, so it makes none either, and the count stays at four.
            Drag(-1.5f, -1.5f, -1.5f, -1.5f);
            Drag(-0.5f, 0.5f, 1.5f, 0.5f);
            Assert.Equal(4, G.blocks.Count);
            Run("down", -1.5f, -1.5f);
            Run("drag", -0.5f, -1.5f);
            // Moving to a point off the line keeps the block at the last cells reached on the
            // line, 25 and 26.
            Run("drag", 0.3f, -0.3f);
            Run("up", 0.3f, -0.3f);
            Assert.Equal(new[] { 25, 26 }, Ij(G.blocks.Last()));
            // A five-cell line across row 0 is cut to its first three cells.
            Drag(-2.5f, 2.5f, 2.5f, 2.5f);
            Assert.Equal(new[] { 0, 1, 2 }, Ij(G.blocks.Last()));
            // Drawn right to left from column 5, the line stops before the blocker's cell 15 and
            // keeps cells 16 and 17.
            Drag(2.5f, 0.5f, -0.5f, 0.5f);
            Assert.Equal(new[] { 16, 17 }, Ij(G.blocks.Last()));
            // A line down column 5 from row 3 to row 5 makes a vertical three-cell block, which
            // brings the count to eight with the four blocks made here.
            Drag(2.5f, -0.5f, 2.5f, -2.5f);
            Assert.Equal(new[] { 23, 29, 35 }, Ij(G.blocks.Last()));
            Assert.Equal(Block.DIRECTION.Vertical, G.blocks.Last().direction);
            Assert.Equal(8, G.blocks.Count);
        }

        [Fact]
        public void LoadingAMissingLevelEmptiesTheBoard()
        {
            Scene.Build(true);
            Block old = G.blocks[0];
            // 99 is not among the stored levels 1 to 4.
            Scene.Run("type 99");
            Click("LOAD LEVEL");
            // The old blocks and their cars are removed even though nothing is loaded.
            Assert.Empty(G.blocks);
            Assert.Empty(C.cars);
            Assert.False(Alive(old));
            Assert.Contains("Level not found !", GUI.drawn);
            Assert.Contains("Level 99", GUI.drawn);
        }

        [Fact]
        public void SavingAnEmptyBoardAndDeletingAMissingLevelFail()
        {
            Scene.Build(true);
            Click("DELETE ALL BLOCKS");
            Scene.Run("type 9");
            Click("SAVE LEVEL");
            Assert.Contains("Level empty !", GUI.drawn);
            Click("DELETE LEVEL");
            Assert.Contains("Level not found !", GUI.drawn);
            // Neither failure changes the stored levels.
            Assert.Equal(new[] { 1, 2, 3, 4 }, GameStateData.instance.myData.levels.Select(l => l.levelNumber));
        }

        [Fact]
        public void NextLevelAfterAGroupsLastLevelStartsTheNextGroup()
        {
            // Level 3 of group 1 is expected to be the last level of its group; these five drags
            // solve it.
            SetPrefs("CurrentLevelInGroup", 3);
            Scene.Build(false);
            Drag(2.5f, -2, 2.5f, 4);
            Drag(-1.5f, -2.5f, 3, -2.5f);
            Drag(-0.5f, 1.5f, -0.5f, -4);
            Drag(1.5f, 0, 1.5f, -4);
            Drag(-2, 0.5f, 3, 0.5f);
            Assert.Equal(Grid.STATE.Finished, G.state);
            Scene.Wait(1.2f);
            Click("NEXT LEVEL");
            // The next level is level 1 of group 2, and level 3's three stars are saved under
            // group 1.
            Assert.Equal(2, LevelManager.GetCurrentGroup());
            Assert.Equal(1, LevelManager.GetCurrentLevelInCurrentGroup());
            Assert.Equal(3, LevelManager.GetStars(1, 3));
            Assert.Equal(new[] { 13, 14 }, Ij(G.blocks[0]));
            Assert.Equal(9, G.blocks.Count);
        }
    }
}
