using UnityEngine;

namespace Qualatra {

// The tutorial hand; while it shows, the player's input is ignored.
public class Hand : MonoBehaviour {
	public static Hand instance;
	public float secondsToWait;

	void Awake() {
		instance = this;
	}

	public static bool IsHandEnabled() {
		return null != instance && instance.gameObject.activeSelf;
	}
}
}
