/*
 * Holds the board that other classes reach through the static instance. Awake registers it and
 * calls Init, which derives cell size and centres from the two corner points and rows and cols,
 * destroys leftover blocks, and resets moves, state and time. Update adds frame time to
 * gameTimeDuration only while state is Running. The audio helpers start or stop the music source
 * or switch each car's own AudioSource. LevelCompleted creates or destroys the single
 * level-completed screen.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Qualatra {

// The board: cell centres, the level's blocks and moves, its timer, records, scene links and music.
public class Grid : MonoBehaviour {

	public enum STATE {None, Running, Finished}

	public const string BEST_SCORE_TAG = "BEST_SCORE";
	public static Grid instance;

	public STATE state;
	public int rows = 6, cols = 6;
	public Transform upperLeftPoint, lowerRightPoint;
	public float cellWidth, cellHeight;
	public Vector3[] cells;
	public List<Block> blocks = new List<Block>();
	public List<Move> moves = new List<Move>();
	public float gameTimeDuration;
	public float SECONDS_FOR_THREE_STARS = 20, SECONDS_FOR_TWO_STARS = 40, SECONDS_FOR_ONE_STAR = 60;

	public GameObject bestScorePanel, bestClock;
	public int bestScoreMoves;
	public float bestScoreTimeDuration;

	public Transform carsPlane, levelNumber;
	public GameObject carsCameraGameObject, blocksCameraGameObject;
	public LayerMask carPlaneLayer;
	public Material lineMaterial;
	public MultiMeshBaker carsMultiMeshBaker;

	public AudioSource mainAudioSource;
	public AudioClip[] mainAudioClipsRandom, summerAudioClipsRandom, autumnAudioClipsRandom, winterAudioClipsRandom, springAudioClipsRandom;
	public AudioClip babiesBgAudioClip, snowImpactAudioClip, splashAudioClip;

	void Awake() {
		instance = this;
		Init();
	}

	// Works out the cells (row 0 at the top) and clears what the last level left.
	public void Init() {
		Vector3 ul = upperLeftPoint.position;
		cellWidth = (lowerRightPoint.position.x - ul.x) / cols;
		cellHeight = (ul.y - lowerRightPoint.position.y) / rows;
		cells = new Vector3[rows * cols];
		for (int i = 0; i < cells.Length; i++) {
			// Cell i is row i / cols and column i % cols. With corners (-3, 3) and (3, -3) on a
			// 6-by-6 grid, cell 7 is row 1, column 1, centred at (-1.5, 1.5).
			cells[i] = new Vector3(ul.x + cellWidth * (i % cols + 0.5f), ul.y - cellHeight * (i / cols + 0.5f), ul.z);
		}

		foreach (Block b in blocks) {
			if (null != b) {
				// Block objects are destroyed before the list is cleared, so the next level starts
				// on an empty board.
				Destroy(b.gameObject);
			}
		}
		blocks.Clear();
		moves.Clear();
		state = STATE.None;
		gameTimeDuration = 0;
	}

	void Update() {
		if (STATE.Running == state) {
			gameTimeDuration += Time.deltaTime;
		}
	}

	public void EnableBgAudio(bool enable) {
		if (enable) {
			mainAudioSource.Play();
		}
		else {
			mainAudioSource.Stop();
		}
	}

	public void EnableBabyBgAudio(bool enable) {
		foreach (CarView cv in Constructor.instance.cars) {
			if (null != cv && null != cv.GetComponent<AudioSource>()) {
				cv.GetComponent<AudioSource>().enabled = enable;
			}
		}
	}

	// Opens the level-completed screen, or closes an open one.
	public static void LevelCompleted(bool open) {
		QualatraLevelCompleted.LevelCompleted screen = QualatraLevelCompleted.LevelCompleted.instance;
		// Opening while a screen exists, or closing when none does, changes nothing.
		if (open && null == screen) {
			new GameObject("LevelCompleted").AddComponent<QualatraLevelCompleted.LevelCompleted>();
		}
		else if (!open && null != screen) {
			Destroy(screen.gameObject);
		}
	}
}
}
