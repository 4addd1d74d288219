/*
 * Unwraps script wrapper objects to the entity or list they hold, and passes anything else,
 * including null, back unchanged.
 */
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Scripts.Wrappers
{
	public static class ScriptWrapperUtils
	{
		public static IEntity GetRawEntity(IEntity entity)
		{
			// Only one level is removed, so a wrapper around a wrapper gives back the inner
			// wrapper.
			if (entity is EntityWrapper)
			{
				return ((EntityWrapper)entity).Target;
			}

			return entity;
		}

		public static System.Collections.IList GetRawEntityList(System.Collections.IList list)
		{
			if (list is EntityListWrapper)
			{
				return ((EntityListWrapper)list).Target;
			}

			return list;
		}
	}
}
