/*
 * Plays built levels outside the editor and checks what the player sees: the level, season, music
 * and best score loaded at start, dragging and snapping cars, finishing a level and the completed
 * screen, car views following their blocks, sound and music prefs, animation events and the back
 * button. Level 1, used by most of these tests, has the main block at 12,13 and a vertical blocker
 * at 9,15 in column 3; Solve moves the blocker down and then the main block out. As the asserted
 * cells bear out, the world x of column c is c - 2.5 and the y of row r is 2.5 - r.
 */
using System.Linq;
using Example;
using GalneNex;
using Qualatra;
using QualatraLevelCompleted;
using QualatraLevelManager;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayTests : GameTest
    {
        [Fact]
        public void StartLoadsTheCurrentLevelWithSeasonMusicAndRecord()
        {
            // Group 2 level 1 is expected to be the autumn level with nine blocks; the time record
            // must be a float literal for SetPrefs.
            SetPrefs("CurrentGroup", 2, "CurrentLevelInGroup", 1,
                "BEST_SCORE_Group_2_Level_1_MOVES", 4, "BEST_SCORE_Group_2_Level_1_TIME", 9.5f);
            Scene.Build(false);
            Assert.Equal(9, G.blocks.Count);
            Assert.True(G.blocks[0].isMain);
            Assert.Equal(new[] { 13, 14 }, Ij(G.blocks[0]));
            Assert.All(G.blocks, b => Assert.True(Alive(Car(b))));
            Assert.Equal("AUTUMN", Seasons.CURRENT_SEASON_STRING);
            Assert.True(G.mainAudioSource.isPlaying);
            Assert.Equal("Autumn theme", G.mainAudioSource.clip.name);
            // With a stored record, the best score panel is shown and holds the stored moves and
            // time.
            Assert.True(G.bestScorePanel.GetComponent<Renderer>().enabled);
            Assert.Equal(4, G.bestScoreMoves);
            Assert.Equal(9.5f, G.bestScoreTimeDuration);
            Assert.Contains("Level 1", GUI.drawn);
        }

        [Fact]
        public void DragSlidesACarOnItsAxisAndReleaseRecordsAMove()
        {
            Scene.Build(false);
            Block blocker = At(9);
            // This drag runs down column 2 (x -0.5), off the blocker's column, so the blocker
            // stays at 9,15.
            Drag(-0.5f, 1, -0.5f, -3);
            Assert.Equal(new[] { 9, 15 }, Ij(blocker));
            Run("down", 0.5f, 1);
            // The blocker is vertical, so the sideways part of the drag is dropped: x stays at the
            // column centre 0.5 while y follows the finger.
            Run("drag", 2, -1);
            Assert.Equal(0.5f, blocker.transform.position.x);
            Assert.True(blocker.transform.position.y < 0);
            // A move is recorded only on release.
            Assert.Empty(G.moves);
            Run("drag", 2, -3);
            Run("up", 2, -3);
            // Released at y -3, the blocker snaps to rows 4 and 5, three rows below 9,15, and the
            // move records this as vector -3.
            Assert.Equal(new[] { 27, 33 }, Ij(blocker));
            Move move = Assert.Single(G.moves);
            Assert.Same(blocker, move.block);
            Assert.Equal(-3f, move.vector, 3);
            // The first recorded move starts the clock, so the next second of waiting is counted.
            Assert.Equal(Grid.STATE.Running, G.state);
            Scene.Wait(1);
            Assert.InRange(G.gameTimeDuration, 0.95f, 1.05f);
            // A finger held still after a move leaves the car where it was dragged.
            foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Stationary, TouchPhase.Stationary, TouchPhase.Ended })
            {
                // The touch is pressed at y -2 and then held at y -1.
                Input.SetTouches(new Touch { phase = phase, position = new Vector2(0.5f, TouchPhase.Began == phase ? -2 : -1) });
                Host.Frame();
            }
            // The car follows the finger one row up, from 27,33 to 21,27.
            Assert.Equal(new[] { 21, 27 }, Ij(blocker));
        }

        [Fact]
        public void SolvingFinishesAndOpensTheCompletedScreen()
        {
            Scene.Build(false);
            // Taken before solving because the exit animation is checked on this view.
            Animation rider = Car(G.blocks[0]).baby.GetComponent<Animation>();
            Solve();
            Assert.Equal(Grid.STATE.Finished, G.state);
            // Only one move is recorded for the two drags.
            Assert.Single(G.moves);
            Assert.True(rider.IsPlaying("Exit"));
            float time = G.gameTimeDuration;
            // An instant solve is expected to earn three stars and 60890 points, which is the
            // RuleTests formula at moves times time of 17.23: (int)(357.5432 + 98765.125 / 17.23)
            // = 6089, times 10.
            Assert.Equal(3, LevelCompleted.stars);
            Assert.Equal(60890, LevelCompleted.score);
            Assert.True(LevelCompleted.hasNewRecord);
            Assert.Equal(1, LevelManager.GetInt("BEST_SCORE_Group_1_Level_1_MOVES", -1));
            Assert.Equal(time, LevelManager.GetFloat("BEST_SCORE_Group_1_Level_1_TIME", -1));
            // The completed screen opens only after a delay: it is absent now and present 1.2
            // seconds later.
            Assert.False(Alive(LevelCompleted.instance));
            Scene.Wait(1.2f);
            Assert.True(Alive(LevelCompleted.instance));
            // The clock stops at the finish, so the duration does not grow while waiting.
            Assert.Equal(time, G.gameTimeDuration);
            foreach (string s in new[] { "<Summer background>", "Stars: 3", "New record !", "[NEXT LEVEL]" }) Assert.Contains(s, GUI.drawn);
            // The drawn score counts up: it is still between 1 and 60889 when the screen opens and
            // reaches 60890 2.7 seconds later.
            Assert.InRange(int.Parse(GUI.drawn.First(s => s.StartsWith("Score: ")).Substring(7)), 1, 60889);
            Scene.Wait(2.7f);
            Assert.Contains("Score: 60890", GUI.drawn);
        }

        [Fact]
        public void NextLevelFromTheCompletedScreenLoadsTheNextLevel()
        {
            Scene.Build(false);
            Solve();
            Scene.Wait(1.2f);
            Click("NEXT LEVEL");
            Assert.False(Alive(LevelCompleted.instance));
            // Next level saves level 1's three stars and opens level 2, with the grid state back
            // to None.
            Assert.Equal(2, LevelManager.GetCurrentLevelInCurrentGroup());
            Assert.Equal(3, LevelManager.GetStars(1, 1));
            Assert.Equal("12,13 5,11,17 28,29 16,22 0,1", Board());
            Assert.Equal(Grid.STATE.None, G.state);
            Assert.Contains("Level 2", GUI.drawn);
            // The completed screen's button is no longer drawn.
            Assert.DoesNotContain("[NEXT LEVEL]", GUI.drawn);
        }

        [Fact]
        public void CarsFollowAnimateToggleTheirPlanesAndGoWithTheirBlock()
        {
            Scene.Build(true);
            Block blocker = At(9);
            CarView car = Car(blocker);
            // Every offset view of the blocker's car gets the same offset, so the car's position
            // can be predicted.
            Vector3 offset = new Vector3(0.25f, 0, 1);
            foreach (OffsetView o in car.offsetsView) o.offsetVec3 = offset;
            Animation rider = car.baby.GetComponent<Animation>();
            Assert.True(rider.isPlaying);
            Run("down", 0.5f, 1);
            Run("drag", 0.5f, -3);
            // While the finger is down and moving, the rider is expected to play "Move" and the
            // move sound to be active.
            Scene.Wait(0.1f);
            Assert.True(rider.IsPlaying("Move"));
            Assert.True(car.moveSound.activeSelf);
            Run("up", 0.5f, -3);
            Assert.True(rider.IsPlaying("Stop"));
            Scene.Wait(0.1f);
            // After release and a short wait, the car sits at the block position plus the offset,
            // and its plane sits at the offset locally.
            Assert.Equal(blocker.transform.position + offset, car.transform.position);
            Assert.Equal(offset, car.planeView.transform.localPosition);

            // Each call flips all car planes and returns the new state: true on the first call,
            // false on the second.
            Assert.True(C.EnableDisableCarPlanes());
            Assert.All(C.cars, c => Assert.True(c.planeView.enabled));
            // Plane colours are checked for the main block, the two-cell vertical blocker and the
            // three-cell block at 30.
            Assert.Equal(new Color(1, 0, 0), Car(G.blocks[0]).planeView.material.GetColor("_Color"));
            Assert.Equal(new Color(1, 1, 0), car.planeView.material.GetColor("_Color"));
            Assert.Equal(new Color(0, 1, 1), Car(At(30)).planeView.material.GetColor("_Color"));
            Assert.False(C.EnableDisableCarPlanes());
            Assert.DoesNotContain(C.cars, c => c.planeView.enabled);

            GameObject body = car.GetComponentInChildren<RandomView>().gameObject;
            // Adds the car body to the baker, so the delete below must also remove it from the
            // baked list.
            G.carsMultiMeshBaker.AddDeleteGameObjects(new[] { body }, null);
            G.carsMultiMeshBaker.Apply();
            Click("DELETE LAST TOUCHED BLOCK");
            Assert.False(Alive(car));
            Assert.DoesNotContain(body, G.carsMultiMeshBaker.baked);
        }

        [Fact]
        public void PrefsSwitchSoundsAndMusicAndQuitKeepsTheRecord()
        {
            // A value of zero turns each off; the test expects no music and no car sounds.
            SetPrefs("SoundsActive", 0, "MusicActive", 0);
            Scene.Build(false);
            Assert.False(G.mainAudioSource.isPlaying);
            CarView car = Car(At(9));
            Run("down", 0.5f, 1);
            Run("drag", 0.5f, -3);
            Assert.False(car.startSound.activeSelf || car.moveSound.activeSelf);
            Run("up", 0.5f, -3);
            Drag(-2, 0.5f, 3, 0.5f);
            Assert.Equal(Grid.STATE.Finished, G.state);
            // After quitting and rebuilding, the one-move record from this solve is read back and
            // the music stays off.
            Scene.Run("quit");
            Scene.Build(false);
            Assert.True(G.bestScorePanel.GetComponent<Renderer>().enabled);
            Assert.Equal(1, G.bestScoreMoves);
            Assert.False(G.mainAudioSource.isPlaying);
        }

        [Fact]
        public void AnimationEventsAndRandomAudioClip()
        {
            Scene.Build(false);
            CarView car = Car(At(9));
            SummerSplashBaby baby = car.baby.GetComponent<SummerSplashBaby>();
            SnowBall snow = car.baby.GetComponentInChildren<SnowBall>();
            Assert.False(baby.splashEffect.activeSelf);
            // Sends the named animation event; the start event shows the splash effect and the
            // stop event hides it.
            Scene.Run("send EventAnimationStart");
            Assert.True(baby.splashEffect.activeSelf);
            Scene.Run("send EventAnimationStop");
            Assert.False(baby.splashEffect.activeSelf);
            Scene.Run("send SnowBallStart");
            Assert.True(snow.snowBall.activeSelf);
            Scene.Run("send SnowBallStop");
            // The stop event hides the whole SnowBall object, not only its snowBall child.
            Assert.False(snow.gameObject.activeSelf);

            AudioClip clip = new AudioClip { name = "Other" };
            // With a single clip in the list, the move sound must pick that clip.
            car.moveSound.GetComponent<RandomAudioClip>().clipList = new[] { clip };
            Drag(0.5f, 1, 0.5f, -3);
            // After release, the move sound object is inactive again.
            Assert.False(car.moveSound.activeSelf);
            Assert.Same(clip, car.moveSound.GetComponent<AudioSource>().clip);
        }

        [Fact]
        public void BackButtonShowsTheEntryPageAfterADelay()
        {
            Scene.Build(false);
            ButtonsTouchCheck buttons = ButtonsTouchCheck.instance;
            // Point 0, -5 lies below the six rows of the board, where the back button is touched.
            Run("down", 0, -5);
            Run("up", 0, -5);
            // The entry page is still hidden at 0.3 seconds and is shown by 0.4 seconds.
            Scene.Wait(0.3f);
            Assert.False(buttons.buttonsEntryPage[0].gameObject.activeSelf);
            Scene.Wait(0.1f);
            Assert.All(buttons.buttonsEntryPage, t => Assert.True(t.gameObject.activeSelf));
            Assert.False(buttons.buttonsOptions[0].gameObject.activeSelf);
            // The entry page buttons become the active button set.
            Assert.Same(buttons.buttonsEntryPage, buttons.buttonsTransforms);
            Assert.EndsWith("menu entry page", Scene.Screen());
        }
    }
}
