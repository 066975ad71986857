using UnityEngine;

/// <summary>
/// A tile of the live grid (on the "Hex Cell" prefabs). Its coordinates and colour are those of
/// its <see cref="hexCellData"/>, the form the map is saved in.
/// </summary>
public class HexCell : MonoBehaviour
{
    public HexCellData hexCellData = new HexCellData();

    private readonly HexCell[] neighbors = new HexCell[6];

    public HexCoordinates coordinates
    {
        get { return hexCellData.coordinates; }
        set { hexCellData.coordinates = value; }
    }

    public Color color
    {
        get { return hexCellData.color; }
        set { hexCellData.color = value; }
    }

    private void Awake()
    {
        // Every cell gets its own data, so cells cloned from one prefab never share it.
        HexCellData data = new HexCellData();
        if (hexCellData != null)
        {
            data.coordinates = hexCellData.coordinates;
            data.color = hexCellData.color;
        }
        hexCellData = data;
    }

    public void SetNeighbor(HexDirection direction, HexCell cell)
    {
        neighbors[(int)direction] = cell;
    }
}
