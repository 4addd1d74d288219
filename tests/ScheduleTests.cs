/*
 * Tests for scheduled tasks run through ScheduleManager on the scheduler the test runtime starts:
 * creating, pausing, continuing, updating and deleting tasks, the trigger kinds and the cron
 * expressions built from them, task templates, and task assemblies compiled at run time. The
 * static constructor registers the test.record and test.slow templates, and every task is created
 * through NewTask with its own Key argument. The task classes at the end store what they see by
 * that key in static stores filled on scheduler threads, so a test reads back only its own runs.
 * WaitFor polls with a time bound until a condition holds.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.CSharp;
using Quartz;
using Quartz.Impl;
using Quartz.Listener;
using Quartz.Spi;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Schedule;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.Schedule;
using VALRELIO.Runtime.Schedule.Data;
using VALRELIO.Runtime.Schedule.Quartz;
using VALRELIO.Runtime.Schedule.Quartz.Cron;
using VALRELIO.Runtime.Schedule.Triggers;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// Scheduled tasks on the scheduler that the test runtime starts (ScheduleListener). Triggers fire one
    /// or two seconds out and every wait is bounded.
    /// </summary>
    public class ScheduleTests
    {
        static ScheduleTests()
        {
            // The static constructor needs the runtime, and with it the scheduler, in place before
            // it registers templates.
            Assert.NotNull(TestRuntime.Config);
            Register("test.record", typeof(RecordingTask), false);
            Register("test.slow", typeof(SlowTask), false);
        }

        private static void Register(string name, Type type, bool isSystem)
        {
            // Registering a name that already exists throws, so looking it up first makes repeated
            // registration of the same template harmless.
            if (ScheduleManager.GetTaskTemplate(name) == null)
            {
                // The type is given by full name and assembly name with no assembly id, its name
                // serves as alias, and the template is created enabled.
                ScheduleManager.RegisterTaskTemplate(name, type.FullName, type.Assembly.GetName().Name, null, type.Name, null, isSystem, true);
            }
        }

        /// <summary>
        /// The task is named "task " + key and its Args carry Key, by which the recording tasks
        /// file each run; with deleteOnFinished true a one-shot task ends in Delete status, with
        /// false in Complete.
        /// </summary>
        private static TaskInfo NewTask(string template, TriggerInfo trigger, string key, bool parallel = true, bool deleteOnFinished = true)
        {
            TaskInfo task = TaskInfo.CreateTaskInfo("task " + key, template, false, deleteOnFinished, trigger);
            task.IsParallel = parallel;
            task.Args = new Hashtable { { "Key", key } };
            return task;
        }

        /// <summary>
        /// Starts the periodic trigger on the date and at the time of day of t.
        /// </summary>
        private static PeriodicTriggerInfo At(PeriodicTriggerInfo trigger, DateTime t)
        {
            trigger.StartTime = t;
            trigger.StartTimeOfDay = new TimeOfDayInfo(t.Hour, t.Minute, t.Second);
            return trigger;
        }

        /// <summary>
        /// Short form for the day, weekday, month and year sets the trigger factories take.
        /// </summary>
        private static HashSet<T> Set<T>(params T[] values)
        {
            return new HashSet<T>(values);
        }

        /// <summary>
        /// Polls every 100 ms and returns false once the given seconds pass without the condition
        /// holding, so a test fails instead of hanging.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Reads the task's stored state again each time; it is null once the task is deleted for
        /// good.
        /// </summary>
        private static TaskInfo Info(TaskInfo task)
        {
            return ScheduleManager.GetTaskInfo(task.TaskId);
        }

        /// <summary>
        /// Compiles the source into a task assembly of that name and returns its bytes.
        /// </summary>
        private static byte[] CompileTask(string name, string source)
        {
            // Each compile gets a fresh temporary folder, and the folder is deleted once the bytes
            // are read, so the test goes on with only the raw assembly.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // References System and the assembly that defines ITask, which the compiled task
            // implements.
            var options = new CompilerParameters(new[] { "System.dll", typeof(ITask).Assembly.Location }, Path.Combine(folder, name + ".dll"));
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            // A compile error fails the test here rather than later in the resolver.
            Assert.Empty(compiled.Errors);
            byte[] raw = File.ReadAllBytes(options.OutputAssembly);
            Directory.Delete(folder, true);
            return raw;
        }

        [Fact]
        public void ScheduleListenerRestartsAndStopsTheScheduler()
        {
            var listener = new ScheduleListener();
            var args = new RuntimeEventArgs(TestRuntime.Config);
            // The test expects one more row in QRTZ_SCHEDULER_STATE after a refresh than before
            // it.
            Func<long> instances = () => (long)TestRuntime.Scalar("SELECT COUNT(*) FROM QRTZ_SCHEDULER_STATE");
            long before = instances();
            listener.OnRefresh(args);
            Assert.True(WaitFor(() => instances() == before + 1));

            // After OnStop there is no provider, and CreateTask then stores nothing instead of
            // throwing.
            listener.OnStop(args);
            Assert.Null(ScheduleManager.Provider);
            TaskInfo task = NewTask("test.record", TriggerInfo.AtTime(DateTime.Now.AddHours(1)), "stopped");
            ScheduleManager.CreateTask(task);
            Assert.Null(Info(task));

            // Once started again, the same task can be created; it is Idle and has one job row
            // named by its task id.
            listener.OnStart(args);
            ScheduleManager.CreateTask(task);
            Assert.Equal(TaskStatus.Idle, Info(task).TaskStatus);
            Assert.Equal(1L, TestRuntime.Scalar("SELECT COUNT(*) FROM QRTZ_JOB_DETAILS WHERE JOB_NAME = '" + task.TaskId + "'"));
            ScheduleManager.DeleteTask(task.TaskId, true);
        }

        [Fact]
        public void SimpleTaskRunsWithItsArgumentsAndPausesContinuesAndIsDeleted()
        {
            // Fires every second with Count 3 added to the Key argument.
            TaskInfo task = NewTask("test.record", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "simple");
            task.Args["Count"] = 3;
            ScheduleManager.CreateTask(task);

            Assert.True(WaitFor(() => Info(task).SuccessExecuteNumber > 0));
            Hashtable args = RecordingTask.Runs("simple").First();
            // The run sees exactly the arguments given at creation: Count and Key.
            Assert.Equal(new[] { "Count", "Key" }, args.Keys.Cast<string>().OrderBy(k => k));
            Assert.Equal(3, args["Count"]);
            var details = ScheduleManager.GetTaskDetailList(task.TaskId, 0, 10);
            Assert.True(details.TotalCount > 0);
            // The first execution detail records success and the host name of the machine that ran
            // it.
            Assert.Equal(TaskExecuteStatus.Success, details.Entities[0].Status);
            Assert.Equal(Dns.GetHostName(), details.Entities[0].HostName);

            // While paused, no run is recorded for 1.5 seconds, longer than one period, and the
            // status stays Pause.
            ScheduleManager.PauseTask(task.TaskId);
            Assert.Equal(TaskStatus.Pause, Info(task).TaskStatus);
            int runs = RecordingTask.Runs("simple").Count;
            Thread.Sleep(1500);
            Assert.Equal(runs, RecordingTask.Runs("simple").Count);
            Assert.Equal(TaskStatus.Pause, Info(task).TaskStatus);

            ScheduleManager.ContinueTask(task.TaskId);
            Assert.True(WaitFor(() => RecordingTask.Runs("simple").Count > runs));

            // False only marks the task Delete and leaves it readable; true then removes it, so
            // Info returns null.
            ScheduleManager.DeleteTask(task.TaskId, false);
            Assert.Equal(TaskStatus.Delete, Info(task).TaskStatus);
            ScheduleManager.DeleteTask(task.TaskId, true);
            Assert.Null(Info(task));
        }

        [Fact]
        public void UpdatedTaskRunsOnItsNewTriggerAndIsDeletedWhenFinished()
        {
            TaskInfo task = NewTask("test.record", TriggerInfo.AtTime(DateTime.Now.AddHours(1)), "update");
            ScheduleManager.CreateTask(task);
            // The trigger an hour away gives a next fire time more than 59 minutes out.
            Assert.True(Info(task).NextFireTime > DateTime.Now.AddMinutes(59));

            // The update object carries the same task id with a new name, template, arguments and
            // a trigger one second away; afterwards the stored task has the new name and fires
            // within two seconds.
            TaskInfo update = TaskInfo.CreateTaskInfoForUpdate(task.TaskId);
            update.TaskName = "updated";
            update.TaskTemplateName = "test.record";
            update.Args = new Hashtable { { "Key", "update" } };
            update.TriggerInfo = TriggerInfo.AtTime(DateTime.Now.AddSeconds(1));
            ScheduleManager.UpdateTask(update);
            Assert.Equal("updated", Info(task).TaskName);
            Assert.True(Info(task).NextFireTime < DateTime.Now.AddSeconds(2));

            // DeleteOnFinished is true, so after its one run the task moves to Delete status with
            // one run counted; deleting it for good also removes its execution details.
            Assert.True(WaitFor(() => Info(task).TaskStatus == TaskStatus.Delete));
            Assert.Equal(1, RecordingTask.Runs("update").Count);
            Assert.Equal(1, Info(task).TotalExecuteNumber);
            ScheduleManager.DeleteTask(task.TaskId, true);
            Assert.Null(Info(task));
            Assert.Equal(0, ScheduleManager.GetTaskDetailList(task.TaskId, 0, 10).TotalCount);
        }

        [Fact]
        public void TaskRunsOnEachCalendarTriggerKind()
        {
            // All four fire at t, two seconds away: a one-shot task kept after it finishes, a
            // monthly trigger on t's day, a weekly one on t's weekday, and one on t's weekday
            // every second week.
            DateTime t = DateTime.Now.AddSeconds(2);
            var at = NewTask("test.record", TriggerInfo.AtTime(t), "at", deleteOnFinished: false);
            var month = NewTask("test.record", At(TriggerInfo.PeriodFromDayMonth(Set(t.Day), null), t), "month");
            var week = NewTask("test.record", At(TriggerInfo.PeriodFromWeekly(Set(t.DayOfWeek)), t), "week");
            var jump = NewTask("test.record", At(TriggerInfo.JumpWeek(Set(t.DayOfWeek), 2), t), "jump");
            var tasks = new[] { at, month, week, jump };
            Array.ForEach(tasks, ScheduleManager.CreateTask);
            // Fire times are whole seconds, so t is truncated; for example 10:00:05.700 becomes
            // 10:00:05.
            DateTime second = t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
            Assert.Equal(new[] { second, second, second }, new[] { month, week, jump }.Select(x => Info(x).NextFireTime));

            Assert.True(WaitFor(() => tasks.All(x => Info(x).SuccessExecuteNumber == 1)));
            // With deleteOnFinished false, the one-shot task ends as Complete.
            Assert.True(WaitFor(() => Info(at).TaskStatus == TaskStatus.Complete));
            // After the first run, the weekly trigger's next time is one week on and the jump
            // trigger's two weeks on.
            Assert.Equal(second.AddDays(7), Info(week).NextFireTime);
            Assert.Equal(second.AddDays(14), Info(jump).NextFireTime);
            Array.ForEach(new[] { month, week, jump }, x => ScheduleManager.DeleteTask(x.TaskId, true));
        }

        [Fact]
        public void ParallelTaskOverlapsItselfAndNonParallelTaskDoesNot()
        {
            // SlowTask runs 1.5 seconds on a one-second period, so runs of the same task would
            // overlap if allowed.
            TaskInfo parallel = NewTask("test.slow", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "parallel");
            TaskInfo serial = NewTask("test.slow", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "serial", parallel: false);
            ScheduleManager.CreateTask(parallel);
            ScheduleManager.CreateTask(serial);

            // The parallel task must reach two runs at once; the serial one must run, but never
            // more than one at a time.
            Assert.True(WaitFor(() => SlowTask.MaxRunning("parallel") > 1 && SlowTask.MaxRunning("serial") > 0));
            Assert.Equal(1, SlowTask.MaxRunning("serial"));
            ScheduleManager.DeleteTask(parallel.TaskId, true);
            ScheduleManager.DeleteTask(serial.TaskId, true);
        }

        [Fact]
        public void LockedTemplateKeepsItsTypeWhenTheTemplateChanges()
        {
            // A template of its own, so changing it leaves test.record untouched.
            Register("test.locked", typeof(RecordingTask), false);
            DateTime t = DateTime.Now.AddSeconds(2);
            TaskInfo locked = NewTask("test.locked", TriggerInfo.AtTime(t), "locked");
            locked.LockedTaskTemplate = true;
            TaskInfo unlocked = NewTask("test.locked", TriggerInfo.AtTime(t), "unlocked");
            ScheduleManager.CreateTask(locked);
            ScheduleManager.CreateTask(unlocked);
            // The template is pointed at a type that does not exist; the test expects the locked
            // task still to run RecordingTask and the unlocked one to take up the new type.
            ScheduleManager.UpdateTaskTemplate("test.locked", "No.Such.Task", "Backend.Tests", null, "None", null);

            Assert.True(WaitFor(() => Info(locked).TaskStatus == TaskStatus.Delete && Info(unlocked).TaskStatus == TaskStatus.Delete));
            Assert.Equal(1, RecordingTask.Runs("locked").Count);
            // The unlocked task ran once without success, and its only detail records a failure
            // whose remark names the missing type.
            Assert.Equal(new[] { 1, 0 }, new[] { Info(unlocked).TotalExecuteNumber, Info(unlocked).SuccessExecuteNumber });
            TaskDetailInfo failed = ScheduleManager.GetTaskDetailList(unlocked.TaskId, 0, 10).Entities.Single();
            Assert.Equal(TaskExecuteStatus.Failture, failed.Status);
            Assert.Contains("No.Such.Task", failed.Remark);
            ScheduleManager.DeleteTask(locked.TaskId, true);
            ScheduleManager.DeleteTask(unlocked.TaskId, true);
        }

        [Fact]
        public void TaskListFiltersAndPages()
        {
            // A system template, so c is the only system task.
            Register("test.list.system", typeof(RecordingTask), true);
            DateTime t = DateTime.Now.AddDays(1);
            TaskInfo a = NewTask("test.record", TriggerInfo.AtTime(t), "list.a");
            TaskInfo b = NewTask("test.record", TriggerInfo.AtTime(t.AddHours(1)), "list.b", parallel: false);
            TaskInfo c = NewTask("test.list.system", TriggerInfo.AtTime(t.AddHours(2)), "list.c");
            var tasks = new[] { a, b, c };
            Array.ForEach(tasks, ScheduleManager.CreateTask);
            // Always adds the name filter "list." so only this test's tasks match, checks
            // TotalCount against the entities of a first page of ten, and returns the ids of the
            // page asked for.
            Func<Hashtable, int, int, string[]> find = (filter, page, size) =>
            {
                filter[QueryParameters.TaskName] = "list.";
                var list = ScheduleManager.GetTaskInfoList(filter, page, size);
                Assert.Equal(list.TotalCount, ScheduleManager.GetTaskInfoList(filter, 0, 10).Entities.Count);
                return list.Entities.Select(x => x.TaskId).ToArray();
            };

            // Pages 0 and 1 of size 2 hold two tasks and then the remaining one, and together give
            // all three.
            string[] first = find(new Hashtable(), 0, 2), second = find(new Hashtable(), 1, 2);
            Assert.Equal(2, first.Length);
            Assert.Equal(tasks.Select(x => x.TaskId).OrderBy(x => x), first.Concat(second).OrderBy(x => x));
            Assert.Equal(new[] { b.TaskId }, find(new Hashtable { { QueryParameters.IsParallel, false } }, 0, 10));
            Assert.Equal(new[] { c.TaskId }, find(new Hashtable { { QueryParameters.IsSystem, true } }, 0, 10));
            Assert.Equal(new[] { c.TaskId }, find(new Hashtable { { QueryParameters.TaskTemplateName, "test.list.system" } }, 0, 10));
            // Next fire times are t, t + 1 h and t + 2 h, so the window from t + 30 min to t + 90
            // min holds only b.
            Assert.Equal(new[] { b.TaskId }, find(new Hashtable { { QueryParameters.NextFireTimeStart, t.AddMinutes(30) },
                { QueryParameters.NextFireTimeEnd, t.AddMinutes(90) } }, 0, 10));
            // None fires before tomorrow, so all three are Idle.
            Assert.Equal(3, find(new Hashtable { { QueryParameters.TaskStatus, TaskStatus.Idle } }, 0, 10).Length);

            // A task read from the list keeps its arguments and its at-time trigger with the exact
            // time.
            TaskInfo read = ScheduleManager.GetTaskInfoList(new Hashtable { { QueryParameters.TaskName, "list.a" } }, 0, 10).Entities.Single();
            Assert.Equal("list.a", read.Args["Key"]);
            Assert.Equal(t, ((AtTimeTriggerInfo)read.TriggerInfo).DateTime);
            Array.ForEach(tasks, x => ScheduleManager.DeleteTask(x.TaskId, true));
        }

        [Fact]
        public void TemplatesAreRegisteredOnceUpdatedAndListed()
        {
            var parameters = new List<ParamInfo> { new ParamInfo { ParamName = "Count", TypeCode = ParameterTypeCode.Integer } };
            ScheduleManager.RegisterTaskTemplate("test.tpl", typeof(RecordingTask).FullName, "Backend.Tests", null, "Record", parameters, false, true);
            ScheduleManager.RegisterTaskTemplate("test.tpl.system", typeof(RecordingTask).FullName, "Backend.Tests", null, "Record", null, true, true);
            // Registering test.tpl again with other data throws error code 00008 and keeps the
            // first registration, which is read back next.
            var error = Assert.Throws<VALRELIORuntimeException>(() =>
                ScheduleManager.RegisterTaskTemplate("test.tpl", "Other", "Other", null, "Other", null, false, true));
            Assert.Equal("00008", error.ErrorCode);

            ScheduleTaskTemplate template = ScheduleManager.GetTaskTemplate("test.tpl");
            Assert.Equal(typeof(RecordingTask).FullName, template.FullTypeName);
            Assert.Equal(ParameterTypeCode.Integer, template.ParamInfoList.Single().TypeCode);
            Assert.True(template.IsEnabled);
            // False leaves system templates out and true includes them.
            Func<bool, string[]> names = all => ScheduleManager.GetTaskTemplateList(all).Select(x => x.TaskTemplateName).ToArray();
            Assert.Contains("test.tpl", names(false));
            Assert.DoesNotContain("test.tpl.system", names(false));
            Assert.Contains("test.tpl.system", names(true));

            // The type, assembly id, alias and parameters are all replaced, and an empty list
            // clears the parameters.
            ScheduleManager.UpdateTaskTemplate("test.tpl", typeof(SlowTask).FullName, "Backend.Tests", "a1", "Slow", new List<ParamInfo>());
            template = ScheduleManager.GetTaskTemplate("test.tpl");
            Assert.Equal(new[] { typeof(SlowTask).FullName, "a1", "Slow" }, new[] { template.FullTypeName, template.AssemblyId, template.TypeAlias });
            Assert.Empty(template.ParamInfoList);

            // A disabled template is left out even of the list that includes system templates.
            ScheduleManager.UpdateTaskTemplate("test.tpl", false);
            Assert.False(ScheduleManager.GetTaskTemplate("test.tpl").IsEnabled);
            Assert.DoesNotContain("test.tpl", names(true));
        }

        [Fact]
        public void StoredTaskAssemblyIsResolvedSavedAndRunThroughTaskFactory()
        {
            // The plugin task writes its Text argument to AppDomain data under plugin.echo so the
            // test can see that it ran; its attributes give the alias Echo, the template name
            // plugin.echo and the parameter Text.
            byte[] raw = CompileTask("TaskPlugin",
                "[VALRELIO.Runtime.Schedule.ScheduleTaskDescription(\"Echo\", \"plugin.echo\"), VALRELIO.Runtime.Schedule.ScheduleTaskParameter(\"Text\")]\n" +
                "public class EchoTask : VALRELIO.Runtime.Schedule.ITask {\n" +
                "  public void Execute(System.Collections.Hashtable args) { System.AppDomain.CurrentDomain.SetData(\"plugin.echo\", args[\"Text\"]); }\n}");

            string assemblyId, assemblyName;
            // ResolveAssembly reads the templates from the raw bytes and gives the assembly's id
            // and name, and it must do so without loading the plugin into the current domain.
            ScheduleTaskTemplate template = ScheduleTaskTypeResolver.ResolveAssembly(raw, out assemblyId, out assemblyName).Single();
            Assert.Equal(new[] { "plugin.echo", "Echo", "EchoTask", "TaskPlugin", assemblyId },
                new[] { template.TaskTemplateName, template.TypeAlias, template.FullTypeName, template.AssemblyName, template.AssemblyId });
            Assert.Equal("Text", template.ParamInfoList.Single().ParamName);
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), x => x.GetName().Name == "TaskPlugin");

            // The stored assembly reads back byte for byte, with the Base64 MD5 hash of the bytes.
            ScheduleTaskTypeResolver.SaveAssembly(assemblyId, assemblyName, raw);
            ScheduleTaskAssembly stored = ScheduleTaskTypeResolver.GetAssembly(assemblyId);
            Assert.Equal(raw, stored.RawAssembly);
            Assert.Equal(Convert.ToBase64String(MD5.Create().ComputeHash(raw)), stored.MD5);
            // Once a template is registered from the resolved data, TaskFactory creates the task
            // by template name and runs it.
            ScheduleManager.RegisterTaskTemplate(template.TaskTemplateName, template.FullTypeName, template.AssemblyName,
                template.AssemblyId, template.TypeAlias, template.ParamInfoList, false, true);
            TaskFactory.CreateTask("plugin.echo").Execute(new Hashtable { { "Text", "hello" } });
            Assert.Equal("hello", AppDomain.CurrentDomain.GetData("plugin.echo"));

            ScheduleTaskTypeResolver.DeleteAssembly(assemblyId);
            Assert.Null(ScheduleTaskTypeResolver.GetAssembly(assemblyId));
        }

        [Fact]
        public void TaskWithoutAliasOrTemplateNameIsRefusedWithItsErrorCode()
        {
            // Compiles a task whose description has the given alias and template name and returns
            // the error code ResolveAssembly throws; an empty alias and an empty name each have
            // their own code.
            Func<string, string, string> resolve = (alias, name) =>
            {
                byte[] raw = CompileTask("Unnamed", "[VALRELIO.Runtime.Schedule.ScheduleTaskDescription(\"" + alias + "\", \"" + name + "\")]\n" +
                    "public class UnnamedTask : VALRELIO.Runtime.Schedule.ITask { public void Execute(System.Collections.Hashtable args) {} }");
                string assemblyId, assemblyName;
                return Assert.Throws<VALRELIORuntimeException>(() => ScheduleTaskTypeResolver.ResolveAssembly(raw, out assemblyId, out assemblyName)).ErrorCode;
            };
            Assert.Equal("000011", resolve("", "plugin.unnamed"));
            Assert.Equal("000012", resolve("Unnamed", ""));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TaskPausedOrDeletedAsItsRunStartsKeepsThatStatus(bool deleteStillInTransaction)
        {
            // Both fire every second; the listener holds the first run of each between trigger
            // firing and run start, so the pause and the delete happen while those runs wait.
            TaskInfo paused = NewTask("test.record", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "start.paused");
            TaskInfo deleted = NewTask("test.record", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "start.deleted");
            var listener = new RunStartListener();
            // The listener matches the job name, which is the task id, as the job row check in
            // ScheduleListenerRestartsAndStopsTheScheduler shows.
            listener.TaskIds[paused.TaskId] = listener.TaskIds[deleted.TaskId] = true;
            // The test expects exactly one scheduler in this process.
            IScheduler scheduler = SchedulerRepository.Instance.LookupAll().Single();
            scheduler.ListenerManager.AddTriggerListener(listener);
            ScheduleManager.CreateTask(paused);
            ScheduleManager.CreateTask(deleted);

            // Both tasks must reach the listener before their status changes.
            Assert.True(listener.Fired.Wait(5000) && listener.Fired.Wait(5000));
            ScheduleManager.PauseTask(paused.TaskId);
            // The delete runs in a joined scope; with true the held runs are released before it
            // commits, with false only after.
            using (var tx = new DefaultTransactionScope(PropagationOption.Required))
            {
                ScheduleManager.DeleteTask(deleted.TaskId, false);
                if (deleteStillInTransaction)
                {
                    // The runs start while the delete is not committed yet.
                    listener.Go.Release(2);
                    Thread.Sleep(500);
                }
                tx.Complete();
            }
            if (!deleteStillInTransaction)
            {
                listener.Go.Release(2);
            }
            // Each task runs once, and that run must not overwrite the Pause or Delete status set
            // while it was held.
            Assert.True(WaitFor(() => Info(paused).TotalExecuteNumber == 1 && Info(deleted).TotalExecuteNumber == 1));
            // Removed before the status checks, so the shared scheduler loses the listener even if
            // they fail.
            scheduler.ListenerManager.RemoveTriggerListener(listener.Name);
            Assert.Equal(new[] { TaskStatus.Pause, TaskStatus.Delete }, new[] { Info(paused).TaskStatus, Info(deleted).TaskStatus });
            ScheduleManager.DeleteTask(paused.TaskId, true);
            ScheduleManager.DeleteTask(deleted.TaskId, true);
        }

        [Fact]
        public void StatefulTaskKeepsChangesToItsArgumentsAndStatelessTaskDoesNot()
        {
            Register("test.count", typeof(CountingTask), false);
            // The test expects the non-parallel task to keep the Count its last run set, so its
            // runs see 1 and then 2, and the parallel task to start each run from the stored
            // arguments, so its runs see 1 and 1.
            TaskInfo stateful = NewTask("test.count", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "stateful", parallel: false);
            TaskInfo stateless = NewTask("test.count", TriggerInfo.PeriodFromFixedTimSpan(TimeSpan.FromSeconds(1)), "stateless");
            ScheduleManager.CreateTask(stateful);
            ScheduleManager.CreateTask(stateless);

            Assert.True(WaitFor(() => RecordingTask.Runs("stateful").Count > 1 && RecordingTask.Runs("stateless").Count > 1));
            // Count values of a key's first two recorded runs.
            Func<string, int[]> counts = key => RecordingTask.Runs(key).Take(2).Select(args => (int)args["Count"]).ToArray();
            Assert.Equal(new[] { 1, 2 }, counts("stateful"));
            Assert.Equal(new[] { 1, 1 }, counts("stateless"));
            ScheduleManager.DeleteTask(stateful.TaskId, true);
            ScheduleManager.DeleteTask(stateless.TaskId, true);
        }

        [Fact]
        public void CronExpressionsForEachCalendarTriggerKind()
        {
            Func<PeriodicTriggerInfo, string[]> cron = trigger =>
            {
                // 09:30:00 becomes the seconds, minutes and hours fields of each expression.
                trigger.StartTimeOfDay = new TimeOfDayInfo(9, 30, 0);
                return new CronExpressionBuilder((ComplexTriggerInfo)trigger).ToCronExpressions().Select(e => e.CronExpressionString).ToArray();
            };
            // Day and month sets come out sorted: days 15,1 and months 7,1 become 1,15 and 1,7.
            Assert.Equal(new[] { "0 30 9 1,15 1,7 ? *" }, cron(TriggerInfo.PeriodFromDayMonth(Set(15, 1), Set(7, 1))));
            // Day -1 becomes L, the last day of the month, and takes an expression of its own
            // beside day 10; year 2030 fills the year field.
            Assert.Equal(new[] { "0 30 9 L * ? 2030", "0 30 9 10 * ? 2030" }, cron(TriggerInfo.PeriodFromDayMonthYear(Set(-1, 10), null, Set(2030))));
            // Weekdays are numbered from Sunday = 1, so Monday and Friday give 2,6.
            Assert.Equal(new[] { "0 30 9 ? * 2,6 *" }, cron(TriggerInfo.PeriodFromWeekly(Set(DayOfWeek.Friday, DayOfWeek.Monday))));
            // Week of month 1 gives 2#1, the first Monday, and -1 gives 2L, the last Monday.
            Assert.Equal(new[] { "0 30 9 ? * 2#1 *", "0 30 9 ? * 2L *" }, cron(TriggerInfo.PeriodFromWeekMonth(Set(DayOfWeek.Monday), Set(1, -1), null)));
            // A jump trigger gives a plain weekly expression; the skipping of weeks is not in the
            // cron string.
            Assert.Equal(new[] { "0 30 9 ? * 1,7 *" }, cron(TriggerInfo.JumpWeek(Set(DayOfWeek.Sunday, DayOfWeek.Saturday), 2)));
            // An empty weekday set is refused.
            Assert.Throws<ArgumentException>(() => cron(TriggerInfo.PeriodFromWeekly(Set<DayOfWeek>())));
        }

        [Fact]
        public void JumpTriggerFiresOnlyEveryNthWeekFromItsStart()
        {
            // Starts on Monday 7 January 2030 at 09:00, on Mondays and Wednesdays of every second
            // week.
            PeriodicTriggerInfo info = At(TriggerInfo.JumpWeek(Set(DayOfWeek.Monday, DayOfWeek.Wednesday), 2), new DateTime(2030, 1, 7, 9, 0, 0));
            var trigger = (IOperableTrigger)TriggerBuilderFactory.CreateTriggerBuilders("jump", info).Single().Build();
            var times = new List<DateTime>();
            // Steps the built trigger by hand without a scheduler, calling Triggered after each
            // fire time to get the next.
            DateTimeOffset? next = trigger.ComputeFirstFireTimeUtc(null);
            while (times.Count < 5)
            {
                times.Add(next.Value.LocalDateTime);
                trigger.Triggered(null);
                next = trigger.GetNextFireTimeUtc();
            }
            // Days 7 and 9 in the first week, 21 and 23 two weeks later, then day 35, which is 4
            // February.
            Assert.Equal(new[] { 7, 9, 21, 23, 35 }.Select(d => new DateTime(2030, 1, 1, 9, 0, 0).AddDays(d - 1)), times);
        }

        [Fact]
        public void AtTimeInThePastIsRefused()
        {
            // A one-shot time a minute in the past is refused with code 000013, and nothing is
            // stored.
            TaskInfo task = NewTask("test.record", TriggerInfo.AtTime(DateTime.Now.AddMinutes(-1)), "past");
            Assert.Equal("000013", Assert.Throws<VALRELIORuntimeException>(() => ScheduleManager.CreateTask(task)).ErrorCode);
            Assert.Null(Info(task));
        }

        [Fact]
        public void TriggerThatNeverFiresIsRefused()
        {
            // Starts tomorrow and ends tomorrow, but fires only on the day after, so it has no
            // fire time and is refused.
            DateTime tomorrow = DateTime.Today.AddDays(1);
            PeriodicTriggerInfo trigger = At(TriggerInfo.PeriodFromDayMonth(Set(tomorrow.AddDays(1).Day), null), tomorrow);
            trigger.EndTime = tomorrow;
            TaskInfo task = NewTask("test.record", trigger, "never");
            Assert.Equal("000001", Assert.Throws<VALRELIOBizException>(() => ScheduleManager.CreateTask(task)).ErrorCode);
            Assert.Null(Info(task));

            DateTime yesterday = DateTime.Today.AddDays(-1);
            // A weekly trigger on yesterday's weekday that started and ended yesterday is refused
            // the same way.
            trigger = At(TriggerInfo.PeriodFromWeekly(Set(yesterday.DayOfWeek)), yesterday.AddHours(9));
            trigger.EndTime = yesterday;
            task = NewTask("test.record", trigger, "ended");
            Assert.Equal("000001", Assert.Throws<VALRELIOBizException>(() => ScheduleManager.CreateTask(task)).ErrorCode);
        }

        [Fact]
        public void PeriodicTriggerKeepsTheSecondsOfItsTimeOfDay()
        {
            // The 20 seconds are kept, so the next fire time is exactly tomorrow at 09:30:20.
            DateTime t = DateTime.Today.AddDays(1).AddHours(9).AddMinutes(30).AddSeconds(20);
            TaskInfo task = NewTask("test.record", At(TriggerInfo.PeriodFromDaily(), t), "seconds");
            ScheduleManager.CreateTask(task);
            Assert.Equal(t, Info(task).NextFireTime);
            ScheduleManager.DeleteTask(task.TaskId, true);
        }

        [Fact]
        public void UnknownTemplateIsRefused()
        {
            TaskInfo task = NewTask("no.such.template", TriggerInfo.AtTime(DateTime.Now.AddHours(1)), "unknown");
            // A locked task on an unknown template is refused with 000010, and so is creating a
            // task from that template name.
            task.LockedTaskTemplate = true;
            Assert.Equal("000010", Assert.Throws<VALRELIORuntimeException>(() => ScheduleManager.CreateTask(task)).ErrorCode);
            Assert.Equal("000010", Assert.Throws<VALRELIORuntimeException>(() => TaskFactory.CreateTask("no.such.template")).ErrorCode);
        }
    }

    /// <summary>
    /// Keeps the arguments of each run by the run's "Key" argument.
    /// </summary>
    public class RecordingTask : ITask
    {
        /// <summary>
        /// Runs by key; every read and write takes the dictionary's lock, as tasks run on scheduler
        /// threads while the test reads.
        /// </summary>
        private static readonly Dictionary<string, List<Hashtable>> _runs = new Dictionary<string, List<Hashtable>>();

        public void Execute(Hashtable args)
        {
            lock (_runs)
            {
                // Runs takes the same lock again on this thread, which Monitor allows.
                Runs((string)args["Key"]).Add(args);
            }
        }

        public static List<Hashtable> Runs(string key)
        {
            lock (_runs)
            {
                List<Hashtable> runs;
                // A key not seen before gets a new empty list, so reading it never throws.
                return _runs.TryGetValue(key, out runs) ? runs : _runs[key] = new List<Hashtable>();
            }
        }
    }

    /// <summary>
    /// Adds one to its "Count" argument and then records its arguments as RecordingTask does.
    /// </summary>
    public class CountingTask : ITask
    {
        public void Execute(Hashtable args)
        {
            // A missing Count starts from 0, so the first run records 1; the change is made in the
            // args table itself, which is then recorded.
            args["Count"] = (int)(args["Count"] ?? 0) + 1;
            new RecordingTask().Execute(args);
        }
    }

    /// <summary>
    /// Holds up the first run of each task it is given between the firing of its trigger and the
    /// start of the run, until the test lets it go.
    /// </summary>
    public class RunStartListener : TriggerListenerSupport
    {
        /// <summary>
        /// Task ids still to be held; each is removed at its first firing, so later firings pass
        /// straight through.
        /// </summary>
        public readonly ConcurrentDictionary<string, bool> TaskIds = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Fired is released once for each held firing; Go is released by the test to let a held
        /// run start.
        /// </summary>
        public readonly SemaphoreSlim Fired = new SemaphoreSlim(0), Go = new SemaphoreSlim(0);

        public override string Name
        {
            get { return typeof(RunStartListener).FullName; }
        }

        public override System.Threading.Tasks.Task TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken)
        {
            bool held;
            if (TaskIds.TryRemove(trigger.JobKey.Name, out held))
            {
                Fired.Release();
                // The wait is capped at ten seconds so a failed test does not block the scheduler
                // thread for good.
                Go.Wait(10000);
            }
            return base.TriggerFired(trigger, context, cancellationToken);
        }
    }

    /// <summary>
    /// Runs for 1.5 seconds and keeps, by the "Key" argument, the most runs that were under way at once.
    /// </summary>
    public class SlowTask : ITask
    {
        /// <summary>
        /// Per key, [0] counts the runs now under way and [1] keeps the most seen at once.
        /// </summary>
        private static readonly Dictionary<string, int[]> _running = new Dictionary<string, int[]>();

        public void Execute(Hashtable args)
        {
            int[] counts;
            lock (_running)
            {
                string key = (string)args["Key"];
                if (!_running.TryGetValue(key, out counts))
                {
                    _running[key] = counts = new int[2];
                }
                // Raises the running count and keeps the maximum in one step under the lock; a
                // second overlapping run makes both 2.
                counts[1] = Math.Max(counts[1], ++counts[0]);
            }
            // The sleep is outside the lock, so runs with the same key can overlap.
            Thread.Sleep(1500);
            lock (_running)
            {
                counts[0]--;
            }
        }

        public static int MaxRunning(string key)
        {
            lock (_running)
            {
                int[] counts;
                // A key that never ran gives 0.
                return _running.TryGetValue(key, out counts) ? counts[1] : 0;
            }
        }
    }
}
