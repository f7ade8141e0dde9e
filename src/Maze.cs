/*
 * Builds a maze of w by l cells as a grid of int codes and spawns it under a child named
 * MazeHolder. Generate calls CreateMazeArray, which sizes the grid in InitGrid with cells at every
 * second index and walls between them, carves it depth-first or by Prim's, opens extra walls and
 * places object indices; GenerateFromArray then hands the grid to the DrawMaze coroutine, which
 * instantiates every entry. Codes: -1 wall, -2 open, -3 template area, -4 and -5 carving marks
 * inside one, zero or more a nodeObjects index. InitGrid and CreateMazeArray set the shared rows,
 * cols and offset that later steps read.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class Maze : MonoBehaviour
{
	/// <summary>
	/// Single prefab used for every wall when advanced is false; Errorless refuses to generate
	/// without it in that mode.
	/// </summary>
	public Transform wall;
	/// <summary>
	/// Width in cells. The grid gets 2w+1 columns with outer walls and 2w-1 without, and Errorless
	/// rejects zero or less.
	/// </summary>
	public int w = 5;
	/// <summary>
	/// Length in cells, mapped to grid rows the same way w maps to columns.
	/// </summary>
	public int l = 5;
	public bool outerWalls = true;
	/// <summary>
	/// How many extra standing walls RemoveRandomWalls turns to -2 after carving.
	/// </summary>
	public int extraWallsRemoved = 0;
	/// <summary>
	/// When true, ChooseTile picks each wall from tiles by the shape its neighbouring walls form;
	/// when false, every wall is the single wall prefab.
	/// </summary>
	public bool advanced = false;
	/// <summary>
	/// Selects GeneratePrimsMaze over GenerateDepthFirstMaze.
	/// </summary>
	public bool prims = false;
	public bool generateAtRuntime = false;
	/// <summary>
	/// In play mode DrawMaze waits one frame after this many grid entries; 0 draws everything
	/// without waiting.
	/// </summary>
	public int yieldAfter = 0;
	/// <summary>
	/// A grid value i of zero or more draws nodeObjects[i], and each entry's number is how many
	/// copies PlaceNodeObjects scatters.
	/// </summary>
	public NodeObject[] nodeObjects;
	/// <summary>
	/// Set by GenerateFromArray and cleared when DrawMaze has handled the last grid entry.
	/// </summary>
	public bool generating;
	/// <summary>
	/// Distance between neighbouring grid entries, along local x for columns and local z for rows.
	/// </summary>
	public float spacing = 1;
	public Tiles tiles;
	
	/// <summary>
	/// Uses the same code layout as a generated grid and seeds it in GenerateFromTemplate;
	/// MakeSerializedTemplate and ReadSerializedTemplate convert it to and from serializedTemplate.
	/// </summary>
	public int[,] template;
	/// <summary>
	/// Row-major copy of template with one extra last element that holds the column count.
	/// </summary>
	public int[] serializedTemplate;
	public int numberOfNO=0;
	public bool NOExpand = true;
	public int NOSize;
	
	private int offset = 1; //used to determine the starting offset if there is an outer wall
	/// <summary>
	/// InitGrid sets rows and cols; GetAvailableDirs, SeeTemplateArea, GeneratePrimsMaze and
	/// PrintGrid bound their indices by them, so InitGrid must have run for the current grid first.
	/// </summary>
	private int rows;
	private int cols;
	
	public Maze()
	{
		// NOSize has no initializer and is still 0 here, so the array starts empty and the Length
		// loops in Errorless and PlaceNodeObjects run zero times until objects are set.
		nodeObjects = new NodeObject[NOSize];
	}
	
	public virtual void  SetNodeObject(NodeObject[] m)
    {
        // Stores the caller's array reference, so later changes to that array show up here.
        nodeObjects = m;
    }
	
	public virtual void  MakeSerializedTemplate()
    {
        // For example, a 3 by 5 template gives 16 ints: entries 0 to 14 in row order, then 5 as
        // the column count.
        serializedTemplate = new int[template.GetLength(0) * template.GetLength(1) + 1];
        for (int i = 0; i < template.GetLength(0); i++)
        {
            for (int j = 0; j < template.GetLength(1); j++)
            {
                serializedTemplate[i * template.GetLength(1) + j] = template[i, j];
            }
        }
        // The trailing column count is what lets ReadSerializedTemplate rebuild the two
        // dimensions.
        serializedTemplate[template.GetLength(0) * template.GetLength(1)] = template.GetLength(1);
    }
	
	public virtual void  ReadSerializedTemplate()
    {
        // The row count follows from the length. With 16 entries and cols 5, (16 - 1) / 5 gives 3
        // rows, and entry 7 goes to [7 / 5, 7 % 5] = [1, 2].
        int cols = serializedTemplate[serializedTemplate.Length - 1];
        template = new int[(serializedTemplate.Length - 1) / cols, cols];
		int i = 0;
        while (i < serializedTemplate.Length - 1)
        {
            template[i / cols, i % cols] = serializedTemplate[i];
            i++;
        }
    }
	
	public virtual void  Start()
    {
        // Outside play mode nothing is generated here; editor code has to call Generate or the
        // template methods.
        if (Application.isPlaying && generateAtRuntime)
        {
            Generate();
        }
    }
	//Creates and generates a maze object.
	
	public virtual void  Generate()
    {
        // A null result means Errorless failed and logged why; the existing MazeHolder is then
        // left in place.
        int[,] maze = CreateMazeArray();
        if (maze != null)
        {
            GenerateFromArray(maze);
        }
    }
	
	public virtual int[,] CreateMazeArray(bool fromTemplate)
    {
        // Everything below depends on valid prefabs and sizes, so a failed check returns null
        // rather than a partial grid.
        if (Errorless())
        {
            if (outerWalls)
            {
                // offset must be set before InitGrid and the carving steps, which place cells at
                // offset + 2k.
                offset = 1;
            }
            else
            {
                offset = 0;
            }
			
            // With fromTemplate the template's codes are copied in, so any -3 areas in it steer
            // the carving below.
            int[,] maze = InitGrid(fromTemplate);
            if (prims)
            {
                maze = GeneratePrimsMaze(maze);
            }
            else
            {
                maze = GenerateDepthFirstMaze(maze);
            }
            maze = RemoveRandomWalls(maze, extraWallsRemoved);
            // Objects go last because PlaceNodeObjects only accepts cells already carved to -2 or
            // lower.
            maze = PlaceNodeObjects(maze);
            return maze;
        }
        return null;
    }
	
	public virtual int[,] CreateMazeArray()
    {
        return CreateMazeArray(false);
    }
	
	//Update is called once per frame
	public virtual void  Update()
    {
        // Restores the template after deserialization or a script reload, when only the flat array
        // survived. A template never serialized comes back as an empty array, and there is nothing
        // to restore.
        if (template == null && serializedTemplate != null && serializedTemplate.Length > 0)
            ReadSerializedTemplate();
    }
	
	public virtual void  GenerateFromArray(int[,] maze)
    {
        // Stays true while the coroutine runs, which can span frames in play mode.
        generating = true;
        Transform tempHolder = transform.Find("MazeHolder");
        if (tempHolder != null)
        {
            // DestroyImmediate removes the old holder at once, so the transform.Find("MazeHolder")
            // calls in DrawMaze only find the new one.
            DestroyImmediate(tempHolder.gameObject);
        }
		
        GameObject mazeHolder;
        mazeHolder = new GameObject();
        // The holder sits at the parent's origin with identity rotation and unit scale, so tile
        // positions computed from spacing are local to this object.
        mazeHolder.transform.parent = transform;
        mazeHolder.name = "MazeHolder";
        mazeHolder.transform.localScale = Vector3.one;
        mazeHolder.transform.localRotation = Quaternion.identity;
        mazeHolder.transform.localPosition = new Vector3(0, 0, 0);
		
        // When DrawMaze yields, this returns before the maze is complete.
        StartCoroutine(DrawMaze(maze, yieldAfter));
    }
	//This is the function called from the Action
	
	public virtual void  GenerateFromTemplate()
    {
        // Order matters: the flat array is unpacked first, then resized to the current l and w, so
        // InitGrid's cell-by-cell copy lines up with the new grid.
        ReadSerializedTemplate();
        AdjustTemplateForResize();
        int[,] maze = CreateMazeArray(true);
        if (maze != null)
        {
            GenerateFromArray(maze);
        }
    }
	
	public virtual void  FillTemplate()
    {
        // Resets the template to all walls at the current size and draws it, skipping Errorless,
        // carving and object placement; serializedTemplate is not updated here.
        template = InitGrid();
        if (template != null)
        {
            GenerateFromArray(template);
        }
    }
	
	private bool Errorless()
    {
        // Only the first failing check is logged, and false is returned for every failure.
        bool errorless = false;
        int nCount = 0;
        for (int i = 0; i < nodeObjects.Length; i++)
        {
            // The total object count is checked against w * l because PlaceNodeObjects puts each
            // object on a separate cell.
            nCount += nodeObjects[i].number;
        }
        // In advanced mode all six shape tiles are required; tiles.empty is not, since drawing
        // skips non-wall entries when it is missing.
        if (!advanced && !wall || advanced && (!tiles.island || !tiles.wall || !tiles.corner || !tiles.threeProng || !tiles.cross || !tiles.edge))
        {
            Debug.Log("No wall prefab has been assigned, or tile is missing from your tileset. Please drag your tiles into the inspector.");
        }
        else if (w <= 0)
        {
            Debug.Log("Your maze width must be a positive number.");
        }
        else if (l <= 0)
        {
            Debug.Log("Your maze length must be a positive number.");
        }
        else if (nCount > w * l)
        {
            Debug.Log("There are not enough nodes for that many objects.");
        }
        else
        {
            errorless = true;
        }
        return errorless;
    }
	
	private int[,] InitGrid(bool fromTemplate)
    {
        int[,] grid = null;
        //create an array that is twice the width and the height of the actual maze.
        if (outerWalls)
        {
            rows = l * 2 + 1;
            cols = w * 2 + 1;
        }
        else
        {
            rows = l * 2 - 1;
            cols = w * 2 - 1;
        }
		
        grid = new int[rows, cols];
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                // Template entries outside the new grid are dropped, and grid entries beyond the
                // template start as walls.
                if (fromTemplate && i < template.GetLength(0) && j < template.GetLength(1))
                {
					
                    grid[i, j] = template[i, j];
                }
                else
                {
                    grid[i, j] = -1;
                }
            }
		}
        return grid;
    }
	
	private int[,] InitGrid()
    {
        return InitGrid(false);
    }
	
	private Array GetAvailableDirs(int[,] grid, int r, int c)
    {
		//grid = value for the tile
		//r = row placement
		//c = column placement
		//length = length of the array
		//push = pushes the new array into position
		
        Array dirs = new Array();
        // Directions are coded 0 for c + 2, 1 for r - 2, 2 for c - 2 and 3 for r + 2. This first
        // pass only applies on a visited template cell (-5) and only offers flooded neighbours
        // (-4) joined by a flooded wall.
        if (cols - 1 >= c + 2 && grid[r, c + 2] == -4 && grid[r, c + 1] == -4 && grid[r, c] == -5)
        {
            dirs.push(0);
        }
        if (r >= 2 && grid[r - 2, c] == -4 && grid[r - 1, c] == -4 && grid[r, c] == -5)
        {
            dirs.push(1);
        }
        if (c >= 2 && grid[r, c - 2] == -4 && grid[r, c - 1] == -4 && grid[r, c] == -5)
        {
            dirs.push(2);
        }
        if (rows - 1 >= r + 2 && grid[r + 2, c] == -4 && grid[r + 1, c] == -4 && grid[r, c] == -5)
        {
            dirs.push(3);
        }
        // Returning early keeps the walk inside a flooded template area while any adjacent part of
        // it is left unvisited.
        if (dirs.length > 0)
            return dirs;
		
        // Otherwise any unvisited cell two steps away counts, either a plain wall (-1) or an
        // unflooded template area (-3); the wall between is not checked.
        if (cols - 1 >= c + 2)
			if ((grid[r, c + 2] == -1 || grid[r, c + 2] == -3))
				dirs.push(0);
		if (r >= 2)
			if ((grid[r - 2, c] == -1 || grid[r - 2, c] == -3))
				dirs.push(1);
		if (c >= 2)
			if ((grid[r, c - 2] == -1 || grid[r, c - 2] == -3))
				dirs.push(2);
		if (rows - 1 >= r + 2) 
			if ((grid[r + 2, c] == -1 || grid[r + 2, c] == -3))
				dirs.push(3);
		
        return dirs;
    }
	
	private System.Object PickDir(Array dirs)
    {
        // Range with int bounds excludes the maximum, so every entry of dirs is equally likely.
        int r = UnityEngine.Random.Range(0, dirs.length);
        return dirs[r];
    }
	//For future reference: http://en.wikipedia.org/wiki/Maze_generation_algorithm
	
	//http://en.wikipedia.org/wiki/Depth-first_search
	
	private int[,] GenerateDepthFirstMaze(int[,] grid)
    {
        // The walk starts at the first cell, which matches offset.
        int r=0;

        int c=0;
		
        if (outerWalls)
        {
            r = 1;
            c = 1;
        }
        else
        {
            r = 0;
            c = 0;
        }
		
        // The stack records the walk, and the loop ends once every entry has been popped.
        Array stack = new Array();
        //Create an array in an array.
        stack[0] = new int[]{0, 0};
		
        // Starting inside a template area floods the whole area first, so the walk treats it as
        // one room to cover before leaving.
        if (grid[offset, offset] == -3)
        {
            SeeTemplateArea(grid, offset, offset);
            grid[offset, offset] = -5;
        }
        else
        {
            grid[offset, offset] = -2;
        }
        while (stack.length > 0)
        {
            Array dirs = GetAvailableDirs(grid, r, c);
            if (dirs.length > 0)
            {
                System.Object dir = PickDir(dirs);
                if (dir.Equals(0))
                {
                    // Entering a fresh -3 area floods it and marks the entered cell visited;
                    // entering a flooded cell marks it visited; any other target becomes open.
                    if (grid[r, c + 2] == -3)
                    {
                        SeeTemplateArea(grid, r, c + 2);
                        grid[r, c + 2] = -5;
                    }
                    else if (grid[r, c + 2] == -4)
                    {
                        grid[r, c + 2] = -5;
                    }
                    else
                    {
                        grid[r, c + 2] = -2;
                    }
                    // The wall between is always opened to -2, even inside a template area. Walls
                    // of the area that are never crossed stay -4, and since DrawMaze draws only -1
                    // as a wall, the whole area comes out open.
                    grid[r, c + 1] = -2;
                    c += 2;
                }
                else if (dir.Equals(1))
                {
                    if (grid[r - 2, c] == -3)
                    {
                        SeeTemplateArea(grid, r - 2, c);
                        grid[r - 2, c] = -5;
                    }
                    else if (grid[r - 2, c] == -4)
                    {
                        grid[r - 2, c] = -5;
                    }
                    else
                    {
                        grid[r - 2, c] = -2;
                    }
                    grid[r - 1, c] = -2;
                    r -= 2;
                }
                else if (dir.Equals(2))
                {
                    if (grid[r, c - 2] == -3)
                    {
                        SeeTemplateArea(grid, r, c - 2);
                        grid[r, c - 2] = -5;
                    }
                    else if (grid[r, c - 2] == -4)
                    {
                        grid[r, c - 2] = -5;
                    }
                    else
                    {
                        grid[r, c - 2] = -2;
                    }
                    grid[r, c - 1] = -2;
                    c -= 2;
                }
                else if (dir.Equals(3))
                {
                    if (grid[r + 2, c] == -3)
                    {
                        SeeTemplateArea(grid, r + 2, c);
                        grid[r + 2, c] = -5;
                    }
                    else if (grid[r + 2, c] == -4)
                    {
                        grid[r + 2, c] = -5;
                    }
                    else
                    {
                        grid[r + 2, c] = -2;
                    }
                    grid[r + 1, c] = -2;
                    r += 2;
                }
                // Each step pushes the new cell so the walk can return to it.
                stack.Push(new int[]{r, c});
            }
            else
            {
                // With no way forward, the walk steps back along the stack. The first pop after a
                // dead end returns the current cell, because it was pushed when entered.
                int[] pos = stack.Pop() as int[];
                r = pos[0];
                c = pos[1];
            }
        }
        return grid;
    }
	
	private void  SeeTemplateArea(int[,] grid, int r, int c)
    {
        // Recursive flood fill: wherever both the cell two steps away and the wall between are -3,
        // both become -4 and the fill continues from there. Marked entries no longer match -3, so
        // each is visited once. The starting cell keeps its value, and the caller sets it
        // afterwards.
        if (cols - 1 >= c + 2 && grid[r, c + 2] == -3 && grid[r, c + 1] == -3)
        {
            grid[r, c + 2] = -4;
            grid[r, c + 1] = -4;
            SeeTemplateArea(grid, r, c + 2);
        }
        if (r >= 2 && grid[r - 2, c] == -3 && grid[r - 1, c] == -3)
        {
            grid[r - 2, c] = -4;
            grid[r - 1, c] = -4;
            SeeTemplateArea(grid, r - 2, c);
        }
        if (c >= 2 && grid[r, c - 2] == -3 && grid[r, c - 1] == -3)
        {
            grid[r, c - 2] = -4;
            grid[r, c - 1] = -4;
            SeeTemplateArea(grid, r, c - 2);
        }
        if (rows - 1 >= r + 2 && grid[r + 2, c] == -3 && grid[r + 1, c] == -3)
        {
            grid[r + 2, c] = -4;
            grid[r + 1, c] = -4;
            SeeTemplateArea(grid, r + 2, c);
        }
    }
	
	/// <summary>
	/// Frontier entries are {row, col, dir}, with dir 0 for r - 2, 1 for c + 2, 2 for r + 2 and 3
	/// for c - 2; this coding differs from GetAvailableDirs.
	/// </summary>
	private int[,] GeneratePrimsMaze(int[,] grid) //http://en.wikipedia.org/wiki/Prim's_algorithm
    {
        int r =0;
		
        int c = 0;
        if (outerWalls)
        {
            r = 1;
            c = 1;
        }
        else
        {
            r = 0;
            c = 0;
        }
        Array points = new Array();
        Array optionalPoints = new Array();
        // Only the right and down edges are seeded, since the first cell sits in the top-left
        // corner of the cell lattice.
        grid[offset, offset] = -2;
        // An edge whose target and wall are both -3 leads into a template area and goes in
        // optionalPoints.
        if (cols - 1 >= offset + 2 && grid[offset, offset + 2] == -3 && grid[offset, offset + 1] == -3)
            optionalPoints.Add(new int[]{r, c, 1});
        else
            points.Add(new int[]{r, c, 1});
        if (rows - 1 >= offset + 2 && grid[offset + 2, offset] == -3 && grid[offset + 1, offset] == -3)
            optionalPoints.Add(new int[]{r, c, 2});
        else
            points.Add(new int[]{r, c, 2});
        while (points.length > 0 || optionalPoints.length > 0)
        {
            int index=0;
            int[] p=null;
            // Edges into template areas are always taken before plain ones, so an area is carved
            // through once it is reached.
            if (optionalPoints.length > 0)
            {
                index = UnityEngine.Random.Range(0, optionalPoints.length);
                p = optionalPoints[index] as int[];
                optionalPoints.RemoveAt(index);
            }
            else
            {
                index = UnityEngine.Random.Range(0, points.length);
                p = points[index] as int[];
                points.RemoveAt(index);
            }
            // Each branch opens the wall and the target if the target is unvisited (-1 or -3),
            // then adds the target's three outgoing edges other than the one it came back through.
            if (p[2] == 0)
            {
                // For example, with offset 1 an up edge from row 3 reaches row 1, and from row 1
                // it is dropped.
                if (p[0] >= 2 + offset)
					if (grid[p[0] - 2, p[1]] == -1 || grid[p[0] - 2, p[1]] == -3)
					{
						grid[p[0] - 1, p[1]] = -2;
						grid[p[0] - 2, p[1]] = -2;
						if (p[0] >= 4 + offset && grid[p[0] - 4, p[1]] == -3 && grid[p[0] - 3, p[1]] == -3)
							optionalPoints.Add(new int[]{p[0] - 2, p[1], 0});
						else
							points.Add(new int[]{p[0] - 2, p[1], 0});
						if (p[1] <= cols - 3 - offset && grid[p[0] - 2, p[1] + 2] == -3 && grid[p[0] - 2, p[1] + 1] == -3)
							optionalPoints.Add(new int[]{p[0] - 2, p[1], 1});
						else
							points.Add(new int[]{p[0] - 2, p[1], 1});
						if (p[1] >= 2 + offset && grid[p[0] - 2, p[1] - 2] == -3 && grid[p[0] - 2, p[1] - 1] == -3)
							optionalPoints.Add(new int[]{p[0] - 2, p[1], 3});
						else
							points.Add(new int[]{p[0] - 2, p[1], 3});
					}
            }
            else if (p[2] == 1)
            {
                // Right edges stop at the last cell column: cols - 3 - offset is the highest
                // column from which c + 2 is still a cell.
                if (p[1] <= cols - 3 - offset)
					if (grid[p[0], p[1] + 2] == -1 || grid[p[0], p[1] + 2] == -3)
					{
						grid[p[0], p[1] + 1] = -2;
						grid[p[0], p[1] + 2] = -2;
						if (p[0] >= 2 + offset && grid[p[0] - 2, p[1] + 2] == -3 && grid[p[0] - 1, p[1] + 2] == -3)
							optionalPoints.Add(new int[]{p[0], p[1] + 2, 0});
						else
							points.Add(new int[]{p[0], p[1] + 2, 0});
						if (p[1] <= cols - 5 - offset && grid[p[0], p[1] + 4] == -3 && grid[p[0], p[1] + 3] == -3)
							optionalPoints.Add(new int[]{p[0], p[1] + 2, 1});
						else
							points.Add(new int[]{p[0], p[1] + 2, 1});
						if (p[0] <= rows - 3 - offset && grid[p[0] + 2, p[1] + 2] == -3 && grid[p[0] + 1, p[1] + 2] == -3)
							optionalPoints.Add(new int[]{p[0], p[1] + 2, 2});
						else
							points.Add(new int[]{p[0], p[1] + 2, 2});
					}
            }
            else if (p[2] == 2)
            {
                // Down edges use the same bound on rows.
                if (p[0] <= rows - 3 - offset)
					if (grid[p[0] + 2, p[1]] == -1 || grid[p[0] + 2, p[1]] == -3)
					{
						grid[p[0] + 1, p[1]] = -2;
						grid[p[0] + 2, p[1]] = -2;
						if (p[1] <= cols - 3 - offset && grid[p[0] + 2, p[1] + 2] == -3 && grid[p[0] + 2, p[1] + 1] == -3)
							optionalPoints.Add(new int[]{p[0] + 2, p[1], 1});
						else
							points.Add(new int[]{p[0] + 2, p[1], 1});
						if (p[0] <= rows - 5 - offset && grid[p[0] + 4, p[1]] == -3 && grid[p[0] + 3, p[1]] == -3)
							optionalPoints.Add(new int[]{p[0] + 2, p[1], 2});
						else
							points.Add(new int[]{p[0] + 2, p[1], 2});
						if (p[1] >= 2 + offset && grid[p[0] + 2, p[1] - 2] == -3 && grid[p[0] + 2, p[1] - 1] == -3)
							optionalPoints.Add(new int[]{p[0] + 2, p[1], 3});
						else
							points.Add(new int[]{p[0] + 2, p[1], 3});
					}
            }
            else if (p[2] == 3)
                if (p[1] >= 2 + offset)
					if (grid[p[0], p[1] - 2] == -1 || grid[p[0], p[1] - 2] == -3)
					{
						grid[p[0], p[1] - 1] = -2;
						grid[p[0], p[1] - 2] = -2;
						if (p[0] >= 2 + offset && grid[p[0] - 2, p[1] - 2] == -3 && grid[p[0] - 1, p[1] - 2] == -3)
							optionalPoints.Add(new int[]{p[0], p[1] - 2, 0});
						else
							points.Add(new int[]{p[0], p[1] - 2, 0});
						if (p[1] >= 4 + offset && grid[p[0], p[1] - 4] == -3 && grid[p[0], p[1] - 3] == -3)
							optionalPoints.Add(new int[]{p[0], p[1] - 2, 3});
						else
							points.Add(new int[]{p[0], p[1] - 2, 3});
						if (p[0] <= rows - 3 - offset && grid[p[0] + 2, p[1] - 2] == -3 && grid[p[0] + 1, p[1] - 2] == -3)
							optionalPoints.Add(new int[]{p[0], p[1] - 2, 2});
						else
							points.Add(new int[]{p[0], p[1] - 2, 2});
					}
        }
        return grid;
    }
	
	public virtual void  PrintGrid(int[,] grid)
    {
        string output = string.Empty;
        // Uses the rows and cols from the last InitGrid, so it must print a grid of that size.
        for (int rCount = 0; rCount < rows; rCount++)
        {
            for (int cCount = 0; cCount < cols; cCount++)
            {
                output += grid[rCount,cCount] + ",";
            }
            output += "\n";
        }
        print(output);
    }
	
	//Create nodes, tiles, and objects.
	
	public virtual void  DrawTemplateAround(int rc, int cc)
    {
        
		// Requires an existing MazeHolder from an earlier GenerateFromArray. The 3 by 3 block
		// around the cell is rebuilt because each wall's tile shape depends on its neighbours.
		Transform mazeHolder = transform.Find("MazeHolder");
        for (int i = rc - 1; i <= rc + 1; i++)
        {
            for (int j = cc - 1; j <= cc + 1; j++)
            {
                if (i < template.GetLength(0) && j < template.GetLength(1))
                {
                    // Tiles are matched by the names DrawMaze and this method give them.
                    Transform temp = mazeHolder.FindChild("wall" + i + "-" + j);
                    if (temp != null)
                    {
                        DestroyImmediate(temp.gameObject);
                    }
                    if (i >= 0 && j >= 0 && i < template.GetLength(0) && j < template.GetLength(1))
                    {
                        System.Object[] tileData=null;
                        if (template[i, j] == -1)
                        {
                            // ChooseTile reads the template, so shapes reflect the template's
                            // current codes.
                            tileData = ChooseTile(template, i, j);
                        }
                        else if (tiles.empty != null)
                        {
                            Transform theTile = (Transform) Instantiate(tiles.empty, transform.position, Quaternion.identity);
                            tileData = new System.Object[]{theTile, 0};
                        }
                        else
                        {
                            // The old tile has already been removed, so without an empty prefab
                            // the entry is left bare.
                            continue;
                        }
                        Transform theWall = tileData[0] as Transform;
                        theWall.parent = mazeHolder;
                        theWall.transform.localScale = Vector3.one;
                        theWall.transform.localRotation = Quaternion.identity;
                        // Rotation is reset first and then turned by the yaw from ChooseTile, so
                        // repeated redraws do not add rotations.
                        theWall.transform.Rotate(new Vector3(0, Convert.ToSingle(tileData[1]), 0));
                        theWall.transform.localPosition = new Vector3(j * spacing, 0, i * spacing);
                        theWall.name = "wall" + i + "-" + j;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Walks the grid in row order. Outside play mode it never yields, so StartCoroutine builds the
	/// whole maze in one call.
	/// </summary>
	private IEnumerator DrawMaze(int[,] grid, int yieldAfter)
    {
        int count = 0;
        int r =0;
        while (r < grid.GetLength(0))
        {
            for (int c = 0; c < grid.GetLength(1); c++)
            {
                if (Application.isPlaying)
                {
					if (yieldAfter != 0)
					{
						if (count >= yieldAfter)
						{
							count = 0;
							yield return null;
						}
					}
                }
                // The count also covers entries skipped by the continue below, so the frame budget
                // counts grid entries, not spawned objects.
                count++;
                // Looked up per entry because the coroutine can resume in a later frame.
                Transform mazeHolder = transform.Find("MazeHolder");
                if (grid[r,c] < 0)
                {
                    System.Object[] tileData=null;
                    if (grid[r,c] == -1)
                    {
                        tileData = ChooseTile(grid, r, c);
                    }
                    else if (tiles.empty != null)
                    {
                        Transform theTile = (Transform) Instantiate(tiles.empty, transform.position, Quaternion.identity);
                        tileData = new System.Object[]{theTile, 0};
                    }
                    else
                    {
						continue;
                    }
                    Transform theWall = tileData[0] as Transform;
                    theWall.parent = mazeHolder;
                    theWall.transform.localScale = Vector3.one;
                    theWall.transform.localRotation = Quaternion.identity;
                    theWall.transform.Rotate(new Vector3(0, Convert.ToSingle(tileData[1]), 0));
                    theWall.transform.localPosition = new Vector3(c * spacing, 0, r * spacing);
                    // DrawTemplateAround finds tiles again by this name, so it must stay "wall" +
                    // row + "-" + column.
                    theWall.name = "wall" + r + "-" + c;
                }
                else if (grid[r,c] >= 0)
                {
                    // Objects stand on their cell, spaced as the tiles are, plus their own offset.
                    Transform theOb = (Transform) Instantiate(nodeObjects[grid[r,c]].@object, transform.position, Quaternion.identity);
                    theOb.parent = mazeHolder;
                    theOb.transform.localRotation = Quaternion.Euler(nodeObjects[grid[r,c]].Rotation);
                    theOb.transform.localPosition = new Vector3(c * spacing + nodeObjects[grid[r,c]].Position.x, nodeObjects[grid[r,c]].Position.y, r * spacing + nodeObjects[grid[r,c]].Position.z);
                }
            }
            r++;
        }
        generating = false;
    }
	
	/// <summary>
	/// Returns {instance, yaw in degrees}. In advanced mode the four neighbours that are walls (-1)
	/// pick one of sixteen cases, each with one prefab and yaw; a neighbour off the grid counts as
	/// open. For example, walls only to the west and east give tiles.wall at yaw 0, and walls only
	/// to the north and south give tiles.wall at yaw 90.
	/// </summary>
	private System.Object[] ChooseTile(int[,] g, int r, int c)
    {
        /*
		north = g[r-1, c]
		south = g[r+1, c]
		east = g[r, c+1]
		west = g[r, c-1]
		northeast = g[r-1, c+1]
		northwest = g[r-1, c-1]
		southeast = g[r+1, c+1]
		southwest = g[r+1, c-1]
		*/
		
		
        Transform tile = null;
        int yaw = 0;
        if (advanced)
        {
            // The sixteen blocks test every west, east, north and south combination once and
            // exclude each other, so exactly one prefab is instantiated per call.
            if (c > 0 && g[r, c - 1] == -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.cross, transform.position, Quaternion.identity);
							yaw = 0;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.threeProng, transform.position, Quaternion.identity);
							yaw = 180;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.threeProng, transform.position, Quaternion.identity);
							yaw = 0;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.wall, transform.position, Quaternion.identity);
							yaw = 0;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.threeProng, transform.position, Quaternion.identity);
							yaw = -90;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.corner, transform.position, Quaternion.identity);
							yaw = 180;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.corner, transform.position, Quaternion.identity);
							yaw = -90;
						}
            if (c > 0 && g[r, c - 1] == -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.edge, transform.position, Quaternion.identity);
							yaw = 180;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.threeProng, transform.position, Quaternion.identity);
							yaw = 90;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.corner, transform.position, Quaternion.identity);
							yaw = 90;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							// The yaw stays at its initial 0 here.
							tile = (Transform) Instantiate(tiles.corner, transform.position, Quaternion.identity);
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c < g.GetLength(1) - 1 && g[r, c + 1] == -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.edge, transform.position, Quaternion.identity);
							yaw = 0;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.wall, transform.position, Quaternion.identity);
							yaw = 90;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r > 0 && g[r - 1, c] == -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.edge, transform.position, Quaternion.identity);
							yaw = 90;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r < g.GetLength(0) - 1 && g[r + 1, c] == -1)
						{
							tile = (Transform) Instantiate(tiles.edge, transform.position, Quaternion.identity);
							yaw = -90;
						}
            if (c <= 0 || g[r, c - 1] != -1)
                if (c >= g.GetLength(1) - 1 || g[r, c + 1] != -1)
					if (r <= 0 || g[r - 1, c] != -1)
						if (r >= g.GetLength(0) - 1 || g[r + 1, c] != -1)
						{
							tile = (Transform) Instantiate(tiles.island, transform.position, Quaternion.identity);
							yaw = 0;
						}
        }
        else
        {
            // The plain wall prefab ignores the neighbours and always gets yaw 0.
            tile = (Transform) Instantiate(wall, transform.position, Quaternion.identity);
        }
        
		return new System.Object[]{tile, yaw};
    }
	
	private int[,] RemoveRandomWalls(int[,] grid, int num)
    {
        int attempts = 0;
		
        // rCount is stepped back on every miss, so the loop runs until num walls are opened or the
        // attempt cap is hit.
        for (int rCount = 0; rCount < num; rCount++)
        {
            // The bounds leave out the first and last cell on each axis, so every neighbouring
            // wall index stays inside the grid. For example, l = 5 gives rows 1 to 3. Below 3 there
            // is no such cell, and every pick is retried.
            int rr = UnityEngine.Random.Range(1, l - 1);
            int rc = UnityEngine.Random.Range(1, w - 1);
            Vector2 wallPos = new Vector2();
            // rd chooses the wall beside the cell: 0 to the right, 1 above, 2 to the left, 3
            // below.
            int rd = UnityEngine.Random.Range(0, 4);
            if (rd == 0)
            {
                wallPos = new Vector2(rr * 2 + offset, rc * 2 + offset + 1);
            }
            else if (rd == 1)
            {
                wallPos = new Vector2(rr * 2 + offset - 1, rc * 2 + offset);
            }
            else if (rd == 2)
            {
                wallPos = new Vector2(rr * 2 + offset, rc * 2 + offset - 1);
            }
            else if (rd == 3)
            {
                wallPos = new Vector2(rr * 2 + offset + 1, rc * 2 + offset);
            }
            // Only standing walls (-1) count; open entries and template marks are retried.
            if (rr < l - 1 && rc < w - 1 && grid[(int) wallPos.x, (int) wallPos.y] == -1)
            {
                grid[(int) wallPos.x, (int) wallPos.y] = -2;
            }
            else
            {
                rCount--;
            }
            attempts++;
            // Caps the retries so that a grid without enough walls stops with a log message.
            if (attempts > 1000000)
            {
                Debug.Log("Could not find enough walls to remove.");
                break;
            }
        }
        return grid;
    }
	
	private int[,] PlaceNodeObjects(int[,] grid)
    {
        if (nodeObjects != null)
        {
            for (int i = 0; i < nodeObjects.Length; i++)
            {
                for (int j = 0; j < nodeObjects[i].number; j++)
                {
                    // Picks a cell, not a wall. For example, l = 5 with offset 1 gives rows 1, 3,
                    // 5, 7 or 9.
                    int r = UnityEngine.Random.Range(0, l) * 2 + offset;
                    int c = UnityEngine.Random.Range(0, w) * 2 + offset;
                    // Carved and template cells (-2 to -5) accept an object; walls and cells
                    // already holding an object are rejected, and j is stepped back so the pick is
                    // retried.
                    if (grid[r, c] <= -2)
                    {
                        grid[r, c] = i;
                    }
                    else
                    {
                        j--;
                    }
                }
            }
        }
        return grid;
    }

	public virtual void  AdjustTemplateForResize()
    {
        // sizeAdjust gives the size: 2*l+1 with outer walls, or 2*l-1 without. For example, l = 5
        // gives 11 or 9.
        int sizeAdjust = (!outerWalls)?-1:1;
        // With outer walls the last row and column are always set to -1. For example, shrinking
        // from 11 rows to 9 copies rows 0 to 7 and makes row 8 a wall.
        int borderAdjust = (!outerWalls)?0:1;
        int[,] newTemplate = new int[l * 2 + sizeAdjust, w * 2 + sizeAdjust];
        for (int i = 0; i < newTemplate.GetLength(0); i++)
        {
            for (int j = 0; j < newTemplate.GetLength(1); j++)
            {
                if (i < template.GetLength(0) && j < template.GetLength(1) && i < newTemplate.GetLength(0) - borderAdjust && j < newTemplate.GetLength(1) - borderAdjust)
                {
                    newTemplate[i, j] = template[i, j];
                }
                else
                {
                    newTemplate[i, j] = -1;
                }
            }
        }
        template = newTemplate;
    }

	/// <summary>
	/// With outerWalls on, the template is wrapped in a ring of -1, growing by 2 each way; with it
	/// off, one ring is stripped, shrinking by 2. Calling it twice with the same flag adds or
	/// removes two rings.
	/// </summary>
	public virtual void  AdjustTemplateForOuterWalls()
    {
        int[,] newTemplate=null;
        int rows;
        int cols;
        int i;
        int j;
        if (outerWalls)
        {
            rows = template.GetLength(0) + 2;
            cols = template.GetLength(1) + 2;
            newTemplate = new int[rows, cols];
            i = 0;
             while (i < rows)
            {
				j = 0;
				while (j < cols)
                {
                    if (i > 0 && j > 0 && i < rows - 1 && j < cols - 1)
                    {
                        // Interior entries shift in by one so the old grid sits inside the new
                        // ring.
                        newTemplate[i, j] = template[i - 1, j - 1];
                    }
                    else
                    {
                        newTemplate[i, j] = -1;
                    }
                    j++;
                }
                 i++;
            }
        }
        else
        {
            rows = template.GetLength(0) - 2;
            cols = template.GetLength(1) - 2;
            newTemplate = new int[rows, cols];
            i = 0;
            while (i < rows)
            {
				j = 0;
				while (j < cols)
                {
                    // Shifting out by one drops the first and last row and column.
                    newTemplate[i, j] = template[i + 1, j + 1];
                    j++;
                }
                 i++;
            }
        }
        template = newTemplate;
    }
}
