// Stands in for Unity's UnityEngine.UI.ContentSizeFitter; no size is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
