using UnityEngine;

///<summary>a tile's own colour: while its sprite would show over a tile of the board, the sprite is hidden and the tile is highlighted in the sprite's colour instead</summary>
[RequireComponent(typeof(SpriteRenderer))]
public class TileMarker : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private TileHighlights highlights;
    private Color lastColor;

    ///<summary>the tile it's drawn on, null while it isn't drawn</summary>
    public HexCoordinates Tile { get; private set; }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        highlights = TileHighlights.Create(null, name + " (tile)");
        // Hidden until LateUpdate finds a tile under the marker.
        highlights.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if (highlights != null) highlights.gameObject.SetActive(false);
        spriteRenderer.forceRenderingOff = false;
        Tile = null;
    }

    private void OnDestroy()
    {
        if (highlights != null) Destroy(highlights.gameObject);
    }

    ///<summary>last in every frame, after anything has moved it: the highlight follows the tile under it and is rebuilt when the tile or the colour changes</summary>
    private void LateUpdate()
    {
        HexGrid grid = HexGrid._instance;
        // The tile is worked out from the world position every frame, so the highlight keeps up
        // with anything that moved the marker.
        HexCoordinates onTile = HexCoordinates.FromPosition(transform.position);
        //                                  drawn as a highlight only where there's a tile under it and the sprite would show
        bool drawn = grid != null && grid.terrain != null
            && spriteRenderer.enabled
            && grid.terrain.TileHeight(onTile.X, onTile.Z) != null;
        // forceRenderingOff hides the sprite but leaves enabled as it is, which the check above
        // reads, so the marker comes back when it leaves the board.
        spriteRenderer.forceRenderingOff = drawn;
        highlights.gameObject.SetActive(drawn);

        if (!drawn)
        {
            Tile = null;
            return;
        }

        // Rebuilt only on a new tile or colour, not every frame.
        if (!onTile.Equals(Tile) || spriteRenderer.color != lastColor)
        {
            // A fresh copy, so the stored tile is separate from the one just computed.
            Tile = new HexCoordinates(onTile.X, onTile.Z);
            lastColor = spriteRenderer.color;
            highlights.Clear();
            highlights.Add(Tile, lastColor);
            highlights.Rebuild();
        }
    }
}
