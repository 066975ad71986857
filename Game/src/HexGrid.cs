/*
 * Builds the battle's hex grid as a single scene-wide MonoBehaviour. It turns saved cell data or a
 * generated hexagon into HexCell objects, keyed by their HexCoordinates in the cells dictionary. A
 * separate baseCells dictionary holds a ghost layer. After cells are created, SetHexCellNeighbors
 * links each pair. Refresh then rebuilds the shared HexTerrain and hands it to HexMesh for
 * triangulation, so terrain must be rebuilt after any cell change before GroundY or the mesh
 * reflect it. Breadth-first searches over the cells dictionary answer spell-range and movement
 * queries. Each returns a map from reached coordinates to step distance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hex grid the battle stands on. It builds the triangle mesh and owns the
/// tile lookup, but the surface itself — and so every height, slope and bowl —
/// comes from <see cref="HexTerrain"/>, the one description of the ground.
/// </summary>
public class HexGrid : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a second HexGrid that wakes while one is already held destroys its own
    /// GameObject.
    /// </summary>
    public static HexGrid _instance;

    #region Members

    /// <summary>
    /// Both sizes are overwritten from gameSettings.mapSize in Awake and in the default builders,
    /// so the grid is always square.
    /// </summary>
    public int width = 6;
    public int length = 6;
    public Color defaultColor = Color.white;

    /// <summary>
    /// Running colour channels in hundredths, stepped by generateColor on each call and reset by
    /// CreateDefaultHexagonGrid.
    /// </summary>
    private int red = 100, green = 100, blue = 100;
    /// <summary>
    /// Per-call step for each channel; its sign flips whenever the channel reaches a bound.
    /// </summary>
    private int rChange = 1, gChange = 3, bChange = 2;
    /// <summary>
    /// Inclusive bounds the stepped channels are clamped to, and the ranges generateColorRandom
    /// draws from.
    /// </summary>
    private int rMinimum = 30;
    private int gMinimum = 90;
    private int bMinimum = 30;

    private int rMaximum = 90;
    private int gMaximum = 100;
    private int bMaximum = 90;

    private const int maxHeight = 15;
    private GameObject cellPrefab;
    private GameObject cellGhostPrefab;
    private Text cellLabelPrefab;
    /// <summary>
    /// Playable tiles, keyed by each cell's full coordinates including height; baseCells holds the
    /// height -1 ghost layer from CreateDefaultHexagonBase.
    /// </summary>
    public Dictionary<HexCoordinates, HexCell> cells;
    public Dictionary<HexCoordinates, HexCell> baseCells;

    /// <summary>The resolved ground of the loaded map, or null before one has loaded.</summary>
    public HexTerrain terrain;

    /// <summary>
    /// Replaced by BattleMap.FromCellData each time LoadMap runs.
    /// </summary>
    public BattleMap map = new BattleMap();

    private GameSettings gameSettings;

    private Canvas gridCanvas;

    private HexMesh hexMesh;
    /// <summary>
    /// Optional: triangulated only when a "Hex Grid/Base Mesh" object exists, whereas the main mesh
    /// is looked up without a check.
    /// </summary>
    private HexMesh baseMesh;

    #endregion

    /// <summary>
    /// References, prefabs and settings are resolved first, and both dictionaries are created
    /// before LoadMap, because LoadMap wipes and fills cells straight away.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
        gridCanvas = GetComponentInChildren<Canvas>();
        hexMesh = GameObject.Find("Hex Grid/Hex Mesh").GetComponent<HexMesh>();
        GameObject baseGo = GameObject.Find("Hex Grid/Base Mesh");
        if (baseGo != null)
        {
            baseMesh = baseGo.GetComponent<HexMesh>();
        }
        cellPrefab = Resources.Load("Prefab/Hex Cell New") as GameObject;
        cellGhostPrefab = Resources.Load("Prefab/Hex Cell Ghost") as GameObject;
        cellLabelPrefab = (Resources.Load("Prefab/Hex Cell Label") as GameObject).GetComponent<Text>();
        gameSettings = GameObject.Find("Settings").GetComponent<MasterSettings>().gameSettings;

        width = length = gameSettings.mapSize;
        cells = new Dictionary<HexCoordinates, HexCell>();
        baseCells = new Dictionary<HexCoordinates, HexCell>();
        // The mesh is built here through Refresh, and Start refreshes it once more.
        LoadMap();
    }

    public HexCellDataList ConvertCellDictionaryIntoDataList()
    {
        return ConvertCellDictionaryIntoDataList(cells);
    }

    /// <summary>
    /// Collects each cell's hexCellData in dictionary enumeration order into a new HexCellDataList.
    /// </summary>
    public static HexCellDataList ConvertCellDictionaryIntoDataList(Dictionary<HexCoordinates, HexCell> cellDict)
    {
        var dataCells = new List<HexCellData>();

        foreach (var cell in cellDict)
        {
            dataCells.Add(cell.Value.hexCellData);
        }
        return new HexCellDataList(dataCells);
    }

    public void SaveMap(string path) { ConvertCellDictionaryIntoDataList().Save(path); }
    /// <summary>
    /// Reads through HexCellDataList.Load with no path, using whatever source that method picks,
    /// then loads the result.
    /// </summary>
    public void LoadMap()
    {
        var mapData = new HexCellDataList();
        mapData = mapData.Load();
        LoadMap(mapData);
    }
    public void LoadMap(string path)
    {
        var mapData = new HexCellDataList();
        mapData = mapData.Load(path);
        LoadMap(mapData);
    }
    /// <summary>
    /// The order matters. The old cells are destroyed, then every cell is created, and only then is
    /// each linked to its neighbours once all of them exist. Refresh comes last so that terrain and
    /// mesh see the final set. Entries out of bounds or with negative height are skipped by the
    /// creation call.
    /// </summary>
    public void LoadMap(HexCellDataList hcdl)
    {
        map = BattleMap.FromCellData(hcdl);
        WipeCells();
        foreach (HexCellData cellData in hcdl.hexCellDataList)
        {
            CreateCellFromHexCoordAndAddToCellList(cellData.coordinates, cellData.color, cellPrefab);
        }

        foreach (var cell in cells)
        {
            SetHexCellNeighbors(cell.Key, cells);
        }
        Refresh();
    }

    /// <summary>
    /// Terrain is rebuilt first because both the mesh and GroundY read it; the base mesh uses the
    /// overload that derives its own terrain from baseCells.
    /// </summary>
    public void Refresh()
    {
        terrain = HexTerrain.Of(cells);

        hexMesh.Triangulate(cells, terrain);
        if (baseMesh != null) { baseMesh.Triangulate(baseCells); }
    }

    /// <summary>
    /// Uses DestroyImmediate, while WipeCells uses Destroy, which leaves the objects alive until
    /// the end of the frame even though the dictionary is already empty.
    /// </summary>
    public void WipeBaseCells()
    {
        foreach (var cell in baseCells)
        {
            DestroyImmediate(cell.Value.gameObject);
        }
        baseCells.Clear();
    }

    public void WipeCells()
    {
        foreach (var cell in cells)
        {
            Destroy(cell.Value.gameObject);
        }
        cells.Clear();

    }

    /// <summary>
    /// Returns (length, 0, length); with mapSize 6 that is (6, 0, 6).
    /// </summary>
    public Vector3 middleOfHexMap()
    {
        float xPos = length * 1f;
        float zPos = length * 1f;

        return new Vector3(xPos, 0, zPos);
    }

    public HexCoordinates GetCellCoordinatesAtPosition(Vector3 position)
    {
        // Moves the point into grid-local space, so a moved or rotated grid still maps to the
        // right coordinates.
        position = transform.InverseTransformPoint(position);
        return HexCoordinates.FromPosition(position);
    }

    /// <summary>
    /// The height the ground stands at under a world position. Used to hold a dropped
    /// unit exactly on the surface — it reads the same shaped terrain the mesh is built
    /// from, so a unit put down on a tilted or bent tile meets the face it lands on.
    /// </summary>
    public float GroundY(Vector3 position, float fallback)
    {
        // Before any map has loaded there is no terrain, and the caller's fallback height is
        // returned unchanged.
        if (terrain == null)
        {
            return fallback;
        }
        return terrain.GroundY(position, fallback);
    }

    //Takes into account that the tiles may not be actually at the passed in Z level
    public HexCoordinates GetHighestTile(HexCoordinates hexCoord)
    {
        if (cells != null)
        {
            if (cells.ContainsKey(hexCoord))
            {
                return cells[hexCoord].hexCellData.coordinates;
            }
        }
        if (baseCells != null)
        {
            if (baseCells.ContainsKey(hexCoord))
            {
                return baseCells[hexCoord].hexCellData.coordinates;
            }
        }
        return null;
    }

	/// <summary>
	/// The same column at height 0.
	/// </summary>
	public HexCoordinates GetLowestTile(HexCoordinates hexCoord)
	{
		return new HexCoordinates(hexCoord.X, hexCoord.Z, 0);
	}

    /// <summary>
    /// Fills baseCells with a hexagon of half-transparent ghost cells at height -1. Row i of the
    /// first half holds length + i cells, because the j range widens by one each row. For length 3
    /// the rows hold 3, 4, 5, 4 and 3 cells, giving 19.
    /// </summary>
    public void CreateDefaultHexagonBase()
    {
        gameSettings = GameObject.Find("Settings").GetComponent<MasterSettings>().gameSettings;
        width = length = gameSettings.mapSize;
        Color baseColor = new Color(1, 1, 1, .5f);
        int end = length;
        int start = 0;
        for (int i = 0; i < length; i++)
        {
            for (int j = 0 - ((start + 1) / 2); j < (end + (start / 2)); j++)
            {
                CreateCellAndAddToBaseCellList(j, i, -1, baseColor, cellGhostPrefab);
            }
            start++;

        }

        // After the first loop, start equals length. Dropping it to length - 2 makes the first row
        // of the second half one cell narrower than the widest row.
        start -= 2;

        for (int i = length; i < (length * 2) - 1; i++)
        {
            for (int j = 0 - ((start + 1) / 2); j < (end + (start / 2)); j++)
            {
                CreateCellAndAddToBaseCellList(j, i, -1, baseColor, cellGhostPrefab);
            }
            start--;

        }

        foreach (var cell in baseCells)
        {
            SetHexCellNeighbors(cell.Key, baseCells);
        }

    }


    /// <summary>
    /// Colour state is reset so every generated grid gets the same colour sequence; the shape
    /// matches CreateDefaultHexagonBase, at height 0.
    /// </summary>
    public void CreateDefaultHexagonGrid()
    {
        gameSettings = GameObject.Find("Settings").GetComponent<MasterSettings>().gameSettings;
        width = length = gameSettings.mapSize;
        int end = length;
        int start = 0;
        red = green = blue = 100;
        rChange = 1;
        gChange = 3;
        bChange = 2;
        rMinimum = 30;
        rMaximum = 90;
        bMinimum = 30;
        bMaximum = 90;
        gMinimum = 90;
        gMaximum = 100;
        for (int i = 0; i < length; i++)
        {
            for (int j = 0 - ((start + 1) / 2); j < (end + (start / 2)); j++)
            {
                int randomHeight = 0;
                // Border cells are the first row and the first and last cell of each row; they get
                // a height from Utility.random.Next(8, 12), and inner cells stay at 0.
                if ((i == 0) || (j == (end + (start / 2) - 1)) || (j == (0 - ((start + 1) / 2))))
                {
                    randomHeight = Utility.random.Next(8, 12);
                }
                CreateCellAndAddToCellList(j, i, randomHeight, generateColor(), cellPrefab);
            }
            start++;

        }

        start -= 2;

        for (int i = length; i < (length * 2) - 1; i++)
        {
            for (int j = 0 - ((start + 1) / 2); j < (end + (start / 2)); j++)
            {
                int randomHeight = 0;
                // In the second half the last row, i == length * 2 - 2, also counts as border.
                if ((i == 0) || (i == (length * 2 - 2)) || (j == (end + (start / 2) - 1)) || (j == (0 - ((start + 1) / 2))))
                {
                    randomHeight = Utility.random.Next(8, 12);
                }
                CreateCellAndAddToCellList(j, i, randomHeight, generateColor(), cellPrefab);
            }
            start--;

        }

        foreach (var cell in cells)
        {
            SetHexCellNeighbors(cell.Key, cells);
        }
    }

    /// <summary>
    /// A width-by-length rectangle in offset coordinates, every cell flat and white.
    /// </summary>
    void CreateSquareGrid()
    {
        for (int z = 0; z < length; z++)
        {
            for (int x = 0; x < width; x++)
            {
                CreateCellAndAddToCellList(x, z, 0, Color.white, cellPrefab);
            }
        }
    }

    /// <summary>
    /// The six axial neighbours, built with the two-argument constructor, so no height from start
    /// is carried over.
    /// </summary>
    public List<HexCoordinates> GetNeighbors(HexCoordinates start)
    {
        List<HexCoordinates> neighborList = new List<HexCoordinates>();

        neighborList.Add(new HexCoordinates(start.X + 1, start.Z));
        neighborList.Add(new HexCoordinates(start.X + 1, start.Z - 1));

        neighborList.Add(new HexCoordinates(start.X, start.Z + 1));
        neighborList.Add(new HexCoordinates(start.X, start.Z - 1));

        neighborList.Add(new HexCoordinates(start.X - 1, start.Z));
        neighborList.Add(new HexCoordinates(start.X - 1, start.Z + 1));

        return neighborList;
    }

    /// <summary>
    /// Walks a straight line out from the start in each of six directions, stepping the direction
    /// enum by 60. Each line stops at the first coordinate missing from cells. Every reached cell
    /// is stored with its step count, and the start is stored at 0.
    /// </summary>
    public Dictionary<HexCoordinates, int> GetSpellRangeIgnoreHeightHardLineDirection(HexCoordinates startPos, int maxRange)
    {
        Dictionary<HexCoordinates, int> bfsRange = new Dictionary<HexCoordinates, int>();

        HexCoordinates cell = GetHighestTile(startPos);
        bfsRange.Add(cell, 0);

        for (int direction = (int)DirectionUtility.sideHexagonDirections.northEast; direction <= (int)DirectionUtility.sideHexagonDirections.northWest; direction += 60)
        {
            DirectionUtility.sideHexagonDirections princDir = (DirectionUtility.sideHexagonDirections)direction;
            List<HexCoordinates> hexList = new List<HexCoordinates>();
            hexList.Add(cell);
            for (int j = 1; j <= maxRange; j++)
            {
                HexCoordinates hexCoord = HexCoordinates.GetNeighborCoords(hexList[j - 1], princDir);
                if (!cells.ContainsKey(hexCoord))
                {
                    break;
                }

                hexList.Add(hexCoord);
                bfsRange.Add(hexCoord, j);

            }
        }
        return bfsRange;
    }

    /// <summary>
    /// Breadth-first search over cells that ignores height. Because the queue is processed in
    /// distance order, each coordinate keeps the smallest step count that reached it. On an open
    /// field, maxRange 2 yields 6 cells at 1 and 12 at 2.
    /// </summary>
    public Dictionary<HexCoordinates, int> GetSpellRangeIgnoreHeight(HexCoordinates startPos, int maxRange)
    {
        var visitQueue = new Queue<HexCoordinates>();

        HexCoordinates cell = GetHighestTile(startPos);
        visitQueue.Enqueue(cell);

        var bfsRange = new Dictionary<HexCoordinates, int>();

        bfsRange.Add(cell, 0);
        int range = maxRange;

        while (visitQueue.Count > 0 && range > 0)
        {

            var currentCoord = visitQueue.Dequeue();
            var nextRange = bfsRange[currentCoord] + 1;
            foreach (var neighborCoord in GetNeighbors(currentCoord))
            {
                HexCoordinates neighborCoordHighest = GetHighestTile(neighborCoord);
                if (neighborCoordHighest == null)
                {
                    neighborCoordHighest = neighborCoord;
                }

                int neighborHeight = neighborCoordHighest.Height;
                int currentHeight = currentCoord.Height;

                if (nextRange <= maxRange)
                {
                    if (!(bfsRange.ContainsKey(neighborCoord)) || (bfsRange[neighborCoord] > nextRange))
                    {
                        if (cells.ContainsKey(neighborCoord))
                        {
                            visitQueue.Enqueue(neighborCoord);
                            bfsRange.Add(neighborCoord, nextRange);
                        }
                    }
                }
            }
        }

        // Both keys are removed, since startPos and its resolved lookup may be different keys.
        bfsRange.Remove(startPos);
        bfsRange.Remove(cell);

        return bfsRange;
    }

    //Ranged Spell Icons
	public Dictionary<HexCoordinates, int> GetSpellRange(HexCoordinates startPos, int minRange, int maxRange, int jump, int fall)
    {

        var visitQueue = new Queue<HexCoordinates>();

        HexCoordinates cell = GetHighestTile(startPos);
        visitQueue.Enqueue(cell);

        var bfsRange = new Dictionary<HexCoordinates, int>();

        bfsRange.Add(cell, 0);
        int range = maxRange;

        while (visitQueue.Count > 0 && range > 0)
        {

            var currentCoord = visitQueue.Dequeue();
            var nextRange = bfsRange[currentCoord] + 1;
            foreach (var neighborCoord in GetNeighbors(currentCoord))
            {
                HexCoordinates neighborCoordHighest = GetHighestTile(neighborCoord);
				HexCoordinates currentCoordHighest = GetHighestTile(currentCoord);
				// Coordinates found in neither dictionary have no height to compare and are
				// skipped.
				if (neighborCoordHighest == null)
				{
					continue;
				}
				int heightDiff = neighborCoordHighest.Height - currentCoordHighest.Height;
				bool goodHeightDiff = (heightDiff <= jump) && !(heightDiff < (-1 * fall));

				// Cells closer than minRange are expanded like the rest and left out at the end.
				if ((nextRange <= maxRange) && (!(bfsRange.ContainsKey(neighborCoord)) || (bfsRange[neighborCoord] > nextRange)) && cells.ContainsKey(neighborCoord)
				    && goodHeightDiff)
                {
					visitQueue.Enqueue(neighborCoord);
					bfsRange.Add(neighborCoord, nextRange);
                }
            }
        }

        bfsRange.Remove(startPos);
        bfsRange.Remove(cell);
        // Keys are copied to a list first, because removing from a dictionary while enumerating
        // its own keys throws. With minRange 2, every distance-1 cell is dropped here.
        foreach (var near in new List<HexCoordinates>(bfsRange.Keys))
        {
            if (bfsRange[near] < minRange)
            {
                bfsRange.Remove(near);
            }
        }

        return bfsRange;
    }

    /// <summary>
    /// Starts from startPos as given, without resolving it through GetHighestTile. It ignores
    /// height, and refuses any tile held in BattleManager's playerPositions. With movement 0 the
    /// loop never runs and an empty map is returned.
    /// </summary>
    public Dictionary<HexCoordinates, int> GetMovableTiles(HexCoordinates startPos, int movement)
    {

        var visitQueue = new Queue<HexCoordinates>();
        visitQueue.Enqueue(startPos);

        var bfsRange = new Dictionary<HexCoordinates, int>();

        bfsRange.Add(startPos, 0);
        int range = movement;

        while (visitQueue.Count > 0 && range > 0)
        {

            var currentCoord = visitQueue.Dequeue();
            var nextRange = bfsRange[currentCoord] + 1;
            foreach (var neighborCoord in GetNeighbors(currentCoord))
            {

                if ((nextRange <= movement) && (!(bfsRange.ContainsKey(neighborCoord)) || (bfsRange[neighborCoord] > nextRange)) && cells.ContainsKey(neighborCoord) && !BattleManager._instance.battleData.playerPositions.ContainsKey(neighborCoord))
                {
                    visitQueue.Enqueue(neighborCoord);
                    bfsRange.Add(neighborCoord, nextRange);
                }
            }
        }

        bfsRange.Remove(startPos);
        return bfsRange;
    }
    /// <summary>
    /// Runs after every Awake, rebuilding terrain and meshes from whatever cells exist by then.
    /// </summary>
    private void Start()
    {
        Refresh();
    }

    /// <summary>
    /// Each channel is drawn as an integer from Utility.random.Next(min, max) and scaled by 1/100.
    /// </summary>
    private Color generateColorRandom()
    {
        int r = Utility.random.Next(rMinimum, rMaximum);
        int g = Utility.random.Next(gMinimum, gMaximum);
        int b = Utility.random.Next(bMinimum, bMaximum);
        return new Color((float)r / 100, (float)g / 100, (float)b / 100);
    }

    /// <summary>
    /// Moves each channel by its step and clamps it, bouncing between its bounds. Green starts at
    /// 100 and steps by 3. It reaches 103, is clamped to 100 and flips, then goes 97, 94, 91, 88,
    /// which clamps to 90 and flips back up.
    /// </summary>
    private Color generateColor()
    {

        red += rChange;
        green += gChange;
        blue += bChange;

        if (red >= rMaximum)
        {
            rChange = rChange * -1;
            red = rMaximum;

        }

        if (red <= rMinimum)
        {
            rChange = rChange * -1;
            red = rMinimum;
        }


        if (green >= gMaximum)
        {
            gChange = gChange * -1;
            green = gMaximum;
        }

        if (green <= gMinimum)
        {
            gChange = gChange * -1;
            green = gMinimum;
        }

        if (blue >= bMaximum)
        {
            bChange = bChange * -1;
            blue = bMaximum;
        }

        if (blue <= bMinimum)
        {
            bChange = bChange * -1;
            blue = bMinimum;
        }

        return new Color((float)red / 100, (float)green / 100, (float)blue / 100);
    }

    /// <summary>
    /// Links each existing neighbour both ways, so running this for every cell sets each pair twice
    /// to the same result. Presence is tested with GetLowestTile(neighbour), the neighbour's column
    /// at height 0.
    /// </summary>
    public void SetHexCellNeighbors(HexCoordinates hexCoord, Dictionary<HexCoordinates, HexCell> cellDict)
    {
        HexCoordinates neighbor1 = DirectionUtility.GetHexagonNeighbor(hexCoord, DirectionUtility.sideHexagonDirections.northEast);
        HexCoordinates neighbor2 = DirectionUtility.GetHexagonNeighbor(hexCoord, DirectionUtility.sideHexagonDirections.east);
        HexCoordinates neighbor3 = DirectionUtility.GetHexagonNeighbor(hexCoord, DirectionUtility.sideHexagonDirections.southEast);
        HexCoordinates neighbor4 = DirectionUtility.GetHexagonNeighbor(hexCoord, DirectionUtility.sideHexagonDirections.southWest);
        HexCoordinates neighbor5 = DirectionUtility.GetHexagonNeighbor(hexCoord, DirectionUtility.sideHexagonDirections.west);
        HexCoordinates neighbor6 = DirectionUtility.GetHexagonNeighbor(hexCoord, DirectionUtility.sideHexagonDirections.northWest);



        if (cellDict.ContainsKey(GetLowestTile(neighbor1)))
        {
            cellDict[hexCoord].SetNeighbor(HexDirection.NE, cellDict[neighbor1]);
            cellDict[neighbor1].SetNeighbor(HexDirection.SW, cellDict[hexCoord]);
        }
        if (cellDict.ContainsKey(GetLowestTile(neighbor2)))
        {
            cellDict[hexCoord].SetNeighbor(HexDirection.E, cellDict[neighbor2]);
            cellDict[neighbor2].SetNeighbor(HexDirection.W, cellDict[hexCoord]);
        }
        if (cellDict.ContainsKey(GetLowestTile(neighbor3)))
        {
            cellDict[hexCoord].SetNeighbor(HexDirection.SE, cellDict[neighbor3]);
            cellDict[neighbor3].SetNeighbor(HexDirection.NW, cellDict[hexCoord]);
        }
        if (cellDict.ContainsKey(GetLowestTile(neighbor4)))
        {
            cellDict[hexCoord].SetNeighbor(HexDirection.SW, cellDict[neighbor4]);
            cellDict[neighbor4].SetNeighbor(HexDirection.NE, cellDict[hexCoord]);
        }
        if (cellDict.ContainsKey(GetLowestTile(neighbor5)))
        {
            cellDict[hexCoord].SetNeighbor(HexDirection.W, cellDict[neighbor5]);
            cellDict[neighbor5].SetNeighbor(HexDirection.E, cellDict[hexCoord]);
        }
        if (cellDict.ContainsKey(GetLowestTile(neighbor6)))
        {
            cellDict[hexCoord].SetNeighbor(HexDirection.NW, cellDict[neighbor6]);
            cellDict[neighbor6].SetNeighbor(HexDirection.SE, cellDict[hexCoord]);
        }
    }

    /// <summary>
    /// Replaces any cell already at the same coordinates, destroying the old object at once.
    /// </summary>
    public void CreateCellAndAddToCellList(int x, int z, int height, Color color)
    {
        HexCell cell = CreateCell(x, z, height, color, cellPrefab);
        if (cells.ContainsKey(cell.hexCellData.coordinates))
        {
            DestroyImmediate(cells[cell.hexCellData.coordinates].gameObject);
            cells.Remove(cell.hexCellData.coordinates);
        }
        cells.Add(cell.hexCellData.coordinates, cell);
    }

    /// <summary>
    /// Uses Dictionary.Add, which throws if the coordinates are already present, unlike the
    /// four-argument overload.
    /// </summary>
    public void CreateCellAndAddToCellList(int x, int z, int height, Color color, GameObject prefab)
    {
        HexCell cell = CreateCell(x, z, height, color, prefab);
        cells.Add(cell.hexCellData.coordinates, cell);

    }

    void CreateCellAndAddToBaseCellList(int x, int z, int height, Color color, GameObject prefab)
    {
        HexCell cell = CreateCell(x, z, height, color, prefab);
        baseCells.Add(cell.hexCellData.coordinates, cell);
    }

    /// <summary>
    /// Offset-to-world placement. Integer z / 2 shifts odd rows by half a cell: for z = 3, z * 0.5
    /// - z / 2 is 1.5 - 1 = 0.5, and for z = 2 it is 0. Each height level adds 0.5, and rows are
    /// 1.5 apart.
    /// </summary>
    public HexCell CreateCell(int x, int z, int height, Color color, GameObject prefab)
    {
        Vector3 position;
        position.x = (x + z * 0.5f - z / 2) * HexCoordinates.SQRT3;
        position.y = height * 0.5f;
        position.z = z * 1.5f;

        HexCell cell = Instantiate(prefab).GetComponent<HexCell>();
        cell.transform.SetParent(transform, false);
        cell.transform.localPosition = position;
        cell.coordinates = HexCoordinates.FromOffsetCoordinates(x, z, height);
        cell.hexCellData.color = color;

        return cell;
    }

    public HexCell CreateCellFromHexCoordAndAddToCellList(HexCoordinates coord, Color color)
    {
        return CreateCellFromHexCoordAndAddToCellList(coord, color, cellPrefab);
    }

    public HexCell CreateCellFromHexCoordAndAddToCellList(HexCoordinates coord, Color color, GameObject prefab)
    {
        // Coordinates beyond twice MAX_MAP_SIZE in x or z, or above MAX_MAP_HEIGHT, return null
        // and leave cells untouched.
        if (Mathf.Abs(coord.x) > (SettingsConstants.MAX_MAP_SIZE * 2) || Mathf.Abs(coord.z) > (SettingsConstants.MAX_MAP_SIZE * 2) || coord.Height > SettingsConstants.MAX_MAP_HEIGHT)
        {
            return null;
        }

        // A negative height acts as a delete: the cell stored at exactly this key is destroyed and
        // removed.
        if (coord.Height < 0)
        {
            if (cells.ContainsKey(coord))
            {
                DestroyImmediate(cells[coord].gameObject);
                cells.Remove(coord);
            }
            return null;
        }

        Vector3 position;
        position = HexCoordinates.ToWorldPosition(coord);

        HexCell cell = Instantiate(prefab).GetComponent<HexCell>();
        cell.transform.SetParent(transform, false);
        cell.transform.localPosition = position;
        cell.coordinates = coord;
        cell.color = color;

        // An existing cell at the same key is replaced. The new one is then linked at once, so a
        // single edited cell joins its surroundings without a full relink.
        if (cells.ContainsKey(cell.hexCellData.coordinates))
        {
            DestroyImmediate(cells[cell.coordinates].gameObject);
            cells.Remove(cell.coordinates);
        }

        cells.Add(cell.coordinates, cell);

        SetHexCellNeighbors(cell.coordinates, cells);

        return cell;

    }

    /// <summary>
    /// Shorthand that builds with the default cell prefab and does not add the cell to either
    /// dictionary.
    /// </summary>
    public HexCell CreateCell(int x, int z, int height, Color color)
    {
        return CreateCell(x, z, height, color, cellPrefab);
    }
}
