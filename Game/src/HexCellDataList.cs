using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A map: its tiles in order. Saved and sent as XML (a later entry for a column replaces an earlier
/// one; a negative height removes the column). <c>Load(path)</c> and <c>Save(path)</c> come from
/// TyrantSerializable; <see cref="Load()"/> reads the default map from the settings folder.
/// </summary>
[Serializable]
public class HexCellDataList : TyrantSerializable
{
    public const string DEFAULT_MAP_FILE = "DefaultMap.xml";

    public List<HexCellData> hexCellDataList = new List<HexCellData>();

    public HexCellDataList() { }

    public HexCellDataList(List<HexCellData> hexCellDataList)
    {
        this.hexCellDataList = hexCellDataList;
    }

    /// <summary>The default map's file: DefaultMap.xml in the settings folder.</summary>
    public static string DefaultMapPath
    {
        get { return DirectoryConstants.PUBLIC_SETTINGS_FULL_PATH + DEFAULT_MAP_FILE; }
    }

    /// <summary>The default map; an empty map when its file is missing.</summary>
    public HexCellDataList Load()
    {
        string path = DefaultMapPath;
        if (!File.Exists(path))
        {
            Debug.LogWarning("No default map at " + path + "; starting with an empty map.");
            return new HexCellDataList();
        }
        return this.Load(path);
    }

    public override void PostLoadInit()
    {
        if (hexCellDataList == null)
        {
            hexCellDataList = new List<HexCellData>();
        }
    }

    /// <summary>Whether a tile lies in the bounds a map may use: within twice the maximum map size on either axis, no higher than the maximum height.</summary>
    public static bool WithinBounds(HexCoordinates coordinates)
    {
        return Math.Abs(coordinates.X) <= SettingsConstants.MAX_MAP_SIZE * 2
            && Math.Abs(coordinates.Z) <= SettingsConstants.MAX_MAP_SIZE * 2
            && coordinates.Height <= SettingsConstants.MAX_MAP_HEIGHT;
    }

    /// <summary>Whether every tile is well formed and within the bounds of <see cref="WithinBounds"/>.</summary>
    public bool ValidateAgainstSettingContants()
    {
        if (hexCellDataList == null)
        {
            return false;
        }
        foreach (HexCellData cell in hexCellDataList)
        {
            if (cell == null || cell.coordinates == null || !WithinBounds(cell.coordinates))
            {
                return false;
            }
        }
        return true;
    }
}
