// Stands in for Unity's UnityEngine.Renderer: holds materials, shadow flags and the property block; draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Never changed in place, so a clone that shares the array with its prefab stays apart.
        private Material[] m_Materials = new Material[0];
        private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] materials = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                materials[0] = value;
                m_Materials = materials;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // As in Unity, reading materials gives this renderer its own copies of the shared
        // materials (once), and returns a copy of the array.
        public Material[] materials
        {
            get
            {
                Material[] own = (Material[])m_Materials.Clone();
                for (int i = 0; i < own.Length; i++)
                {
                    if (own[i] != null && !ReferenceEquals(own[i].instanceOwner, this))
                    {
                        Material instance = new Material(own[i]);
                        instance.name = own[i].name + " (Instance)";
                        instance.instanceOwner = this;
                        own[i] = instance;
                    }
                }
                m_Materials = own;
                return (Material[])own.Clone();
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = properties == null ? null : properties.Copy();
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(m_Block);
        }
    }
}
