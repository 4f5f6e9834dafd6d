/*
 * Gathers labels for one frame in parallel lists that share an index: a caller adds one entry to
 * each list per label. OnGUI draws each label at the screen point its camera gives for the world
 * position. It then clears every list, so the next frame starts empty. Only cameras, labels and
 * positions are read when drawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LibTools {
    // Labels at world positions for one frame: callers fill the parallel lists, OnGUI draws and empties them.
    public class TextGui : MonoBehaviour {
        public static TextGui instance;
        public int fontSize = 60;
        public List<Camera> cameras = new List<Camera> ();
        public List<TextAnchor> alignments = new List<TextAnchor> ();
        public List<int> fontSizes = new List<int> ();
        public List<Color> colors = new List<Color> ();
        public List<string> labels = new List<string> ();
        public List<Vector2> positions = new List<Vector2> ();

        private void Awake () {
            instance = this;
        }

        private void OnGUI () {
            for (int i = 0; i < labels.Count; i++) {
                // A null camera means the main camera.
                Camera cam = null != cameras[i] ? cameras[i] : Camera.main;
                // A label with no camera at all is skipped, but is still cleared below.
                if (null == cam) {
                    continue;
                }
                Vector3 screen = cam.WorldToScreenPoint (new Vector3 (positions[i].x, positions[i].y, 0));
                GUI.Label (new Rect (screen.x, screen.y, 0, 0), labels[i]);
            }
            cameras.Clear ();
            alignments.Clear ();
            fontSizes.Clear ();
            colors.Clear ();
            labels.Clear ();
            positions.Clear ();
        }
    }
}
