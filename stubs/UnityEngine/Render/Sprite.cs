// Stands in for Unity's UnityEngine.Sprite: a rectangle of a texture with a pivot and a size in world units.
namespace UnityEngine
{
    public class Sprite : Object
    {
        // A blank placeholder, as Resources hands out for art: no texture, zero size.
        public Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's lower-left corner, as Unity's Sprite.pivot.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        // pivot is given relative to the rect (0..1), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }

        // The sprite's extent in its own space, in world units, centred relative to the pivot.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit,
                    (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
