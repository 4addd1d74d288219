/*
 * Sets up the dynamic assembly named VALRELIO.Dynamic.EntityWrapper and hands the base class an
 * EntityWrapperTypeGenerator through GetTypeGenerator.
 */
using System.Reflection.Emit;
using VALRELIO.Runtime.Core.Emit;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Biz.Scripts.Wrappers.Emit
{
	class EntityWrapperAssemblyGenerator : DynamicAssemblyGenerator
	{
		internal const string DynamicAssemblyName = "VALRELIO.Dynamic.EntityWrapper";

		/// <summary>
		/// The cast holds only while the base class's generator is the one that GetTypeGenerator
		/// returned.
		/// </summary>
		protected EntityWrapperTypeGenerator TypeGenerator
		{
			get
			{
				return (EntityWrapperTypeGenerator)base.TypeGenerator;
			}
		}

		public EntityWrapperAssemblyGenerator()
			: base(DynamicAssemblyName)
		{
		}


		protected override DynamicTypeGenerator GetTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder)
		{
			return new EntityWrapperTypeGenerator(asmBuilder, modBuilder);
		}
	}
}
