using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using Gamelogic.Grids;
using GridBuilder = Gamelogic.Grids.GridBuilderUtils;
using UnityEngine;

public abstract class CustomGridMaker<TCell> : MonoBehaviour where TCell : TileCell
{
    //------------------------------------------------------------------
    #region Fields Properties
    // 3D or 2D
    public TCell cellPrefab;

    // Transform dimension
    public MapPlane plane;

    // Types of grids available
    public RectNeighborType neighborSetup;

    // Where to align the board inside the screen
    public MapAlignment alignment = MapAlignment.MiddleCenter;

    // how much space between cells horizontally and vertically
    public Vector2 cellSpacingFactor = new Vector2(1f, 1f);
    
    // Flag for interactivity
    public bool isInteractive = true;    
    
    // Rectangles to define the shape of the grids
    private InspectableVectorPoint[] dimensions;
    private InspectableVectorPoint[] offsets;   
    
    // Window used to align the map
    private readonly Rect centerRect = new Rect(0, 0, 0, 0);
   
    private IGrid<TCell, RectPoint> grid;
    // 3d map
    private IMap3D<RectPoint> map;

    // Path of the word currently searched
    private List<RectPoint> pointList = new List<RectPoint>();

    // Flag to use drag buttons
    private bool mouseClicked;
    private bool dragStarted;

    // Reference to physical grids
    protected IGrid<TCell, RectPoint> Grid
    {
        // The grid is built on first access. The map is only assigned inside SetupGrid, so Map and
        // MousePosition depend on Grid having been read at least once.
        get
        {
            if (grid == null)
            {
                SetupGrid();
            }

            return grid;
        }
    }

    protected IMap3D<RectPoint> Map
    {
        get { return map; }
    }

    // Scale aligned with our dimensions
    protected Vector3 GridScale
    {
        get { return GetComponent<RectTransform>().localScale; }
    }

    // Mouse position on grid
    protected RectPoint MousePosition
    {
        get
        {
            var mousePosition3D = GridBuilder.ScreenToWorld(gameObject, Input.mousePosition);
            return map[mousePosition3D];
        }
    }

    // Directions allowed when searching words
    public enum SearchDirection
    {
        Horizontal,
        Vertical,
        Diagonal,
        HorizontalAndVertical,
        HorizontalAndDiagonal,
        VerticalAndDiagonal,
        All
    }    
    #endregion

    #region Constructors and Destructors
    // One dimension only
    // Setter
    protected VectorPoint Dimensions
    {
        // Replaces any earlier shape with one rectangle at offset (0,0). This must be set before
        // the grid is first built.
        set
        {
            dimensions = new InspectableVectorPoint[1];
            dimensions[0] = new InspectableVectorPoint(value);

            offsets = new InspectableVectorPoint[1];
            offsets[0] = new InspectableVectorPoint(new VectorPoint(0, 0));
        }
    }
    #endregion

    #region Private and Protected
    #region A-Star Algorithm
    /// <summary>
    /// Based on A-Star algorithm for cells between start and end tiles (They need to be in range of max 1)
    /// </summary>
    /// <param name="startCell">Start cell</param>
    /// <param name="endCell">End cell</param>
    /// <returns>Path between points.</returns>
    protected List<RectPoint> GetCellsInRange(TCell startCell, TCell endCell)
    {
        var startPoint = startCell.gameObject.transform.localPosition;
        var endPoint = endCell.gameObject.transform.localPosition;
        // Zero the depth so that the map lookup works only on the planar position.
        startPoint.z = endPoint.z = 0;
        // Every cell is passable and every step costs 1, so the path is the shortest chain of
        // neighbours. Its shape depends on the neighbour setup chosen in SetupGrid.
        var path = grid.AStar(map[startPoint], map[endPoint],
            (RectPoint p, RectPoint q) => p.DistanceFrom(q), cell => true,
            (RectPoint p, RectPoint q) => 1);

        // Distinct drops any point repeated in the returned path.
        return path.Distinct().ToList();
    }

