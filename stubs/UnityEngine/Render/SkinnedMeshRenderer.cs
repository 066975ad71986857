// Stands in for Unity's UnityEngine.SkinnedMeshRenderer (and SkinQuality): holds the skin's mesh, bones and blend-shape weights.
namespace UnityEngine
{
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class SkinnedMeshRenderer : Renderer
    {
        // Replaced, never changed in place.
        private float[] blendShapeWeights = new float[0];

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; } = SkinQuality.Auto;

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < blendShapeWeights.Length ? blendShapeWeights[index] : 0f;
        }

        /// <summary>
        /// Unlike Unity, which ties weights to sharedMesh's blend shapes, any non-negative index is
        /// stored here, growing the array.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value)
        {
            var weights = new float[System.Math.Max(blendShapeWeights.Length, index + 1)];
            blendShapeWeights.CopyTo(weights, 0);
            weights[index] = value;
            blendShapeWeights = weights;
        }
    }
}
