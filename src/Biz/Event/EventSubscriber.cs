/*
 * An event subscriber whose DoEvent reads the sender and runtime arguments from the event args and
 * does nothing further with them.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Biz.Event
{
    public class EventSubscriber : AbstractEventSubscriber
    {

        public override void DoEvent(VALRELIOEventArgs args)
        {
            object sender = args.Sender;
            IDictionary<string, object> runtimeArgs = args.RuntimeArgs;

        }


        private void test(VALRELIOEventArgs args, String key)
        {
            IDictionary<string, object> param = args.RuntimeArgs;
            if (param.ContainsKey(key))
            {
                // The as cast gives null when the stored value is not a string.
                string value = param[key] as string;
            }
        }
    }
}