    /// <summary>
    /// The path through the given points in order, each consecutive pair joined as above.
    /// </summary>
    protected List<RectPoint> GetCellsInRange(LinkedList<RectPoint> points)
    {
        var path = points.Take(1).ToList();
        for (var node = points.First; node != null && node.Next != null; node = node.Next)
        {
            path.AddRange(grid.AStar(node.Value, node.Next.Value,
                (RectPoint p, RectPoint q) => p.DistanceFrom(q), cell => true,
                (RectPoint p, RectPoint q) => 1));
        }

        return path.Distinct().ToList();
    }

    #endregion

    #region WordSearch
    /// <summary>
    /// Using A-Star's algorithm search the word in a single direction trying to find
    /// cells in the range of 1 to use AStar path to return the word path.
    /// We intend to use the method outside the class using it to get the label tiles
    /// because we need to save the stringGrid to use it multiple times when trying to
    /// unravel a hint with a single click.
    /// </summary>
    /// <param name="stringGrid">String grid to use current game values.</param>
    /// <param name="word">Word to search.</param>
    /// <param name="direction">Direction to search.</param>
    /// <param name="subStringAllowed">Allow to get the word as substring instead of complete substring.</param>
    /// <returns>If it is not empty it return a path for the word.</returns>
    protected List<RectPoint> SearchWordSingleDirection(RectGrid<string> stringGrid, string word,
        SearchDirection direction, bool subStringAllowed = true)
    {
        pointList = new List<RectPoint>();

        foreach (var point in Grid)
        {
            // This overwrites the shared pointList field, which SearchWordMultiDirection also uses
            // as its path buffer, so the two searches must not run at the same time.
            pointList = SearchWordSingleDirection(stringGrid, word, point, direction);
            if (pointList.Count > 0)
            {
                if (subStringAllowed)
                {
                    return pointList;
                }
                // The step between the first two matched cells gives the word's direction, for
                // example (0,1) for a word read along increasing Y.
                var wordDirection = pointList[1].Subtract(pointList[0]);
                var before = pointList.First().MoveBackBy(wordDirection);
                var after = pointList.Last().MoveBy(wordDirection);
                if (!stringGrid.Contains(before) || stringGrid[before] == "-")
                {
                    if (!stringGrid.Contains(after) || stringGrid[after] == "-")
                    {
                        return pointList;
                    }
                }
            }
            
            // Clear the list so that a failed start cell leaves nothing behind, and the method
            // returns an empty list when no start cell matches.
            pointList.Clear();
        }

        return pointList;
    }
    
