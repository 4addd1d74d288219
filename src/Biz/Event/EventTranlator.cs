namespace VALRELIO.Runtime.Biz.Event
{
    /// <summary>
    /// Pairs an event subscriber with the name of the business form it is bound to.
    /// </summary>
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
    }
}
