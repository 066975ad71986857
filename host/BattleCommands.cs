// The host's battle commands: `tile X Z [right]` points the mouse at a hex tile through the main camera and
// clicks there (the right button with `right`); `hover PATH` sends a pointer enter to the object at PATH.
// The camera may still be gliding (to a unit just selected): in the frame of the click, Pointer points the mouse
// again through the camera as that frame's fixed steps left it, before the cursor managers read it.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public static class BattleCommands
{
    // Where on the tile's top the mouse goes, from its centre: toward the east side, so the click faces east.
    static readonly Vector3 aim = new Vector3(0.3f, 0f, 0f);

    // The screen point over the top of the column at X, Z (its highest tile) on the ground the mesh is built from.
    public static Vector3 ScreenPoint(int x, int z)
    {
        HexCoordinates tile = new HexCoordinates(x, z);
        if (HexGrid._instance != null && HexGrid._instance.GetHighestTile(tile) != null) tile = HexGrid._instance.GetHighestTile(tile);
        Vector3 point = HexCoordinates.ToWorldPosition(tile) + aim;
        if (HexGrid._instance != null) point.y = HexGrid._instance.GroundY(point, point.y);
        return Camera.main.WorldToScreenPoint(point);
    }

    // Moves the mouse and taps the button for the next frame; false when there is no camera to look through.
    public static bool Tile(string rest)
    {
        string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2 || Camera.main == null) return false;
        pointed = new HexCoordinates(int.Parse(words[0]), int.Parse(words[1]));
        Input.mousePosition = ScreenPoint(pointed.X, pointed.Z);
        Input.TapMouseButton(words.Length > 2 && words[2] == "right" ? 1 : 0);
        return true;
    }

    // The tile of the click to come.
    static HexCoordinates pointed;

    // On the main camera: made with the scene, it is updated before the battle components that read the mouse.
    public class Pointer : MonoBehaviour
    {
        void Update()
        {
            if (pointed != null) Input.mousePosition = ScreenPoint(pointed.X, pointed.Z);
            pointed = null;
        }
    }

    public static bool Hover(string path)
    {
        GameObject go = GameObject.Find(path.Trim().Trim('"'));
        return ExecuteEvents.Execute(go, new PointerEventData(), ExecuteEvents.pointerEnterHandler);
    }
}
