/*
 * Saves the current session and request contexts and creates a new request context for the given
 * user id and code. On Dispose it restores both saved contexts, and it does so only once.
 */
using System;
using VALRELIO.Runtime.Common.Context;

namespace VALRELIO.Runtime.Biz
{
	/// <summary>
	/// 模拟用户行为（用于定时器等）
	/// </summary>
	public class ImpersonationUserScope : IDisposable
	{
		bool _disposed = false;
		SessionContext _preSession;
		RequestContext _preRequest;

		public ImpersonationUserScope(long userId, string userCode)
		{
			_preSession = DataContextManager.SessionContext;
			_preRequest = DataContextManager.RequestContext;

			var ctx = DataContextManager.CreateNewRequestContext(userId, userCode);
			if (_preRequest != null)
			{
				// The new context keeps the caller's request id when one exists.
				ctx.RequestId = _preRequest.RequestId;
			}
		}

		#region IDisposable 成员

		public void Dispose()
		{
			if (!_disposed)
			{
				DataContextManager.SessionContext = _preSession;
				DataContextManager.RequestContext = _preRequest;
				_disposed = true;
			}
		}

		#endregion
	}
}
