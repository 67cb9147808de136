// Stand-in for UnityEngine.Event and UnityEngine.EventType (Unity engine): OnGUI runs once a frame, as a repaint.
namespace UnityEngine
{
    public sealed class Event
    {
        static readonly Event s_repaint = new Event();

        public static Event current { get { return s_repaint; } }
        public EventType type { get { return EventType.Repaint; } }
    }

    public enum EventType
    {
        Repaint = 7
    }
}
