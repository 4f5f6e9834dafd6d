using UnityEngine;

namespace Qualatra {

// Marks the cell the main block must reach.
public class Exit : MonoBehaviour {
	public static Exit instance;

	void Awake() {
		instance = this;
	}
}
}
