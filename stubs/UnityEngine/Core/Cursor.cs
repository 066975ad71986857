// Stand-in for Unity's Cursor: the mouse pointer's visibility (nothing is drawn).
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
