/*
 * Maps one built-in metadata name to its facade interface and implementation, so the loader chain
 * can serve it like other business services. Both lookups return null instead of throwing when
 * nothing matches, logging a warning or error for a missing or mismatched implementation.
 */
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Common.Logging;
using System;
using System.Collections;

using System.Reflection;

namespace VALRELIO.Runtime.Biz.Service
{
	internal class PlatformBusinessClassLoader : BusinessClassLoader
	{
		private Hashtable _interfaceMap = new Hashtable();

		private Hashtable _serviceMap = new Hashtable();

		public PlatformBusinessClassLoader()
		{
			_interfaceMap.Add("VALRELIO.Runtime.Metadata.FrameworkBusinessService",  typeof(IFrameworkFacadeService));
			_serviceMap.Add("VALRELIO.Runtime.Metadata.FrameworkBusinessService", typeof(FrameworkFacadeService));
		}

		protected override Type GetServiceInterfaceTypeInternal(string metadataName)
		{
			return _interfaceMap[metadataName] as Type ;
		}

		protected override object GetServiceInternal(Type serviceInterfaceType)
		{
			// The interface's BusinessAttribute supplies the metadata name that finds the
			// implementation, which must implement that interface and have a public parameterless
			// constructor.
			BusinessAttribute attribute = Attribute.GetCustomAttribute(serviceInterfaceType, typeof(BusinessAttribute)) as BusinessAttribute;
			if (attribute == null)
			{
				return null ;
			}
			
			Type serviceType = _serviceMap[attribute.MetadataName] as Type ;
			if (serviceType == null)
			{
				logger.WriteTraceLog(LogLevel.Warn, string.Format("未找到元数据[{0}]对应的服务的实现类。", attribute.MetadataName));
				return null ;
			}
			if (!serviceInterfaceType.IsAssignableFrom(serviceType))
			{
				logger.WriteTraceLog(LogLevel.Error, string.Format("服务实现类[{0}]未实现接口:{1}。", serviceType.FullName,
                                                       serviceInterfaceType.FullName));
				return null;
			}

			return Activator.CreateInstance(serviceType);
			
		}
		
		private static IGTPLog logger = VALRELIOLogManager.GetLogger<PlatformBusinessClassLoader>();
	}
}
