using UnityEngine;

namespace Qualatra {

// Random boards for the level editor: generate a board, or shuffle one by legal slides.
public static class LevelGenerator {

	public static void GenerateBlocks(bool clearBoard) {
		Grid g = Grid.instance;
		if (clearBoard) {
			g.Init();
			Constructor.instance.ClearCarsView();
		}

		// The main block starts at the left end of the exit's row.
		int exitRow = Mathf.Clamp((int)((g.upperLeftPoint.position.y - Exit.instance.transform.position.y) / g.cellHeight), 0, g.rows - 1);
		if (Fits(exitRow * g.cols, true, 2, null)) {
			Constructor.instance.CreateNewObject(true, true, 2, exitRow * g.cols);
		}

		for (int tries = 0, made = 0; tries < 200 && made < 10; tries++) {
			bool horizontal = 0 == Random.Range(0, 2);
			int count = Random.Range(2, 4);
			int start = Random.Range(0, g.rows * g.cols);
			// A horizontal block on the exit's row could never let the main block out.
			if ((horizontal && start / g.cols == exitRow) || !Fits(start, horizontal, count, null)) {
				continue;
			}
			Constructor.instance.CreateNewObject(false, horizontal, count, start);
			made++;
		}
	}

	// Slides random blocks one cell along their axis, only where the cells are in the grid and free.
	public static void ShuffleBlocks() {
		Grid g = Grid.instance;
		for (int n = 0; n < 100 && g.blocks.Count > 0; n++) {
			Block b = g.blocks[Random.Range(0, g.blocks.Count)];
			if (null == b || 0 == b.ij.Count) {
				continue;
			}
			bool horizontal = Block.DIRECTION.Horizontal == b.direction;
			int step = 0 == Random.Range(0, 2) ? -1 : 1;
			if (!Fits(b.ij[0] + (horizontal ? step : step * g.cols), horizontal, b.countCells, b)) {
				continue;
			}
			// A step of one row down (+cols) is a step of one cell height down in y.
			b.transform.position += horizontal ? new Vector3(step * g.cellWidth, 0, 0) : new Vector3(0, -step * g.cellHeight, 0);
			b.SetIJ();
		}
	}

	// True when a block of count cells from start (top or left cell) lies in the grid on cells no other block holds.
	static bool Fits(int start, bool horizontal, int count, Block except) {
		Grid g = Grid.instance;
		if (start < 0 || (horizontal ? start % g.cols + count > g.cols : start / g.cols + count > g.rows)) {
			return false;
		}
		for (int k = 0; k < count; k++) {
			int cell = start + (horizontal ? k : k * g.cols);
			foreach (Block b in g.blocks) {
				if (null != b && b != except && b.ij.Contains(cell)) {
					return false;
				}
			}
		}
		return true;
	}
}
}
