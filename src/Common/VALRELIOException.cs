/*
 * Base for platform exceptions that carry an error code and parameters and build Message from the
 * subclass's prefix, the code and the parameters. The code and parameters survive serialization
 * through GetObjectData and the serialization constructor. GetNativeException strips reflection
 * wrappers, so callers see the exception the invoked method actually threw.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 平台异常的基类：带错误码（形如 "000001$NAME"）、错误码前缀和错误参数。
    /// </summary>
    [Serializable]
    public abstract class VALRELIOException : Exception
    {
        private readonly string _errorCode;
        private readonly object[] _parameters;

        protected VALRELIOException(Exception innerException, string errorCode, object[] parameters)
            : base(errorCode, innerException)
        {
            _errorCode = errorCode;
            // Turning null into an empty array lets Message test Length without a null check.
            _parameters = parameters ?? new object[0];
        }

        protected VALRELIOException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _errorCode = info.GetString("ErrorCode");
            _parameters = (object[])info.GetValue("Parameters", typeof(object[]));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", _errorCode);
            info.AddValue("Parameters", _parameters);
        }

        /// <summary>
        /// 错误码前缀，区分异常的来源。
        /// </summary>
        protected abstract string ErrorCodePrefix { get; }

        public string ErrorCode
        {
            get { return _errorCode; }
        }

        public object[] Parameters
        {
            get { return _parameters; }
        }

        public override string Message
        {
            get
            {
                string message = ErrorCodePrefix + "-" + _errorCode;
                // For example, prefix RUNTIME, code "000001$NAME" and parameters {5, "x"} give
                // "RUNTIME-000001$NAME: 5, x". With no parameters, the colon and the list are left
                // out.
                return _parameters.Length == 0 ? message : message + ": " + string.Join(", ", _parameters);
            }
        }

        /// <summary>
        /// 取出反射调用包装的原始异常。
        /// </summary>
        public static Exception GetNativeException(Exception exception)
        {
            // Loops so that nested TargetInvocationExceptions are all unwrapped. A wrapper with no
            // inner exception is returned as it is.
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }
    }
}
