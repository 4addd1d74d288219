/*
 * Service-layer exception that hands its error code, format parameters and optional inner
 * exception straight to the runtime base class, overriding only the error code prefix, which is
 * always "SERVICE".
 */
using VALRELIO.Runtime.Common;
using System;

namespace VALRELIO.Runtime.Biz
{
    public class VALRELIOServiceException : VALRELIO.Runtime.Common.VALRELIORuntimeException
	{
	    private const string PREFIX = "SERVICE" ; 
	    
        public VALRELIOServiceException(string errorCode) : base(errorCode) {}
		public VALRELIOServiceException(string errorCode, params object[] parameters) : base(errorCode, parameters) {}
		public VALRELIOServiceException(Exception innerException, string errorCode) : base(innerException, errorCode) {}
		public VALRELIOServiceException(Exception innerException, string errorCode, params object[] parameters) : base(innerException, errorCode, parameters) {}
		
		protected override string ErrorCodePrefix 
		{
		    get
		    {
		        return PREFIX ;
		    }
		}
        
	}
}
