/*
 * Builds a level as a grid of PathTile cells and reports it through the Generated event. Generate
 * allocates Tiles at Size with every cell a Pit whose Position equals its array index. It then
 * runs either a caller's pathing callback or BaseGeneration, followed by each
 * PathLevelGeneratorStep component on the GameObject. Finally it sizes the CameraFollow bounds
 * around the Ground tiles. BaseGeneration carves the layout in a fixed order that later passes
 * depend on: cursor path, gap fill, exits, branches, walls, pools, pit heights and bridges. Update
 * and OnDrawGizmos render the grid through the same GetMatrix transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Bridge_Hor and Bridge_Ver are pinned to 7 and 8; Blocker takes the slot 6 between them.
/// Serialized or stored values rely on these numbers staying put.
/// </summary>
public enum PathTileType
{
	/// <summary>
	/// Pit is value 0, the enum default, so every freshly allocated PathTile starts as a Pit.
	/// </summary>
	Pit,
	Ground,
	Wall,
	Entrance,
	Exit,
	Pool,
	Blocker = 6,
	Bridge_Hor = 7,
	Bridge_Ver = 8,
}

/// <summary>
/// One grid cell; the four Connected flags are set in pairs by Expand, so two linked tiles always
/// point at each other.
/// </summary>
[Serializable]
public class PathTile
{
	public PathTileType Type;
	public Vector2Int Position;
	/// <summary>
	/// Expand copies this from the source tile, so a raise carries on to every tile laid after it.
	/// </summary>
	public int Height = 0;

	/// <summary>
	/// Set for the cursor path, the entrance and the gap fill; branch tiles keep false.
	/// </summary>
	public bool MainPath;

	public bool ConnectedUp;
	public bool ConnectedDown;
	public bool ConnectedLeft;
	public bool ConnectedRight;

	/// <summary>
	/// Number of linked sides, from 0 to 4.
	/// </summary>
	public int ConnectionCount => (ConnectedUp ? 1 : 0) + (ConnectedDown ? 1 : 0) + (ConnectedLeft ? 1 : 0) + (ConnectedRight ? 1 : 0);

	/// <summary>
	/// Only the four unit vectors match; any other vector changes nothing.
	/// </summary>
	public void SetConnection(Vector2Int dir, bool c = true)
	{
		if (dir == Vector2Int.up) ConnectedUp = c;
		if (dir == Vector2Int.down) ConnectedDown = c;
		if (dir == Vector2Int.left) ConnectedLeft = c;
		if (dir == Vector2Int.right) ConnectedRight = c;
	}

	public bool GetConnection(Vector2Int dir)
	{
		if (dir == Vector2Int.up) return ConnectedUp;
		if (dir == Vector2Int.down) return ConnectedDown;
		if (dir == Vector2Int.left) return ConnectedLeft;
		if (dir == Vector2Int.right) return ConnectedRight;
		return false;
	}
}

public partial class PathLevelGenerator : MonoBehaviour
{
	/// <summary>
	/// Generate overwrites this, and Regenerate replays it.
	/// </summary>
	[Range(0, 64)]
	public int Seed = 1337;
	public Vector2Int Size = new Vector2Int(10, 10);
	public Vector3 Scale = new Vector3(6, 1, 6);
	public float Angle = -45;

	/// <summary>
	/// Margin of cells that the cursor walk, the column scan and the branches keep clear at each
	/// edge.
	/// </summary>
	public int Border = 2;

	/// <summary>
	/// The cursor walk stops once this many distinct cursor positions have been recorded.
	/// </summary>
	public int DesiredCount = 2;
	/// <summary>
	/// The branch pass keeps adding tiles until the recorded positions reach this count, so it adds
	/// nothing if the count is not above DesiredCount.
	/// </summary>
	public int DesiredCountExpand = 2;

	public int ObstructDepth = 2;

	public PathTile[,] Tiles { get; private set; }
	/// <summary>
	/// True when b &lt;= x &lt; width - b, and the same for y; with width 10 and b 2, x may be 2 to
	/// 7.
	/// </summary>
	public bool InBounds(int x, int y, int b = 0) => x >= b && x < Tiles.GetLength(0) - b && y >= b && y < Tiles.GetLength(1) - b;
	public bool InBounds(Vector2Int p, int b = 0) => InBounds(p.x, p.y, b);
	/// <summary>
	/// Returns null outside the grid instead of throwing, so callers must handle null near edges.
	/// </summary>
	public PathTile Get(int x, int y) => InBounds(x, y) ? Tiles[x, y] : null;
	public PathTile Get(Vector2Int p) => Get(p.x, p.y);

	public float RaiseChance = 0.1f;
	public int MaxRaises = 2;
	public int MaxSameDirection = 1;

	public bool EastExit = true;
	public bool NorthExit = true;

	public float TurnChance = 0.25f;

	public int IslandCount;

	public bool EntranceDirection;

	[NonSerialized]
	public List<SpawnPoint> SpawnPoints = new List<SpawnPoint>();

	public PathLevelMatcherLibrary MatcherLibrary;

	public event Action<PathLevelGenerator, int> Generated;

	private Vector2Int[] directions = new Vector2Int[]
	{
		Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right,
	};

	/// <summary>
	/// Retypes the neighbour, links both tiles both ways and copies the height across, then returns
	/// the neighbour's position. Both cells must be inside the grid, because the result of Get is
	/// dereferenced.
	/// </summary>
	private Vector2Int Expand(Vector2Int position, Vector2Int direction, PathTileType type, bool mainPath = false)
	{
		var tile = Get(position);
		var next = Get(position + direction);

		next.Type = type;
		tile.SetConnection(direction, true);
		next.SetConnection(-direction, true);
		next.Height = tile.Height;

		if (mainPath) tile.MainPath = true;
		if (mainPath) next.MainPath = true;

		return position + direction;
	}

	private void Set(Vector2Int position, PathTileType type, int height)
	{
		var tile = Get(position);
		tile.Type = type;
		tile.Height = height;
	}

	private void BaseGeneration(XRandom random)
	{
		var raises = 0;
		
		var iterations = 1000;
		var generated = new List<Vector2Int>();

		// Both cursors start on the same cell, in column Border + 1 and the middle row; one heads
		// up and the other down.
		var cursors = new List<Cursor>
		{
			new Cursor { Position = new Vector2Int(Border + 1, Size.y / 2), Direction = Vector2Int.up },
			new Cursor { Position = new Vector2Int(Border + 1, Size.y / 2), Direction = Vector2Int.down },
		};

		foreach (var cursor in cursors)
		{
			// Links the two cells to the cursor's left, then makes the far one the Entrance. With
			// Border 2 this gives Entrance at x 1 and Ground at x 2 and 3.
			Expand(cursor.Position + Vector2Int.left, Vector2Int.right, PathTileType.Ground, true);
			Expand(cursor.Position + Vector2Int.left * 2, Vector2Int.right, PathTileType.Ground, true);
			Get(cursor.Position + Vector2Int.left * 2).Type = PathTileType.Entrance;
		}

		while (--iterations > 0)
		{
			for (int i = 0; i < cursors.Count; i++)
			{
				var cursor = cursors[i];

				if (!generated.Contains(cursor.Position)) generated.Add(cursor.Position);

				// Ends this pass only, so once the target is reached each later pass stops here
				// without moving.
				if (generated.Count >= DesiredCount) break;

				var next = cursor.Position + cursor.Direction;
				var nextTile = Get(next);

				// A cursor steps only into a Pit inside the Border margin; when blocked it turns
				// right and tries again on the next pass.
				if (InBounds(next, Border) && nextTile.Type == PathTileType.Pit)
				{
					cursor.Position = Expand(cursor.Position, cursor.Direction, PathTileType.Ground, true);

					// Raises happen only when moving up or right. They apply after Expand copied
					// the height, so the new tile ends one level higher.
					if (cursor.Direction.x + cursor.Direction.y > 0 && random.Float() < RaiseChance && raises < MaxRaises) { nextTile.Height++; raises++; }
					if (random.Float() < TurnChance)
					{
						cursor.Direction = Vector2Utils.Rotate90Degrees(cursor.Direction, random.Float() < 0.5f);
						// Forcing x to be non-negative means a turn can point up, down or right
						// but never left.
						cursor.Direction.x = Mathf.Abs(cursor.Direction.x);
					}
				}
				else
				{
					cursor.Direction = Vector2Int.right;
				}	
			}
		}

		// Longest straight line

		var longestPosition = new Vector2Int(-1, -1);
		var longestLength = 0;
		var islandCount = 0;
		var longestHeight = 0;

		// Scans each column from the bottom. After the first non-Pit cell, pits are counted until
		// a non-Pit cell ends the gap. A gap of one cell counts as an island. Reaching the current
		// longest length records the gap and stops that column.
		for (int x = Border; x < Size.x - Border; x++)
		{
			bool began = false;
			bool inGap = false;

			int length = 0;
			int gapStart = 0;

			for (int y = Border; y < Size.y - Border; y++)
			{
				var tile = Get(x, y);

				if (tile.Type != PathTileType.Pit && !began)
				{
					began = true;
				}
				else if (began && tile.Type == PathTileType.Pit)
				{
					if (!inGap) gapStart = y;
					inGap = true;
					length++;
				}
				else if (inGap && tile.Type != PathTileType.Pit) // Any positive ground terminates
				{
					if (length == 1) islandCount++;

					if (length >= longestLength)
					{
						longestLength = length;
						// Records the tile just below the gap, which becomes the starting point of
						// the fill.
						longestPosition = new Vector2Int(x, gapStart - 1);
						longestHeight = tile.Height;
						break;
					}
				}
			}
		}

		// Fills the recorded gap upward with Ground at the height of the tile above the gap. The
		// last Expand links into that tile.
		if (longestLength > 1 || islandCount > 1)
		{
			while (InBounds(longestPosition, 0) && Get(longestPosition + Vector2Int.up).Type == PathTileType.Pit)
			{
				longestPosition = Expand(longestPosition, Vector2Int.up, PathTileType.Ground, true);
				Get(longestPosition).Height = longestHeight;
			}

			Expand(longestPosition, Vector2Int.up, PathTileType.Ground, true);
		}

		// Add Exit(s)
		if (EastExit)
		{
			// For each row, walks left from x = Size.x - Border to its first Ground tile. The row
			// with the smallest depth wins, and a later row wins a tie. With Size.x 10 and Border
			// 2, Ground at x 7 has depth 2, and 10 - 2 - 2 + 1 gives back x 7, so the Exit goes at
			// x 8.
			int bestDepth = 999;
			int bestRow = -1;
			for (int y = Border; y < Size.y - Border; y++)
			{
				int depth = 0;
				for (int x = Size.x - Border; x > 0; x--)
				{
					depth++;

					if (Get(x, y).Type != PathTileType.Ground) continue;

					if (depth > bestDepth) continue;

					bestRow = y;
					bestDepth = depth;
					break;
				}
			}
			Expand(new Vector2Int(Size.x - Border - bestDepth + 1, bestRow), Vector2Int.right, PathTileType.Exit);
		}

		if (NorthExit)
		{
			// Same search per column, walking down from the top, with the Exit placed above the
			// chosen Ground tile.
			int bestDepth = 999;
			int bestColumn = -1;
			for (int x = Border; x < Size.x - Border; x++)
			{
				int depth = 0;
				for (int y = Size.y - Border; y > 0; y--)
				{
					depth++;

					if (Get(x, y).Type != PathTileType.Ground) continue;

					if (depth > bestDepth) continue;

					bestColumn = x;
					bestDepth = depth;
					break;
				}
			}
			Expand(new Vector2Int(bestColumn, Size.y - Border - bestDepth + 1), Vector2Int.up, PathTileType.Exit);
		}

		iterations = 1000;

		while (generated.Count < DesiredCountExpand && --iterations > 0)
		{
			var from = random.Item(generated);
			var direction = random.Item(directions);

			var goal = from + direction;

			// Rejects goals outside the margin and goals with an Exit one or two steps away in any
			// direction; the ?. handles neighbours off the grid.
			if (!InBounds(goal, Border) || directions.Any(d => Get(goal + d)?.Type == PathTileType.Exit || Get(goal + d * 2)?.Type == PathTileType.Exit)) continue;

			var tileEnd = Get(goal);

			if (tileEnd.Type == PathTileType.Pit)
			{
				Expand(from, direction, PathTileType.Ground);

				tileEnd.Type = PathTileType.Ground;
				tileEnd.Height = Get(from).Height;

				// The branch tile takes the lowest height among its Ground neighbours, or keeps
				// its own height if none is lower.
				tileEnd.Height = directions.Min((Vector2Int d) => Get(tileEnd.Position + d) is PathTile tile && tile.Type == PathTileType.Ground ? tile.Height : tileEnd.Height);

				// Added to the list, so later branches can grow from this tile.
				generated.Add(goal);
			}
		}

		// Turns each Pit that touches a non-Pit cell into a Wall at the highest neighbour height.
		// It is skipped when IsObstructing finds Ground or Entrance diagonally from its up, right
		// or up-right neighbour.
		if (MatcherLibrary.GenerateWalls)
		{
			for (int x = 0; x < Tiles.GetLength(1); x++)
			{
				for (int y = 0; y < Tiles.GetLength(0); y++)
				{
					var tile = Get(y, x);
					if (tile.Type != PathTileType.Pit) continue;
					int neighbours = 0;
					int maxHeight = 0;
					foreach (var d in directions)
					{
						var t = Get(tile.Position + d);
						if (t == null || t.Type == PathTileType.Pit) continue;
						maxHeight = Mathf.Max(t.Height, maxHeight);
						neighbours++;
					}
					if (neighbours > 0)
					{
						if (IsObstructing(tile.Position + Vector2Int.one, ObstructDepth) || IsObstructing(tile.Position + Vector2Int.right, ObstructDepth) || IsObstructing(tile.Position + Vector2Int.up, ObstructDepth))
						{
							continue;
						}
						tile.Height = maxHeight;
						tile.Type = PathTileType.Wall;
					}
				}
			}
		}

		// Skips the outer ring so all four neighbours exist. This runs after the wall pass because
		// the Wall test depends on it.
		if (MatcherLibrary.GeneratePools)
		{
			for (int i = 1; i < Tiles.GetLength(1) - 1; i++)
			{
				for (int j = 1; j < Tiles.GetLength(0) - 1; j++)
				{
					var position = new Vector2Int(j, i);
					var tile = Get(position);

					if (tile.Type != PathTileType.Pit) continue;

					int grounds = 0, walls = 0, pits = 0, min = 999;

					foreach (var d in directions)
					{
						var check = Get(position + d);

						if (check.Type == PathTileType.Ground) grounds++;
						if (check.Type == PathTileType.Pit) pits++;

						if (check.Type == PathTileType.Wall) walls = 1;
						min = Mathf.Min(min, check.Height);
					}

					// A Pit becomes a Pool when it touches both Ground and a Wall, or two or more
					// Grounds with no Pit beside it. The pool sits at the lowest neighbour height.
					if ((grounds > 0 && walls > 0) || (grounds >= 2 && pits <= 0))
					{
						tile.Type = PathTileType.Pool;
						tile.Height = min;
					}
				}
			}
		}

		for (int y = 0; y < Tiles.GetLength(1); y++)
		{
			for (int x = 0; x < Tiles.GetLength(0); x++)
			{
				var tile = Get(x, y);
				// Leftover pits are dropped to -10, below any height assigned by the earlier
				// passes.
				if (tile.Type == PathTileType.Pit) tile.Height = -10;
			}
		}

		// A candidate is a Ground tile plus a direction whose cell two steps away is a Pit with
		// Pit at every Directions8 offset. A cell off the grid rules it out.
		var islands = new List<(Vector2Int start, Vector2Int direction)>();

		for (int y = 0; y < Tiles.GetLength(1); y++)
		{
			for (int x = 0; x < Tiles.GetLength(0); x++)
			{
				if (Get(x, y).Type != PathTileType.Ground) continue;

				foreach (var d in directions)
				{
					var islandTile = Get(x + d.x * 2, y + d.y * 2);

					if (islandTile is not null && islandTile.Type == PathTileType.Pit)
					{
						bool isValid = true;
						foreach (var other in Vector2IntUtils.Directions8)
						{
							var t = Get(islandTile.Position + other);
							if (t == null || t.Type != PathTileType.Pit)
							{ 
								isValid = false; 
								break;
							}
						}

						if (isValid) islands.Add((new Vector2Int(x, y), d));
					}
				}
			}
		}

		// For each chosen candidate, the middle cell becomes a bridge, vertical when the direction
		// has no x, and the far cell becomes Ground; both take the start tile's height.
		foreach (var island in random.ItemTake(islands, IslandCount))
		{
			var tile = Get(island.start);
			var bridge = Get(island.start + island.direction);
			var next = Get(island.start + island.direction + island.direction);

			bridge.Type = island.direction.x == 0 ? PathTileType.Bridge_Ver : PathTileType.Bridge_Hor;
			next.Type = PathTileType.Ground;
			next.Height = bridge.Height = tile.Height;
		}
	}

	public void Generate(int seed, Action<XRandom, PathTile[,]> customPathing = null)
	{
		Seed = seed;

		if (Application.isPlaying) {
			Debug.Log($"Generating level with seed {seed} and section {MatcherLibrary.name}");
		}
		
		var random = new XRandom(seed);

		Tiles = new PathTile[Size.x, Size.y];

		for (int x = 0; x < Tiles.GetLength(1); x++)
		{
			for (int y = 0; y < Tiles.GetLength(0); y++)
			{
				Tiles[y, x] = new PathTile { Position = new Vector2Int(y, x) };
			}
		}

		// A callback replaces BaseGeneration entirely and receives the all-Pit grid along with the
		// seeded random.
		if (customPathing is not null) customPathing.Invoke(random, Tiles);
		else BaseGeneration(random);

		// Components
		foreach (var step in GetComponents<PathLevelGeneratorStep>())
		{
			step.Clear();
			// Each step is cleared first, so a disabled step keeps no output from a previous run.
			if (step.Enabled) step.Process(this, seed);
		}

		// Calculate rect

		RectInt rect = new RectInt();
		bool first = true;

		for (int x = 0; x < Tiles.GetLength(1); x++)
		{
			for (int y = 0; y < Tiles.GetLength(0); y++)
			{
				var tile = Tiles[y, x];

				if (tile is null || tile.Type != PathTileType.Ground) continue;

				if (first)
				{
					rect.min = new Vector2Int(y, x);
					rect.max = new Vector2Int(y, x);

					first = false;
				}

				rect.xMin = Mathf.Min(y, rect.xMin);
				rect.yMin = Mathf.Min(x, rect.yMin);
				rect.xMax = Mathf.Max(y, rect.xMax);
				rect.yMax = Mathf.Max(x, rect.yMax);
			}
		}

		// Calculate bounds

		var scale = new Vector3((rect.width + 1) * Scale.x, 0, (rect.height + 1) * Scale.z);

		// Scales first and then rotates by Angle about Y, the same order GetMatrix uses.
		Singleton<CameraFollow>.Instance.Bounds.transform.position = Quaternion.Euler(0.0f, Angle, 0.0f) * Vector3.Scale(rect.center.AsVector3(), Scale);
		Singleton<CameraFollow>.Instance.Bounds.transform.localScale = scale;

		// Done setting up path

		Generated?.Invoke(this, seed);
	}

	/// <summary>
	/// Walks d cells diagonally up and right from p. Returns true on Ground or Entrance, and false
	/// at the grid edge or after d cells.
	/// </summary>
	private bool IsObstructing(Vector2Int p, int d)
	{
		for (int i = 0; i < d; i++)
		{
			var tile = Get(p + i * Vector2Int.one);

			if (tile == null) return false;
			if (tile.Type == PathTileType.Ground || tile.Type == PathTileType.Entrance) return true;
		}

		return false;
	}

	/// <summary>
	/// Tiles are placed at (x, height, y), so grid y maps to world z before scaling and rotation.
	/// </summary>
	public Matrix4x4 GetMatrix() => Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0.0f, Angle, 0.0f), Scale);

	// Drawing.
	[Header("Debug")]
	public bool Draw = false;

	public Mesh Cube;
	public Material Material;

	/// <summary>
	/// Draws one cube instance per non-Pit tile, stretched to the tile's Height and centred at half
	/// of it so its base sits at zero.
	/// </summary>
	private void Update()
	{
		if (!Draw || Tiles is null) return;

		var matrix = GetMatrix();
		var matrices = new List<Matrix4x4>();

		for (int y = 0; y < Tiles.GetLength(1); y++)
		{
			for (int x = 0; x < Tiles.GetLength(0); x++)
			{
				var tile = Get(x, y);
				if (tile.Type == PathTileType.Pit) continue;

				matrices.Add(matrix * Matrix4x4.TRS(new Vector3(x, tile.Height / 2f, y), Quaternion.identity, new Vector3(1, tile.Height, 1)));
			}
		}

		Graphics.DrawMeshInstanced(Cube, 0, Material, matrices.ToArray(), matrices.Count);
	}

	/// <summary>
	/// Draws a coloured square per tile at its height, plus a white half-cell line toward each
	/// linked side. The line is lifted at its end when the neighbour is higher.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (Tiles is null) return;

		Gizmos.matrix = GetMatrix();

		for (int y = 0; y < Tiles.GetLength(1); y++)
		{
			for (int x = 0; x < Tiles.GetLength(0); x++)
			{
				var t = Get(x, y);

				Gizmos.color = GetColor(t);
				Gizmos.DrawWireCube(new Vector3(x, t.Height + 0.05f, y), new Vector3(0.9f, 0, 0.9f));

				Gizmos.color = Color.white;

				// Connections
				foreach (var d in directions)
				{
					if (t.GetConnection(d))
					{
						var o = Get(t.Position + d);

						var p = new Vector3(t.Position.x, t.Height + 0.05f, t.Position.y);
						var e = p + new Vector3(d.x, 0, d.y) * 0.5f;

						if (o.Height > t.Height) e.y += o.Height - t.Height;

						Gizmos.DrawLine(p, e);
					}
				}
			}
		}
	}

	/// <summary>
	/// Blocker and both bridge types fall through to white.
	/// </summary>
	private Color GetColor(PathTile t) => t.Type switch
	{
		PathTileType.Pit => Color.black,
		PathTileType.Ground => Color.green,
		PathTileType.Wall => Color.white,
		PathTileType.Entrance => Color.red,
		PathTileType.Exit => Color.blue,
		PathTileType.Pool => Color.cyan,
		_ => Color.white,
	};

	public void Regenerate() => Generate(Seed);
	
	/// <summary>
	/// Drops the grid, so Update and the gizmos draw nothing until the next Generate.
	/// </summary>
	public void Clear()
	{
		Tiles = null;
		SpawnPoints.Clear();

		// Components
		foreach (var step in GetComponents<PathLevelGeneratorStep>())
		{
			step.Clear();
		}
	}
}
