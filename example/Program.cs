// Plays the engine's and the inspector's part for one scene, as Unity would: it builds the scene,
// sets the Maze's fields from the arguments, presses one of the component's actions or runs the
// play loop, and prints what the MazeHolder holds as a map, one character (the tag) a tile.
//
//   dotnet run --project example -- ACTION name=value ...
//
// ACTION: Generate (the default), FillTemplate, GenerateFromTemplate or Play. name=value sets the
// Maze field of that name; coins=N sets the coin's number; open=R,C paints a template cell open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Maze maze = new GameObject("Maze").AddComponent<Maze>();
		maze.wall = Prefab("#");
		maze.tiles.island = Prefab("o");
		maze.tiles.wall = Prefab("=");
		maze.tiles.corner = Prefab("+");
		maze.tiles.threeProng = Prefab("T");
		maze.tiles.cross = Prefab("X");
		maze.tiles.edge = Prefab("-");
		maze.tiles.empty = Prefab(".");
		NodeObject coin = new NodeObject();
		coin.@object = Prefab("$");
		coin.number = 2;
		maze.SetNodeObject(new NodeObject[]{coin});
		
		string action = "Generate";
		List<int[]> open = new List<int[]>();
		foreach (string arg in args)
		{
			int eq = arg.IndexOf('=');
			if (eq < 0)
			{
				action = arg;
				continue;
			}
			string name = arg.Substring(0, eq);
			string value = arg.Substring(eq + 1);
			if (name == "coins")
			{
				coin.number = int.Parse(value);
			}
			else if (name == "open")
			{
				open.Add(Ints(value));
			}
			else
			{
				FieldInfo field = typeof(Maze).GetField(name);
				field.SetValue(maze, field.FieldType == typeof(int[]) ? Ints(value) : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
			}
		}
		
		if (action == "Play")
		{
			Application.isPlaying = true;
			maze.Start();
			int frames = 0;
			do
			{
				maze.Update();
				frames++;
			}
			while (maze.ResumeCoroutines());
			Console.WriteLine("frames: " + frames);
		}
		else if (action == "FillTemplate")
		{
			maze.FillTemplate();
			foreach (int[] cell in open)
			{
				maze.template[cell[0], cell[1]] = -3;
				maze.DrawTemplateAround(cell[0], cell[1]);
			}
			maze.MakeSerializedTemplate();
			Console.WriteLine("serializedTemplate=" + string.Join(",", maze.serializedTemplate));
		}
		else if (action == "GenerateFromTemplate")
		{
			maze.GenerateFromTemplate();
		}
		else
		{
			maze.Generate();
		}
		PrintMap(maze);
	}
	
	static Transform Prefab(string tag)
	{
		GameObject prefab = new GameObject(tag);
		prefab.tag = tag;
		return prefab.transform;
	}
	
	static int[] Ints(string list)
	{
		string[] parts = list.Split(',');
		int[] ints = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			ints[i] = int.Parse(parts[i]);
		}
		return ints;
	}
	
	/// <summary>
	/// Row from localPosition.z and column from localPosition.x, both divided by spacing.
	/// </summary>
	static void PrintMap(Maze maze)
	{
		Transform holder = maze.transform.Find("MazeHolder");
		if (holder == null)
		{
			return;
		}
		List<char[]> rows = new List<char[]>();
		foreach (Transform tile in holder)
		{
			int r = (int) Math.Round(tile.localPosition.z / maze.spacing);
			int c = (int) Math.Round(tile.localPosition.x / maze.spacing);
			while (rows.Count <= r)
			{
				rows.Add(new char[0]);
			}
			if (rows[r].Length <= c)
			{
				char[] longer = new string(' ', c + 1).ToCharArray();
				rows[r].CopyTo(longer, 0);
				rows[r] = longer;
			}
			rows[r][c] = tile.gameObject.tag[0];
		}
		foreach (char[] row in rows)
		{
			Console.WriteLine(new string(row));
		}
	}
}
