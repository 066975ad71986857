// Stands in for Unity's UnityEngine.EventSystems.IEventSystemHandler: the base of all UI event handlers.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
