namespace QualatraTools {
    // Writes the engine's preferences to disk.
    public static class PlayerPrefs {
        public static void Save () {
            UnityEngine.PlayerPrefs.Save ();
        }
    }
}