    /// <summary>
    /// Search Word at given point for a specific string grid.
    /// </summary>
    /// <param name="stringGrid">String Grid to search.</param>
    /// <param name="word">Word to search.</param>
    /// <param name="point">Starting point.</param>
    /// <param name="direction">Direction to search.</param>
    /// <returns>A collection of Rect Points that represent the path to get the word. If not it return empty.</returns>
    protected List<RectPoint> SearchWordSingleDirection(RectGrid<string> stringGrid, string word,
        RectPoint point, SearchDirection direction)
    {
        // The two arrays pair up by index into the eight neighbour steps as (X change, Y change).
        // Each direction is included in both senses, so words read backwards are found too.
        var rowList = new[] {-1, -1, -1, 0, 0, 1, 1, 1};
        var colList = new[] {-1, 0, 1, -1, 1, -1, 0, 1};

        var tmpList = new List<RectPoint>();
        var gridPoint = new RectPoint(point.X, point.Y);
        if (stringGrid[gridPoint] != word[0].ToString()) 
            return tmpList;
        tmpList.Add(gridPoint);
        
        bool horizontal = false, vertical = false, diagonal = false;
        if(direction == SearchDirection.All)
            horizontal = vertical = diagonal = true;
        else if(direction == SearchDirection.HorizontalAndVertical)
            horizontal = vertical = true;
        else if(direction == SearchDirection.HorizontalAndDiagonal)
            horizontal = diagonal = true;
        else if(direction == SearchDirection.VerticalAndDiagonal)
            vertical = diagonal = true;
        else if(direction == SearchDirection.Horizontal)
            horizontal = true;
        else if(direction == SearchDirection.Vertical)
            vertical = true;
        else if(direction == SearchDirection.Diagonal)
            diagonal = true;
        
        for (int r = 0; r < rowList.Length; r++)
        {
            // The horizontal flag gates the steps whose X change is zero, so it covers movement
            // along Y. X is the row axis here because the map is flipped, so steps along Y appear
            // side by side on screen.
            if(!horizontal && rowList[r] == 0)
                continue;
            if(!vertical && colList[r] == 0)
                continue;

            // Diagonal steps are the ones where both X and Y change by exactly one.
            if(!diagonal && Math.Abs(rowList[r]) == 1 && Math.Abs(colList[r]) == 1)
                continue;
            
            // Each direction restarts from the first letter alone, so a partial match from an
            // earlier direction does not carry over.
            var startPoint = tmpList.First();
            tmpList.Clear();
            tmpList.Add(startPoint);
            
            int current = 1;    
            int currentRow = point.X + rowList[r];
            int currentCol = point.Y + colList[r];
            for (; current < word.Length; current++)
            {
                // X is bounded by dimensions[0].x and Y by dimensions[0].y. This matches the
                // single rectangle set through Dimensions.
                if (currentRow >= dimensions[0].x || currentRow < 0 || currentCol >= dimensions[0].y || currentCol < 0)
                    break;  
                gridPoint = new RectPoint(currentRow, currentCol);
                if (stringGrid[gridPoint] != word[current].ToString()) 
                    break;
                tmpList.Add(gridPoint);
                currentRow += rowList[r];
                currentCol += colList[r];
            }

            // current only reaches word.Length when every letter matched, so the first direction
            // that matches fully wins and the later ones are never tried.
            if (current == word.Length)
                return tmpList;
        }

        tmpList.Clear();
        return tmpList;
    }
    /// <summary>
    /// Search Word in multiple directions.
    /// </summary>
    /// <param name="stringGrid">String Grid to search.</param>
    /// <param name="word">Word to search.</param>
    /// /// <param name="direction">Direction to search.</param>
    /// <returns>A collection of Rect Points that represent the path to get the word. If not it return empty.</returns>
    protected List<RectPoint> SearchWordMultiDirection(RectGrid<string> stringGrid, string word, SearchDirection direction)
    {
        pointList = new List<RectPoint>();

        foreach (var point in Grid)
        {
            if (SearchWordMultiDirection(stringGrid, word, point, 0, direction))
                return pointList;
        }

        pointList.Clear();
        return pointList;
    }
    
    /// <summary>
    /// Search Word at given point for a specific string grid.
    /// </summary>
    /// <param name="stringGrid">String Grid to search.</param>
    /// <param name="word">Word to search.</param>
    /// <param name="point">Starting point.</param>
    /// <param name="index">Index.</param>
    /// <param name="direction">Direction to search.</param>
    /// <returns>A collection of Rect Points that represent the path to get the word. If not it return empty.</returns>
    protected bool SearchWordMultiDirection(RectGrid<string> stringGrid, string word, RectPoint point, int index, SearchDirection direction)
    {
        var gridPoint = new RectPoint(point.X, point.Y);
        // Skipping cells already on the path stops a letter cell from being used twice and keeps
        // the recursion from looping.
        if (pointList.Contains(gridPoint) || 
            word.ElementAt(index).ToString() != stringGrid[gridPoint])
            return false;
        
        pointList.Add(gridPoint);
        
        bool horizontal = false, vertical = false, diagonal = false;
        if(direction == SearchDirection.All)
            horizontal = vertical = diagonal = true;
        else if(direction == SearchDirection.HorizontalAndVertical)
            horizontal = vertical = true;
        else if(direction == SearchDirection.HorizontalAndDiagonal)
            horizontal = diagonal = true;
        else if(direction == SearchDirection.VerticalAndDiagonal)
            vertical = diagonal = true;
        else if(direction == SearchDirection.Horizontal)
            horizontal = true;
        else if(direction == SearchDirection.Vertical)
            vertical = true;
        else if(direction == SearchDirection.Diagonal)
            diagonal = true;
        
        // Check this only after the cell is added, so that a one-letter word returns a one-cell
        // path.
        if (index == word.Count() - 1)
        {
            return true;
        }

        if (vertical)
        {
            if (point.X - 1 >= 0 && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X - 1, point.Y), 
                    index + 1, direction))
                return true;
                    
