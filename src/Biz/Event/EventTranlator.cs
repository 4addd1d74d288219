/*
 * Pairs a subscriber with a business form name and gives the pair value equality, so duplicates
 * collapse in hash-based collections.
 */
namespace VALRELIO.Runtime.Biz.Event
{
    class EventTranlator
    {
        private IEventSubscriber subscriber;
        private string bizFormName;

        public IEventSubscriber Subscriber
        {
            get
            {
                return subscriber;
            }

            set
            {
                subscriber = value;
            }
        }

        public string BizFormName
        {
            get
            {
                return bizFormName;
            }

            set
            {
                bizFormName = value;
            }
        }

        /// <summary>
        /// Two translators are equal when they bind the same subscriber to the same form.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as EventTranlator;
            return other != null && ReferenceEquals(subscriber, other.subscriber) && bizFormName == other.bizFormName;
        }

        public override int GetHashCode()
        {
            // Hashing only the subscriber stays consistent with Equals, which requires the same
            // subscriber instance; one subscriber bound to different forms gives equal hashes, and
            // Equals tells those pairs apart.
            return subscriber == null ? 0 : subscriber.GetHashCode();
        }
    }
}
