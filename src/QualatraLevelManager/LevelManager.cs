/*
 * Keeps the player's place in the level sequence and each level's best stars in the engine's
 * PlayerPrefs, and passes other keys straight through. Group and level are 1-based and read as 1
 * when nothing is saved. NextLevel reads both values and writes back the advanced pair. Nothing
 * here calls Save.
 */
using UnityEngine;

namespace QualatraLevelManager {
    // The player's progress (group, level in group, stars) and other values, kept in PlayerPrefs.
    public static class LevelManager {
        public const int LEVELS_IN_GROUP = 3;
        const string GROUP_KEY = "CurrentGroup";
        const string LEVEL_KEY = "CurrentLevelInGroup";

        public static int GetCurrentGroup () {
            return PlayerPrefs.GetInt (GROUP_KEY, 1);
        }

        public static int GetCurrentLevelInCurrentGroup () {
            return PlayerPrefs.GetInt (LEVEL_KEY, 1);
        }

        public static int GetGlobalLevelNumber (int group, int level) {
            // Both inputs are 1-based, so group 2, level 1 gives (2 - 1) * 3 + 1 = 4.
            return (group - 1) * LEVELS_IN_GROUP + level;
        }

        private static string StarsKey (int group, int level) {
            // Group 2, level 3 gives the key "Stars_Group_2_Level_3".
            return "Stars_Group_" + group + "_Level_" + level;
        }

        public static int GetStars (int group, int level) {
            return PlayerPrefs.GetInt (StarsKey (group, level), 0);
        }

        // Keeps the best stars won for the level.
        public static void SetStars (int group, int level, int stars) {
            // A worse replay cannot lower the record: stored 3, new 1 keeps 3.
            PlayerPrefs.SetInt (StarsKey (group, level), Mathf.Max (stars, GetStars (group, level)));
        }

        // The next level of the group, or the first of the next group after the group's last.
        public static void NextLevel () {
            int group = GetCurrentGroup ();
            int level = GetCurrentLevelInCurrentGroup () + 1;
            // Group 1, level 3 becomes level 4, which wraps to group 2, level 1. The group count
            // has no upper bound.
            if (level > LEVELS_IN_GROUP) {
                level = 1;
                group++;
            }
            PlayerPrefs.SetInt (GROUP_KEY, group);
            PlayerPrefs.SetInt (LEVEL_KEY, level);
        }

        public static int GetInt (string key, int def) {
            return PlayerPrefs.GetInt (key, def);
        }

        public static void SetInt (string key, int value) {
            PlayerPrefs.SetInt (key, value);
        }

        public static float GetFloat (string key, float def) {
            return PlayerPrefs.GetFloat (key, def);
        }

        public static void SetFloat (string key, float value) {
            PlayerPrefs.SetFloat (key, value);
        }
    }
}
