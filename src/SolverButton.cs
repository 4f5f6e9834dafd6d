using UnityEngine;

namespace Qualatra {

// The step-cancel counter and its limits.
public class SolverButton : MonoBehaviour {
	public static SolverButton instance;
	public int limitTopCounterForAnyLevel = 3;
	public int limitSolverCounter = 3;
	public bool needToSolve;

	void Awake() {
		instance = this;
	}
}
}
