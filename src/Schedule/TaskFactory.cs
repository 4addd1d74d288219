/*
 * Builds ITask instances for scheduled tasks. A template name is first looked up in an in-memory
 * table of registered types. Otherwise the stored template is fetched and its type is resolved by
 * assembly and type name; if that fails, the assembly bytes are read from storage and loaded. The
 * object is created through its public parameterless constructor and cast to ITask.
 */
using System;
using System.Collections;
using System.Reflection;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Schedule.Data;

namespace VALRELIO.Runtime.Schedule
{
    /// <summary>
    /// 定时任务创建工厂，根据定时任务指定的全限定类名/程序集创建定时任务实例
    /// </summary>
    internal class TaskFactory
    {
        public TaskFactory()
        {
        }

        private static IGTPLog logger = VALRELIOLogManager.GetLogger(typeof (TaskFactory));

        private static Hashtable _taskTypeMappings;

        static TaskFactory()
        {
            lockObj = new object();
            _taskTypeMappings = new Hashtable();
        }

        /// <summary>
        /// 根据任务类型创建任务
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public static ITask CreateTask(ScheduleTaskTemplate template)
        {
            //首先尝试用反射的方式构造
            Type taskType = RuntimeResolver.ResolveRuntimeType(template.AssemblyName,template.FullTypeName,false);
            if(taskType==null)
            {
                // Resolves again under the lock, so a thread that waited while another thread
                // loaded the assembly can skip the storage read if the type resolves by then. Only
                // one thread at a time loads raw assembly bytes here.
                lock(lockObj)
                {
                    taskType = RuntimeResolver.ResolveRuntimeType(template.AssemblyName, template.FullTypeName, false);
                    if(taskType==null)
                    {

                        //根据模版的Id查询出数据
                        ScheduleTaskAssembly assembly = TaskDao.GetAssembly(template.AssemblyId);
                        
                        if(assembly==null||assembly.RawAssembly==null)
                        {
                            logger.WriteTraceLog(LogLevel.Error, 
                                f=>f("未找到任务类型为:【{0}, {1}】的实现类",template.FullTypeName,template.AssemblyName));
                            RuntimeResolver.ThrowTypeLoadError(string.Format("未找到任务类型为:【{0}, {1}】的实现类", template.FullTypeName, template.AssemblyName));
                        }

                        Assembly taskAssembly = Assembly.Load(assembly.RawAssembly);
                        // throwOnError is true and ignoreCase is false, so a name that matches no
                        // type in the loaded assembly, even one differing only by case, throws
                        // TypeLoadException.
                        taskType = taskAssembly.GetType(template.FullTypeName, true, false);
                    }
                }
            }

            // Throws if the type has no public parameterless constructor or does not implement
            // ITask.
            return (ITask) Activator.CreateInstance(taskType);
        }

        /// <summary>
        /// 根据任务模板名称创建任务
        /// </summary>
        /// <param name="taskTemplateName"></param>
        /// <returns></returns>
        public static ITask CreateTask(string taskTemplateName)
        {
            Type type = (Type) _taskTypeMappings[taskTemplateName];
            if(type==null)
            {
                ScheduleTaskTemplate template = TaskDao.GetTaskTemplate(taskTemplateName);
                if(template==null)
                {
                    // Error 000010 when neither the in-memory table nor storage knows the name.
                    throw new VALRELIORuntimeException("000010", taskTemplateName);
                }

                return CreateTask(template);
            }

            return (ITask) Activator.CreateInstance(type);
        }

        private static object lockObj;

        internal static void RegisterTaskType(string taskTemplateName, Type taskType)
        {
            lock (typeof (TaskFactory))
            {
                _taskTypeMappings[taskTemplateName] = taskType;
            }
        }
    }
}
