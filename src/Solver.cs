using UnityEngine;
using System.Collections.Generic;

namespace Qualatra {

// Holds the moves of the current level's solution.
public class Solver : MonoBehaviour {
	public static Solver instance;
	public List<Move> solutionMoves = new List<Move>();

	void Awake() {
		instance = this;
	}
}
}
