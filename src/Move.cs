namespace Qualatra {

// One finished drag: the block and its signed shift along its axis.
public class Move {
	public Block block;
	public float vector;
}
}
