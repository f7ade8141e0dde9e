using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MazeTests
{
	/// <summary>
	/// The scene a user sets up: a Maze added to a GameObject, with a wall prefab and a full
	/// tileset, each prefab tagged with the character the map shows for it.
	/// </summary>
	static Maze Scene(int w, int l)
	{
		Maze maze = new GameObject("Maze").AddComponent<Maze>();
		maze.w = w;
		maze.l = l;
		maze.wall = Prefab("#");
		maze.tiles.island = Prefab("o");
		maze.tiles.wall = Prefab("=");
		maze.tiles.corner = Prefab("+");
		maze.tiles.threeProng = Prefab("T");
		maze.tiles.cross = Prefab("X");
		maze.tiles.edge = Prefab("-");
		maze.tiles.empty = Prefab(".");
		return maze;
	}
	
	static Transform Prefab(string tag)
	{
		GameObject prefab = new GameObject(tag);
		prefab.tag = tag;
		return prefab.transform;
	}
	
	/// <summary>
	/// The drawn MazeHolder as a grid of tags, row from z and column from x; blank where nothing
	/// stands. Fails when two tiles stand on one cell.
	/// </summary>
	static char[,] Read(Maze maze)
	{
		// Cells sit on every second index with wall slots between them, so a side is 2n+1 with
		// outer walls and 2n-1 without; for example, l=4 gives 9 rows with them and 7 without.
		int extra = maze.outerWalls ? 1 : -1;
		char[,] grid = new char[maze.l * 2 + extra, maze.w * 2 + extra];
		foreach (Transform tile in maze.transform.Find("MazeHolder"))
		{
			int r = (int) System.Math.Round(tile.localPosition.z / maze.spacing);
			int c = (int) System.Math.Round(tile.localPosition.x / maze.spacing);
			// '\0' means no tile has landed on this cell yet, so a second tile on the same cell
			// fails here.
			Assert.Equal('\0', grid[r, c]);
			grid[r, c] = tile.gameObject.tag[0];
		}
		return grid;
	}
	
	/// <summary>
	/// The turn around the vertical axis, in whole degrees.
	/// </summary>
	static double Yaw(Transform t)
	{
		// A pure turn of θ about y is the quaternion (0, sin θ/2, 0, cos θ/2), so twice atan2(y,
		// w) gives θ back; for Euler(0,90,0), y = w ≈ 0.707, the atan2 is 45°, and doubled it is
		// 90.
		return System.Math.Round(2 * System.Math.Atan2(t.localRotation.y, t.localRotation.w) * 180 / System.Math.PI);
	}
	
	static int Count(Transform parent)
	{
		int count = 0;
		foreach (Transform child in parent)
		{
			count++;
		}
		return count;
	}
	
	/// <summary>
	/// Walks the open tiles from the first cell. Returns how many cells it reaches and counts the
	/// opened walls between cells.
	/// </summary>
	static int Reached(char[,] grid, int offset, out int passages)
	{
		passages = 0;
		for (int r = offset; r < grid.GetLength(0) - offset; r++)
		{
			for (int c = offset; c < grid.GetLength(1) - offset; c++)
			{
				// Relative to the offset, the parities of the row and column differ only on a wall
				// slot between two cells, so every such slot that is not '#' counts as an opened
				// passage.
				if ((r - offset) % 2 != (c - offset) % 2 && grid[r, c] != '#')
				{
					passages++;
				}
			}
		}
		// Depth-first fill from the first cell through any position that is not '#'; only
		// positions that are even in both row and column past the offset count as cells.
		bool[,] seen = new bool[grid.GetLength(0), grid.GetLength(1)];
		Stack<int[]> todo = new Stack<int[]>();
		todo.Push(new int[]{offset, offset});
		int cells = 0;
		while (todo.Count > 0)
		{
			int[] p = todo.Pop();
			int r = p[0];
			int c = p[1];
			// Neighbours are pushed unchecked, and bounds, repeats and walls are all rejected here
			// when they are popped.
			if (r < 0 || c < 0 || r >= grid.GetLength(0) || c >= grid.GetLength(1) || seen[r, c] || grid[r, c] == '#')
			{
				continue;
			}
			seen[r, c] = true;
			if ((r - offset) % 2 == 0 && (c - offset) % 2 == 0)
			{
				cells++;
			}
			todo.Push(new int[]{r + 1, c});
			todo.Push(new int[]{r - 1, c});
			todo.Push(new int[]{r, c + 1});
			todo.Push(new int[]{r, c - 1});
		}
		return cells;
	}
	
	static string Text(int[,] template)
	{
		string text = "";
		for (int i = 0; i < template.GetLength(0); i++)
		{
			for (int j = 0; j < template.GetLength(1); j++)
			{
				text += template[i, j] + ",";
			}
			text += "/";
		}
		return text;
	}
	
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, true)]
	[InlineData(false, false)]
	[InlineData(true, false)]
	public void GenerateDrawsAPerfectMazeTileByTile(bool prims, bool outerWalls)
	{
		Maze maze = Scene(6, 4);
		maze.prims = prims;
		maze.outerWalls = outerWalls;
		maze.Generate();
		
		Assert.Equal(1, Count(maze.transform));
		char[,] grid = Read(maze);
		int passages;
		// A 6 by 4 maze has 24 cells, and a tree joining 24 cells has exactly 23 edges. So
		// reaching every cell through 23 passages means the maze is connected and has no loops.
		Assert.Equal(24, Reached(grid, outerWalls ? 1 : 0, out passages));
		Assert.Equal(23, passages);
		foreach (char tile in grid)
		{
			Assert.NotEqual('\0', tile);
		}
	}
	
	[Fact]
	public void ExtraWallsRemovedOpenThatManyMorePassages()
	{
		Maze maze = Scene(6, 6);
		maze.extraWallsRemoved = 5;
		maze.Generate();
		int passages;
		// A 6 by 6 tree over 36 cells would have 35 passages; removing 5 extra walls should bring
		// that to 40.
		Assert.Equal(36, Reached(Read(maze), 1, out passages));
		Assert.Equal(40, passages);
		
		Maze small = Scene(2, 2);
		small.extraWallsRemoved = 2;
		small.Generate();
		char[,] grid = Read(small);
		for (int i = 0; i < 5; i++)
		{
			// The 2 by 2 grid is 5 by 5, and this compares row 0, row 4, column 0 and column 4
			// with "####". That way, removing extra walls must never open the border.
			Assert.Equal("####", "" + grid[0, i] + grid[4, i] + grid[i, 0] + grid[i, 4]);
		}
	}
	
	[Fact]
	public void AdvancedTilesFollowTheirWallNeighbours()
	{
		Maze maze = Scene(4, 3);
		maze.advanced = true;
		maze.Generate();
		Transform holder = maze.transform.Find("MazeHolder");
		System.Func<int, int, string> shape = (r, c) => {
			// Wall tiles are found by the name "wall" plus row, a dash and column. The string
			// pairs a tag with a yaw, such as "+-90" for a corner turned -90 degrees.
			Transform tile = holder.Find("wall" + r + "-" + c);
			return tile.gameObject.tag + Yaw(tile);
		};
		char[,] grid = Read(maze);
		
		Assert.Equal("+0", shape(0, 0));
		Assert.Equal("+-90", shape(0, 8));
		Assert.Equal("+90", shape(6, 0));
		Assert.Equal("+180", shape(6, 8));
		for (int c = 1; c < 8; c++)
		{
			// A top-border tile is expected to be a T facing inward when the position below it is
			// not an empty tile. Otherwise it is a straight wall at yaw 0; the other borders
			// follow with their own yaws.
			Assert.Equal(grid[1, c] != '.' ? "T0" : "=0", shape(0, c));
			Assert.Equal(grid[5, c] != '.' ? "T180" : "=0", shape(6, c));
		}
		for (int r = 1; r < 6; r++)
		{
			Assert.Equal(grid[r, 1] != '.' ? "T90" : "=90", shape(r, 0));
			Assert.Equal(grid[r, 7] != '.' ? "T-90" : "=90", shape(r, 8));
		}
	}
	
	[Fact]
	public void GeneratingAgainReplacesTheHolderAndDrawsEmptyTilesOnlyWhenSet()
	{
		Maze maze = Scene(3, 3);
		maze.Generate();
		maze.tiles.empty = null;
		maze.Generate();
		// After the second Generate there is still exactly one child, so the first holder was
		// replaced rather than joined.
		Assert.Equal(1, Count(maze.transform));
		foreach (char tile in Read(maze))
		{
			Assert.NotEqual('.', tile);
		}
	}
	
	[Fact]
	public void ErrorlessRefusesSettingsItCannotUse()
	{
		// Width 0, length 0, five coins for four cells, no wall prefab, and advanced tiles with no
		// cross tile.
		Maze[] refused = {Scene(0, 3), Scene(3, 0), Scene(2, 2), Scene(3, 3), Scene(3, 3)};
		NodeObject coins = new NodeObject();
		coins.@object = Prefab("$");
		coins.number = 5;
		refused[2].SetNodeObject(new NodeObject[]{coins});
		refused[3].wall = null;
		refused[4].advanced = true;
		refused[4].tiles.cross = null;
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetOut(log);
		try
		{
			foreach (Maze maze in refused)
			{
				Assert.Null(maze.CreateMazeArray());
				maze.Generate();
				Assert.Null(maze.transform.Find("MazeHolder"));
			}
		}
		finally
		{
			System.Console.SetOut(console);
		}
		string[] expected = {"width", "length", "not enough nodes", "No wall prefab", "No wall prefab"};
		string[] lines = log.ToString().Split('\n');
		for (int i = 0; i < 10; i++)
		{
			// Each refused maze logs two lines, one from CreateMazeArray and one from Generate, so
			// line i belongs to expected[i / 2].
			Assert.Contains(expected[i / 2], lines[i]);
		}
	}
	
	[Fact]
	public void PlayDrawsAtStartOnlyWhenAskedAndOverFrames()
	{
		Application.isPlaying = true;
		try
		{
			Maze idle = Scene(3, 3);
			idle.Start();
			Assert.Null(idle.transform.Find("MazeHolder"));
			
			Maze maze = Scene(3, 3);
			maze.generateAtRuntime = true;
			maze.yieldAfter = 10;
			maze.Start();
			// StartCoroutine runs to the first yield at once, so Start already shows 10 tiles. A 3
			// by 3 maze with outer walls has 7×7 = 49, and the remaining 39 come over four frames
			// of 10 or fewer.
			Assert.Equal(10, Count(maze.transform.Find("MazeHolder")));
			int frames = 0;
			do
			{
				maze.Update();
				frames++;
			}
			while (maze.ResumeCoroutines());
			Assert.Equal(4, frames);
			Assert.Equal(49, Count(maze.transform.Find("MazeHolder")));
		}
		finally
		{
			Application.isPlaying = false;
		}
	}
	
	[Fact]
	public void NodeObjectsStandOnTheirOwnCellsAtSpacingPlusOffset()
	{
		Maze maze = Scene(4, 4);
		maze.spacing = 2;
		NodeObject coin = new NodeObject();
		coin.@object = Prefab("$");
		coin.number = 3;
		coin.Position = new Vector3(0.5f, 1, 0.25f);
		coin.Rotation = new Vector3(0, 90, 0);
		NodeObject key = new NodeObject();
		key.@object = Prefab("k");
		key.number = 1;
		maze.SetNodeObject(new NodeObject[]{coin, key});
		maze.Generate();
		
		HashSet<string> cells = new HashSet<string>();
		int coins = 0;
		foreach (Transform thing in maze.transform.Find("MazeHolder"))
		{
			NodeObject kind = thing.gameObject.tag == "$" ? coin : thing.gameObject.tag == "k" ? key : null;
			if (kind == null)
			{
				continue;
			}
			// Subtracting the object's offset and dividing by spacing recovers its grid index. For
			// example, a coin at x = 2.5 with offset 0.5 and spacing 2 gives column 1, an odd
			// index because outer walls push cells to odd positions.
			float r = (thing.localPosition.z - kind.Position.z) / maze.spacing;
			float c = (thing.localPosition.x - kind.Position.x) / maze.spacing;
			Assert.Equal(1, r % 2);
			Assert.Equal(1, c % 2);
			Assert.Equal(kind.Position.y, thing.localPosition.y);
			Assert.Equal(kind.Rotation.y, Yaw(thing));
			// HashSet.Add returns false on a repeat, so two objects on one cell fail; 3 coins and
			// 1 key make the 4 cells.
			Assert.True(cells.Add(r + "," + c));
			coins += kind == coin ? 1 : 0;
		}
		Assert.Equal(4, cells.Count);
		Assert.Equal(3, coins);
	}
	
	[Fact]
	public void PaintedTemplateAreaStaysOpenInAConnectedMaze()
	{
		// Cells (3,3), (3,5) and (5,5) of the 11 by 11 grid, joined by the wall slots (3,4) and
		// (4,5); -3 paints each one open.
		int[][] painted = {new int[]{3, 3}, new int[]{3, 4}, new int[]{3, 5}, new int[]{4, 5}, new int[]{5, 5}};
		foreach (bool prims in new bool[]{false, true})
		{
			Maze maze = Scene(5, 5);
			maze.prims = prims;
			maze.FillTemplate();
			foreach (char tile in Read(maze))
			{
				Assert.Equal('#', tile);
			}
			foreach (int[] cell in painted)
			{
				maze.template[cell[0], cell[1]] = -3;
				maze.DrawTemplateAround(cell[0], cell[1]);
				Assert.Equal('.', Read(maze)[cell[0], cell[1]]);
			}
			maze.MakeSerializedTemplate();
			// Clearing the template makes GenerateFromTemplate work from serializedTemplate alone.
			maze.template = null;
			maze.GenerateFromTemplate();
			
			char[,] grid = Read(maze);
			foreach (int[] cell in painted)
			{
				Assert.NotEqual('#', grid[cell[0], cell[1]]);
			}
			int passages;
			Assert.Equal(25, Reached(grid, 1, out passages));
		}
	}
	
	[Fact]
	public void TemplateUpkeepRestoresResizesAndBorders()
	{
		Maze maze = Scene(1, 1);
		maze.Update();
		Assert.Null(maze.template);
		maze.serializedTemplate = new int[]{1, 2, 3, 4, 5, 6, 3};
		maze.Update();
		// Update rebuilds the 2 by 3 template from the serialized values, as the expected text
		// shows.
		Assert.Equal("1,2,3,/4,5,6,/", Text(maze.template));
		
		maze.AdjustTemplateForResize();
		// Resizing to the 3 by 3 grid of a 1 by 1 maze keeps the overlapping 2 by 2 corner and
		// fills the rest with -1.
		Assert.Equal("1,2,-1,/4,5,-1,/-1,-1,-1,/", Text(maze.template));
		
		maze.AdjustTemplateForOuterWalls();
		// Turning outer walls on shifts the content by one and pads the grid to 5 by 5 with -1;
		// turning them off strips that border again.
		Assert.Equal("-1,-1,-1,-1,-1,/-1,1,2,-1,-1,/-1,4,5,-1,-1,/-1,-1,-1,-1,-1,/-1,-1,-1,-1,-1,/", Text(maze.template));
		maze.outerWalls = false;
		maze.AdjustTemplateForOuterWalls();
		Assert.Equal("1,2,-1,/4,5,-1,/-1,-1,-1,/", Text(maze.template));
	}
}
