using UnityEngine;

/// <summary>
/// The level's tiles in map space: x right, y down, one unit a tile.
/// </summary>
public class TileMap : MonoBehaviour {
	public const int MAP_WIDTH = 130;
	public const int MAP_HEIGHT = 130;

	private bool[,] solid = new bool[MAP_WIDTH, MAP_HEIGHT];

	/// <summary>
	/// A solid border one tile thick and about one tile in ten solid inside, leaving the tiles within
	/// three of the centre, where the player starts, free.
	/// </summary>
	public void NewLevel() {
		for(int x = 0; x < MAP_WIDTH; x++) {
			for(int y = 0; y < MAP_HEIGHT; y++) {
				bool border = x == 0 || y == 0 || x == MAP_WIDTH - 1 || y == MAP_HEIGHT - 1;
				bool start = Mathf.Abs(x - MAP_WIDTH / 2) <= 3 && Mathf.Abs(y - MAP_HEIGHT / 2) <= 3;
				solid[x, y] = border || (!start && Random.value < 0.1f);
			}
		}
	}

	/// <summary>
	/// Outside the map counts as solid.
	/// </summary>
	public bool IsSolid(float x, float y) {
		int tx = Mathf.FloorToInt(x);
		int ty = Mathf.FloorToInt(y);
		return tx < 0 || ty < 0 || tx >= MAP_WIDTH || ty >= MAP_HEIGHT || solid[tx, ty];
	}
}
