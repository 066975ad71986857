using System;
using UnityEngine;

/// <summary>One tile of a map as it is saved and sent: where its top is and its colour.</summary>
[Serializable]
public class HexCellData
{
    public HexCoordinates coordinates;
    public Color color;
}
