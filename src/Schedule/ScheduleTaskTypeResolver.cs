/*
 * Inspects an uploaded task assembly and stores, fetches or deletes it through TaskDao.
 * ResolveAssembly creates a temporary AppDomain and creates RemoteScheduleTaskTypeLoader inside it
 * through remoting. The loader loads the raw bytes, finds ITask types that carry
 * ScheduleTaskDescriptionAttribute, and builds a ScheduleTaskTemplate for each one, with
 * parameters taken from ScheduleTaskParameterAttribute. Back in the host, the templates are
 * stamped with an id derived from the assembly's full name, and the domain is unloaded in finally.
 * SaveAssembly also stores a Base64 MD5 digest of the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using VALRELIO.Runtime.Schedule.Data;
using VALRELIO.Runtime.Common;
using System.Security.Cryptography;

namespace VALRELIO.Runtime.Schedule
{
    /**
     * Remoting to host assembly to avoid lock the assembly.
     */
    class RemoteScheduleTaskTypeLoader:MarshalByRefObject
    {
        /// <summary>
        /// This method must run before Templates is read, because it is what fills _templates;
        /// until then Templates returns null.
        /// </summary>
        public string ResolveTaskType(byte[] rawAssembly)
        {
            Assembly assmbly= Assembly.Load(rawAssembly);
            // Only types that RuntimeResolver's predicate accepts as assignable to ITask are
            // examined. Among those, types without the description attribute are skipped silently.
            Type[] taskTypes = RuntimeResolver.ResolveRuntimeTypes(assmbly, 
                RuntimeResolver.IsAssignableTo(RuntimeResolver.Predicate, typeof(ITask)));

            List<ScheduleTaskTemplate> taskTemplateList = new List<ScheduleTaskTemplate>();

            foreach (Type taskType in taskTypes)
            {
                ScheduleTaskDescriptionAttribute attr =
                     (ScheduleTaskDescriptionAttribute)Attribute.GetCustomAttribute(taskType, typeof(ScheduleTaskDescriptionAttribute));
                if (attr != null)
                {
                    // A single type with an empty alias or template name aborts the whole
                    // assembly, not just that type.
                    if (String.IsNullOrEmpty(attr.TypeAlias))
                    {
                        throw new VALRELIORuntimeException("000011");
                    }

                    if (String.IsNullOrEmpty(attr.TaskTemplateName))
                    {
                        throw new VALRELIORuntimeException("000012");
                    }

                    ScheduleTaskTemplate template = new ScheduleTaskTemplate(attr.TaskTemplateName)
                    {
                        TypeAlias = attr.TypeAlias,
                        FullTypeName = taskType.FullName,
                        AssemblyName = taskType.Assembly.GetName().Name,
                        IsSystem = false
                    };

                    ScheduleTaskParameterAttribute[] parameterAttrs =
                        (ScheduleTaskParameterAttribute[])Attribute.GetCustomAttributes(taskType, typeof(ScheduleTaskParameterAttribute));
                    // When a type has no parameter attributes, ParamInfoList is left as the
                    // template constructor set it.
                    if (parameterAttrs != null && parameterAttrs.Length > 0)
                    {
                        // Each attribute becomes one ParamInfo. TypeCode is String when the
                        // attribute never sets it.
                        template.ParamInfoList = parameterAttrs.Select(a=>new ParamInfo
                        {
                            ParamName = a.ParamName,
                            TypeCode = a.TypeCode,
                            Description = a.Description
                        }).ToList();
                    }
                    taskTemplateList.Add(template);
                }
            }
            _templates = taskTemplateList.ToArray();
            //Return full name rather than the type itself to avoid cross domain problems.
            return assmbly.FullName;
        }

        public ScheduleTaskTemplate[] Templates { get { return _templates; } }

        #region Privates
        private ScheduleTaskTemplate[] _templates = null;
        #endregion
    }


    /// <summary>
    /// Allows at most one per class. Having this attribute is what turns an ITask type into a
    /// template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ScheduleTaskDescriptionAttribute : Attribute
    {
        public string TypeAlias { get { return _typeAlias; } }

        public string TaskTemplateName { get { return _taskTemplateName; } }

        public ScheduleTaskDescriptionAttribute(string typeAlias, string taskTemplateName)
        {
            this._typeAlias = typeAlias;
            this._taskTemplateName = taskTemplateName;
        }

        #region Privates
        private string _typeAlias;
        private string _taskTemplateName;
        #endregion
    }

    /// <summary>
    /// May be repeated on a class, with one attribute per task parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ScheduleTaskParameterAttribute : Attribute
    {

        public ScheduleTaskParameterAttribute(string paramName)
        {
            this._paramName = paramName;
        }

        public string ParamName { get { return _paramName; } }

        public ParameterTypeCode TypeCode { get { return _typeCode; } set { _typeCode = value; } }

        public string Description { get { return _description; } set { _description = value; } }

        #region Privates
        private string _paramName;
        private string _description;
        private ParameterTypeCode _typeCode = ParameterTypeCode.String;
        #endregion
    }

    public static class ScheduleTaskTypeResolver
    {
        public static ScheduleTaskTemplate[] ResolveAssembly(byte[] rawAssembly,out string assemblyId,out string assemblyName)
        {
             AppDomain appDomain = null;
             try
             {
                    appDomain = CreateAppDomain();
                    Type loaderType = typeof(RemoteScheduleTaskTypeLoader);
                    RemoteScheduleTaskTypeLoader assemblyLoader = (RemoteScheduleTaskTypeLoader)appDomain.CreateInstanceAndUnwrap(
                        loaderType.Assembly.FullName, loaderType.FullName);
                    assemblyName = assemblyLoader.ResolveTaskType(rawAssembly);
                    //Task templates.
                    ScheduleTaskTemplate[] templates = assemblyLoader.Templates;
                    // The id is the decimal text of the full name's string hash, so within one
                    // process two uploads with the same assembly full name get the same id.
                    assemblyId = assemblyName.GetHashCode().ToString();
                    if (templates.Length > 0)
                    {
                        // The id is stamped on the host side, after the templates have come back
                        // from the loader.
                        foreach (var template in templates)
                        { template.AssemblyId = assemblyId; }
                    }
                    
                    return templates;
             }
             finally
             {
                 // Because this is in finally, the domain is also unloaded when loading or
                 // attribute checks throw, so a failed upload leaves no temporary domain behind.
                 if (appDomain != null)
                 { AppDomain.Unload(appDomain); }
             }
        }

        public static void SaveAssembly(string assemblyId, string assemblyName, byte[] rawAssembly)
        {
            byte[] hashBytes = MD5.Create().ComputeHash(rawAssembly);
            // The 16-byte MD5 digest becomes a 24-character Base64 string, which is stored
            // together with the raw bytes.
            string hashCode = Convert.ToBase64String(hashBytes);
            TaskDao.AddAssembly(assemblyId, assemblyName, rawAssembly, hashCode);
        }


        public static void DeleteAssembly(string assemblyId)
        {
            TaskDao.DeleteAssembly(assemblyId);
        }

        private static AppDomain CreateAppDomain()
        {
            // The new domain reuses the host's setup, with shadow copying turned off and
            // single-domain loader optimization, so assemblies are not shared across domains.
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.LoaderOptimization = LoaderOptimization.SingleDomain;
            setup.ShadowCopyFiles = "false";
            // A new GUID name gives each temporary domain a distinct name.
            return AppDomain.CreateDomain(Guid.NewGuid().ToString("N"), null, setup);
        }

        public static ScheduleTaskAssembly GetAssembly(string assemblyId)
        {
            return TaskDao.GetAssembly(assemblyId);
        }
    }
}
