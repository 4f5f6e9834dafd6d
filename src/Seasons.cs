using UnityEngine;
using QualatraLevelManager;

namespace Qualatra {

// The season follows the level group; each season has its cars, background and plane colours.
public class Seasons : MonoBehaviour {
	public static Seasons instance;
	public static string CURRENT_SEASON_STRING = "SUMMER";
	static readonly string[] SEASONS = {"SUMMER", "AUTUMN", "WINTER", "SPRING"};

	public float crossFadeAnimation = 0.3f;
	// One entry per season, in the order of SEASONS; a missing colour is white.
	public Texture[] levelCompletedBackgrounds;
	public Color[] mainPlaneViewColors, twoCellsPlaneViewColors, threeCellsPlaneViewColors;

	void Awake() {
		instance = this;
	}

	public static string GetCurrentSeason() {
		return CURRENT_SEASON_STRING;
	}

	// Sets the season of the current group and gives every block a car of that season.
	public static void SetSeason() {
		CURRENT_SEASON_STRING = SEASONS[(LevelManager.GetCurrentGroup() - 1) % SEASONS.Length];
		foreach (Block b in Grid.instance.blocks) {
			if (null != b) {
				Constructor.instance.SetCarViewSeason(b);
			}
		}
	}

	T Current<T>(T[] perSeason, T fallback) {
		int i = System.Array.IndexOf(SEASONS, CURRENT_SEASON_STRING);
		return (null != perSeason && i >= 0 && i < perSeason.Length) ? perSeason[i] : fallback;
	}

	public Texture GetLevelCompletedSeasonBackground() {
		return Current(levelCompletedBackgrounds, null);
	}

	public Color GetMainPlaneViewColor() {
		return Current(mainPlaneViewColors, Color.white);
	}

	public Color Get2CellsPlaneViewColor() {
		return Current(twoCellsPlaneViewColors, Color.white);
	}

	public Color Get3CellsPlaneViewColor() {
		return Current(threeCellsPlaneViewColors, Color.white);
	}
}
}
