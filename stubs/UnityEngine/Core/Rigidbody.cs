// Stand-in for Unity's Rigidbody: holds its settings; nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool freezeRotation { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }
}
