/*
 * Each frame, after normal updates, copies the source renderer's enabled state onto this object's
 * renderer, and destroys the listed materials when this object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelShell : MonoBehaviour
{
    public Renderer source;
    public List<Material> owned;       // runtime materials to destroy

    private Renderer own;

    void Awake()
    {
        own = GetComponent<Renderer>();
    }

    void LateUpdate()
    {
        // Without a source or a local renderer, the visibility copy is skipped.
        if (source != null && own != null)
        {
            own.enabled = source.enabled;
        }
    }

    void OnDestroy()
    {
        if (owned != null)
        {
            foreach (Material material in owned)
            {
                if (material != null) Destroy(material);
            }
        }
    }
}
