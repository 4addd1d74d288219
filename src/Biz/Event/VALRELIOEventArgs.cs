/*
 * Carries the data handed to event subscribers: the sender, the event, method and metadata names,
 * an EventType and a dictionary of named runtime arguments.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Event.Engine;

namespace VALRELIO.Runtime.Biz.Event
{
    public class VALRELIOEventArgs : EventArgs
    {
        private object _sender;
        private String _eventName;
        private String _methodName;
        private String _metadataName;
        private EventType _type;
        private IDictionary<string, object> _runtimeArgs;


        /// <summary>
        /// The argument dictionary starts empty, so it can be read without a null check unless
        /// someone assigns null through the setter.
        /// </summary>
        public VALRELIOEventArgs()
        {
            _runtimeArgs = new Dictionary<string, object>();
        }

        public object Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        public String EventName
        {
            get { return this._eventName; }
            set { this._eventName = value; }
        }

        public String MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        public String MetadataName
        {
            get { return _metadataName; }
            set { _metadataName = value; }
        }

        public EventType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /// <summary>
        /// The setter replaces the whole dictionary, so entries added to the previous one are no
        /// longer seen.
        /// </summary>
        public IDictionary<string, object> RuntimeArgs
        {
            get
            {
                return this._runtimeArgs;
            }
            set
            {
                this._runtimeArgs = value;
            }
        }

    }
}
