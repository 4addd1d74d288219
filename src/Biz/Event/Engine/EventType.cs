/*
 * Names the two phases at which an event can be published: before an operation or after it.
 */
namespace VALRELIO.Runtime.Biz.Event.Engine
{
    public enum EventType
    {
        Before = 0,
        After = 1
    }
}
