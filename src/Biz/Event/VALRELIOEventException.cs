/*
 * Runtime exception for the event subsystem. Its four constructors pass an error code, optional
 * format parameters and an optional inner exception to the base class.
 */
using System;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.Event
{
    public class VALRELIOEventException : VALRELIORuntimeException
    {
        private const string PREFIX = "EVENT";

        public VALRELIOEventException(string errorCode)
            : base(errorCode)
        { 
        }

        public VALRELIOEventException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        public VALRELIOEventException(Exception innerException, string errorCode)
            : base(innerException, errorCode)
        {
        }

        public VALRELIOEventException(Exception innerException, string errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {
        }

        /// <summary>
        /// Returns EVENT as the error code prefix for every instance of this type.
        /// </summary>
        protected override string ErrorCodePrefix
        {
            get
            {
                return PREFIX;
            }
        }
    }
}
