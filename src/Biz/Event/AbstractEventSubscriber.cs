/*
 * Base subscriber that leaves DoEvent to subclasses; IsAsyn is a stored flag, false until set, and
 * virtual so a subclass can compute it instead.
 */
using VALRELIO.Runtime.Common.Context;

namespace VALRELIO.Runtime.Biz.Event
{
    public abstract class AbstractEventSubscriber : IEventSubscriber
    {
        private bool isAsyn;// for plugin subscriber

        public abstract void DoEvent(VALRELIOEventArgs args);

        public virtual bool IsAsyn
        {
            get
            {
                return isAsyn;
            }

            set
            {
                isAsyn = value;
            }
        }
    }
}
