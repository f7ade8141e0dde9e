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
		int extra = maze.outerWalls ? 1 : -1;
		char[,] grid = new char[maze.l * 2 + extra, maze.w * 2 + extra];
		foreach (Transform tile in maze.transform.Find("MazeHolder"))
		{
			int r = (int) System.Math.Round(tile.localPosition.z / maze.spacing);
			int c = (int) System.Math.Round(tile.localPosition.x / maze.spacing);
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
				if ((r - offset) % 2 != (c - offset) % 2 && grid[r, c] != '#')
				{
					passages++;
				}
			}
		}
		bool[,] seen = new bool[grid.GetLength(0), grid.GetLength(1)];
		Stack<int[]> todo = new Stack<int[]>();
		todo.Push(new int[]{offset, offset});
		int cells = 0;
		while (todo.Count > 0)
		{
			int[] p = todo.Pop();
			int r = p[0];
			int c = p[1];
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
	
	[Fact]
	public void GenerateDrawsAPerfectMazeTileByTile()
	{
		Maze maze = Scene(6, 4);
		maze.Generate();
		
		Assert.Equal(1, Count(maze.transform));
		char[,] grid = Read(maze);
		int passages;
		Assert.Equal(24, Reached(grid, 1, out passages));
		Assert.Equal(23, passages);
		foreach (char tile in grid)
		{
			Assert.NotEqual('\0', tile);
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
			float r = (thing.localPosition.z - kind.Position.z) / maze.spacing;
			float c = (thing.localPosition.x - kind.Position.x) / maze.spacing;
			Assert.Equal(1, r % 2);
			Assert.Equal(1, c % 2);
			Assert.Equal(kind.Position.y, thing.localPosition.y);
			Assert.Equal(kind.Rotation.y, Yaw(thing));
			Assert.True(cells.Add(r + "," + c));
			coins += kind == coin ? 1 : 0;
		}
		Assert.Equal(4, cells.Count);
		Assert.Equal(3, coins);
	}
}
