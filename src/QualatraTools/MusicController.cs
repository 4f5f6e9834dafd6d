using UnityEngine;

namespace QualatraTools {
    // A music player object; Constructor removes it before choosing the season's clip.
    public class MusicController : MonoBehaviour {
        public static MusicController instance;

        private void Awake () {
            instance = this;
        }
    }
}
