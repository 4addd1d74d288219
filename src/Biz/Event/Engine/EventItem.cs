/*
 * One event binding: a key, an optional Regex, and the subscribers notified for it. All three are
 * plain read-write properties with no validation.
 */
namespace VALRELIO.Runtime.Biz.Event.Engine
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    // event item contain key and subscribers

    public class EventItem // support string and regex match style binding both
    {
        /// <summary>
        /// Starting with an empty list lets callers add subscribers right away; the Subscribers
        /// setter can still replace it, including with null.
        /// </summary>
        public EventItem()
        {
            this._subscribers = new List<IEventSubscriber>();
        }

        private string _key;// key

        public string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        private Regex _regex;// regex may be null

        public Regex Regex
        {
            get
            {
                return this._regex;
            }
            set
            {
                this._regex = value;
            }
        }

        private IList<IEventSubscriber> _subscribers;

        public IList<IEventSubscriber> Subscribers
        {
            get
            {
                return this._subscribers;
            }
            set
            {
                this._subscribers = value;
            }
        }
    }
}
