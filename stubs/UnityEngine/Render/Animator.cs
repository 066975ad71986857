// Stands in for Unity's UnityEngine.Animator (and AnimatorStateInfo): keeps the playing state's name and normalized time.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string name;

        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            this.name = name;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }
        public float length { get; }

        public bool IsName(string name) { return this.name == name; }
    }

    public class Animator : Behaviour
    {
        private string stateName;
        private float normalizedTime;

        public float speed { get; set; } = 1f;

        // Not Unity's: the length in seconds of the state being played, which Unity reads from its
        // clip. The host may set it; one second when not.
        public float stateLength = 1f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Unity's default time continues a state that is already playing and starts any other at 0.
            if (!float.IsNegativeInfinity(normalizedTime)) this.normalizedTime = normalizedTime;
            else if (stateName != this.stateName) this.normalizedTime = 0f;
            this.stateName = stateName;
        }

        // Steps the animator by deltaTime seconds at its speed (Unity does this every frame; here only
        // when called).
        public void Update(float deltaTime)
        {
            if (stateLength > 0f) normalizedTime += deltaTime * speed / stateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateName, normalizedTime, stateLength);
        }
    }
}
