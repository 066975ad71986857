// Stands in for Unity's UnityEngine.EventSystems.BaseEventData.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's, it is built without an EventSystem.
    /// </summary>
    public class BaseEventData
    {
        public bool used { get; private set; }

        public void Use() { used = true; }

        public void Reset() { used = false; }
    }
}
