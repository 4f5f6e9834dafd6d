using QualatraLevelManager;
using UnityEngine;

namespace QualatraLevelCompleted {
    // The level-completed screen: season background, stars, score counted up, record, next level.
    public class LevelCompleted : MonoBehaviour {
        public static LevelCompleted instance;
        public static bool needToCheckNewRecord;
        public static GameObject eventListener;
        public static float secondsCountPoints;
        public static int stars;
        public static int score;
        public static Texture backgroundTexture;
        public static bool hasNewRecord;

        private float openedTime;

        private void Awake () {
            instance = this;
            openedTime = Time.time;
        }

        private void OnGUI () {
            if (null != backgroundTexture) {
                GUI.DrawTexture (new Rect (0, 0, 1024, 768), backgroundTexture);
            }
            GUILayout.Label ("Stars: " + stars);
            // The score counts up from 0 to its value over secondsCountPoints.
            float shown = secondsCountPoints > 0 ? Mathf.Clamp01 ((Time.time - openedTime) / secondsCountPoints) : 1;
            GUILayout.Label ("Score: " + Mathf.RoundToInt (score * shown));
            if (hasNewRecord) {
                GUILayout.Label ("New record !");
            }

            if (GUILayout.Button ("NEXT LEVEL")) {
                LevelManager.SetStars (LevelManager.GetCurrentGroup (), LevelManager.GetCurrentLevelInCurrentGroup (), stars);
                LevelManager.NextLevel ();
                // The listener's LoadLevel loads the next level and destroys this screen.
                if (null != eventListener) {
                    eventListener.SendMessage ("LoadLevelEvent");
                }
            }
        }
    }
}