            if (point.X + 1 < dimensions[0].x && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X + 1, point.Y), 
                    index + 1, direction))
                return true;
        }

        if (horizontal)
        {
            if (point.Y + 1 < dimensions[0].y && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X, point.Y + 1), 
                    index + 1, direction))
                return true;

            if (point.Y - 1 >= 0 && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X, point.Y - 1), 
            index + 1, direction))
                return true;
        }

        if (diagonal)
        {
            if (point.X - 1 >= 0 && point.Y + 1 < dimensions[0].y && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X - 1, point.Y + 1), 
                    index + 1, direction))
                return true;

            if (point.X - 1 >= 0 && point.Y - 1 >= 0 && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X - 1, point.Y - 1), 
                    index + 1, direction))
                return true;
            
            if (point.X + 1 < dimensions[0].x && point.Y - 1 >= 0 && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X + 1, point.Y - 1), 
                    index + 1, direction))
                return true;
                    
            if (point.X + 1 < dimensions[0].x && point.Y + 1 < dimensions[0].y && 
                SearchWordMultiDirection(stringGrid, word, new RectPoint(point.X + 1, point.Y + 1), 
                    index + 1, direction))
                return true;
        }
        
        // Backtrack step: remove this cell so that other branches can use it. On a full failure
        // this leaves pointList as it was before the call.
        pointList.Remove(gridPoint);
        return false;

    }

    #endregion

    protected virtual void Update()
    {
        // This is recomputed every frame from the level state, so any value set in the inspector
        // is overwritten.
        isInteractive = !Singleton<LevelManager>.Instance.GameOver && !Singleton<LevelManager>.Instance.GamePaused;
        if(isInteractive) ProcessInput();
    }
    
    protected void SetupGrid()
    {
        grid = MakeGrid();
        
        var windowedMap = CreateWindowedMap();

        IMap<RectPoint> alignedMap;
        switch (alignment)
        {
            case MapAlignment.TopLeft:
                alignedMap = windowedMap.AlignTopLeft(grid);
                break;
            case MapAlignment.TopCenter:
                alignedMap = windowedMap.AlignTopCenter(grid);
                break;
            case MapAlignment.TopRight:
                alignedMap = windowedMap.AlignTopRight(grid);
                break;
            case MapAlignment.MiddleLeft:
                alignedMap = windowedMap.AlignMiddleLeft(grid);
                break;
            case MapAlignment.MiddleCenter:
                alignedMap = windowedMap.AlignMiddleCenter(grid);
                break;
            case MapAlignment.MiddleRight:
                alignedMap = windowedMap.AlignMiddleRight(grid);
                break;
            case MapAlignment.BottomLeft:
                alignedMap = windowedMap.AlignBottomLeft(grid);
                break;
            case MapAlignment.BottomCenter:
                alignedMap = windowedMap.AlignBottomCenter(grid);
                break;
            case MapAlignment.BottomRight:
                alignedMap = windowedMap.AlignBottomRight(grid);
                break;
            case MapAlignment.None:
                alignedMap = windowedMap;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        switch (plane)
        {
            case MapPlane.XY:
                map = alignedMap.To3DXY();
                break;
            case MapPlane.XZ:
                map = alignedMap.To3DXZ();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        // Cells are created and placed before the neighbour links are set, and scaling runs last,
        // once the grid size is known.
        foreach (var point in grid)
        {
            var cell = Instantiate(cellPrefab);
            var position = map[point];

            // Passing false keeps the prefab's local values, so the map position below is applied
            // in this panel's local space.
            cell.transform.SetParent(transform, false);
            cell.transform.localScale = Vector3.one;
            cell.transform.localPosition = position;
            cell.name = point.ToString();

            grid[point] = cell;
        }
       
        if (neighborSetup == RectNeighborType.Main)
        {
            ((RectGrid<TCell>) grid).SetNeighborsMain();
        }
        else if (neighborSetup == RectNeighborType.Diagonals)
        {
            ((RectGrid<TCell>) grid).SetNeighborsDiagonals();
        }
        else if (neighborSetup == RectNeighborType.MainAndDiagonals)
        {
            ((RectGrid<TCell>) grid).SetNeighborsMainAndDiagonals();
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
        
        
        AlignGridSize();
    }

    #region Private Functions
    /// <summary>
    /// Creates a grid to use.
    /// </summary>
    /// <returns>A grid (2d or 3d)</returns>
    private IGrid<TCell, RectPoint> MakeGrid()
    {
        RectOp<TCell> shape = RectGrid<TCell>.BeginShape();

        int length = dimensions.Length;
        // All rectangles except the last are joined with Union. The last one closes the shape, so
        // dimensions needs at least one entry.
        for (int i = 0; i < length - 1; i++)
        {
            shape = shape.Rectangle(dimensions[i].x, dimensions[i].y)
                .Translate(offsets[i].x, offsets[i].y).Union();
        }

        return shape.Rectangle(dimensions[length - 1].x, dimensions[length - 1].y)
            .Translate(offsets[length - 1].x, offsets[length - 1].y).EndShape();
    }

    private WindowedMap<RectPoint> CreateWindowedMap()
    {
        var width = cellPrefab.Dimensions.x;
        var height = cellPrefab.Dimensions.y;
        var vector = new Vector2(width, height);

        // FlipXY puts grid X on the vertical screen axis. ReflectAboutX then inverts that axis.
        // Spacing scales the cell size per axis, so a factor of 1 gives touching cells.
        return new RectMap(vector.HadamardMul(cellSpacingFactor))
            .FlipXY()
            .ReflectAboutX()
            .WithWindow(centerRect);
    }

    private void AlignGridSize()
    {
        Vector2 gridSize = cellPrefab.Dimensions;
        // Flipping the grid for good reasons above.
        gridSize.x *= dimensions[0].y;
        gridSize.y *= dimensions[0].x;
                
        Vector2 uiSize = gameObject.transform.GetComponent<RectTransform>().rect.size;
                
        // Worked example: cells 100x100, 8 along X (rows), 10 along Y (columns), panel 800x600.
        // The grid is 1000 wide and 800 tall, so the width scale is 0.8 and the height scale is
        // 0.75.
        float scaleWidth = 1 / gridSize.x * uiSize.x;
        float scaleHeight = 1 / gridSize.y * uiSize.y;
                
        // Taking the smaller factor keeps the whole grid inside the panel, 0.75 in the example.
        // The clamp below also stops small grids from growing past 2.5 times their size.
        float scaleRatio = scaleWidth < scaleHeight ? scaleWidth : scaleHeight;
                
        scaleRatio = Mathf.Clamp(scaleRatio, 0f, 2.5f);
                
        gameObject.transform.GetComponent<RectTransform>().localScale = new Vector2(scaleRatio, scaleRatio);

    }
    
    protected Func<RectPoint, int> GetColorFunc(int x0, int x1, int y1)
    {
        return point => point.GetColor(x0, x1, y1);
    }

    #endregion
    #region Interactivity

    protected abstract void OnClick(CustomGridMessage obj);

    protected abstract void OnDragStart(CustomGridMessage obj);

    protected abstract void OnDragEnd(CustomGridMessage obj);

    private void ProcessInput()
    {
        // Presses only count while the pointer is over a grid cell. Leaving the grid cancels the
        // press, which ends any drag in progress.
        if (Grid.Contains(MousePosition))
        {
            if (Input.GetMouseButtonDown(0))
            {
                mouseClicked = true;
                SendMessageToGridAndCell(KeyCode.Mouse0, MousePosition, "OnClick");
            }

            if (Input.GetMouseButtonDown(1))
            {
                SendMessageToGridAndCell(KeyCode.Mouse1, MousePosition, "OnClick");
            }

            if (Input.GetMouseButtonDown(2))
            {
                SendMessageToGridAndCell(KeyCode.Mouse2, MousePosition, "OnClick");
            }

            if (mouseClicked)
            {
                if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                {
                    dragStarted = true;
                    var message = KeyCode.None;
                    // Horizontal movement takes priority, so a diagonal drag is reported as left
                    // or right.
                    if (Input.GetAxis("Mouse X") < 0)
                    {
                        message = KeyCode.LeftArrow;
                    }
                    else if (Input.GetAxis("Mouse X") > 0)
                    {
                        message = KeyCode.RightArrow;
                    }
                    else if (Input.GetAxis("Mouse Y") < 0)
                    {
                        message = KeyCode.DownArrow;
                    }
                    else if (Input.GetAxis("Mouse Y") > 0)
                    {
                        message = KeyCode.UpArrow;
                    }

                    SendMessageToGridAndCell(message, MousePosition, "OnDragStart");
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                mouseClicked = false;
            }
        }
        else
        {
            mouseClicked = false;
        }

        // The drag end is sent once, either on release or when the pointer leaves the grid. It
        // goes only to the grid, not to the cell.
        if (mouseClicked == false && dragStarted)
        {
            dragStarted = false;
            SendMessageToGrid(KeyCode.None, MousePosition, "OnDragEnd");
        }
    }

    private void SendMessageToGridAndCell(KeyCode key, RectPoint point, string message)
    {
        // Message to the grid
        SendMessageToGrid(key, point, message);
        // Message to the cell
        if (Grid[point] != null)
        {
            Grid[point].SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void SendMessageToGrid(KeyCode key, RectPoint point, string message)
    {
        SendMessage(message, new CustomGridMessage(key, point), SendMessageOptions.DontRequireReceiver);
    }
    
    #endregion
    
    public List<RectPoint> GetHint(RectGrid<string> stringGrid, string word, SearchDirection direction,
        bool subStringAllowed = true) 
    {
        var hint = new List<RectPoint>();
        var currentGrid = Grid.CastValues<LetterButtonTile, RectPoint>();

        var path = SearchWordSingleDirection(stringGrid, word, direction, subStringAllowed);
        
        // If the hint failed to found a proper string it will be empty
        if (path.Count() == 0) return hint;
        
        hint.Clear();
        var isCorrect = true;
        
        // If the matched word doesn't share the same letters clear the search path
        foreach(var p in path)
        {
            // Each path cell's tile text is compared with the level's letter grid. At the first
            // mismatch the hint is cleared and then holds only that mismatching point.
            if (currentGrid[p].Text != Singleton<LevelManager>.Instance.Grid[p.X][p.Y].ToString())
            {
                hint.Clear();
                isCorrect = false;
            }

            hint.Add(p);

            if (!isCorrect)
                break;
        }
        
        return hint;
    }

    

    public void SubmitBoard(RectGrid<string> stringGrid, List<string> wordsCompleted, bool returnHintPoint, SearchDirection direction, bool subStringAllowed = true, 
        UnityEngine.Events.UnityAction<string, List<RectPoint>> callback = null)
    {
        List<RectPoint> points = null;
        foreach (var word in Singleton<LevelManager>.Instance.Words)
        {
            // Words already completed are skipped, so the callback is not raised for them again.
            if (wordsCompleted.Contains(word)) continue;
            points = GetHint(stringGrid, word, direction, subStringAllowed);
            // Only a path as long as the word counts as a completed word. This rules out empty
            // results and single-point mismatch results from GetHint.
            if (points.Count == word.Length && callback != null)
            {
                callback.Invoke(word, points);
            }

        }
    }
    #endregion
}
