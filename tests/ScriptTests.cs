/*
 * Runs scripts through the default script engine against entities, wrapped lists and the function
 * library, and drives plain and tree data imports, checking the stored rows through the entity
 * services. Each test gets a fresh instance whose constructor empties T_ORDER and T_REGION, so
 * rows from one test never reach another. Run builds a context from name/value pairs and evaluates
 * one script in it, NewOrder builds an unsaved order, and ImportTree imports regions and renders
 * the stored tree as text. The listener test stops and then restarts the engine that the other
 * script tests rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Biz;
using VALRELIO.Runtime.Biz.DataImport;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Scripts;
using VALRELIO.Runtime.Biz.Scripts.Wrappers;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Scripts;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class ScriptTests
    {
        public ScriptTests()
        {
            Assert.NotNull(TestRuntime.Config);
            // xUnit builds a new instance for every test, so this cleanup runs before each one.
            TestRuntime.Execute("DELETE FROM T_ORDER; DELETE FROM T_REGION");
        }

        /// <summary>
        /// Arguments alternate name, value, name, value, so ("order", order) binds one parameter
        /// called order.
        /// </summary>
        private static object Run(string script, params object[] nameValues)
        {
            var context = ScriptEngineManager.Manager.CreateContext();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                context.SetParameter((string)nameValues[i], nameValues[i + 1]);
            }
            return ScriptEngineManager.Manager.GetDefaultEngine().Run(context, script);
        }

        private static Order NewOrder(string code, decimal amount)
        {
            var order = new Order();
            order["Code"] = code;
            order["Amount"] = amount;
            order["Created"] = new DateTime(2024, 5, 1, 9, 0, 0);
            return order;
        }

        [Fact]
        public void ScriptsCallTheLibraryAndReadAndSetEntityProperties()
        {
            var order = NewOrder("a-1", 12.5m);

            // Amount 12.5 is over 10, so the true branch is taken and 'a-1' comes back as "A-1".
            Assert.Equal("A-1", Run("IIf(order.Amount > 10, Upper(order.Code), IfNull(null, 'none'))", "order", order));
            // Numbers come back from scripts as double, so the three-day gap compares against 3.0
            // rather than an int.
            Assert.Equal(3.0, Run("DaysBetween(order.Created, IncDay(order.Created, 3))", "order", order));
            Assert.Equal(5.0, Run("MonthOf(order.Created)", "order", order));
            // Round(0.004, 2) is 0, leaving 2 to the 10th, 1024.
            Assert.Equal(1024.0, Run("Power(2, 10) + Round(0.004, 2)"));
            Assert.Equal("壹拾贰元伍角整", Run("RMB(order.Amount)", "order", order));
            // Trim gives 'abc', and SubString from index 1 with length 1 gives 'b', so indexes
            // start at zero; toUpperCase shows script-language string methods still work on
            // library results.
            Assert.Equal("B", Run("SubString(Trim('  abc '), 1, 1).toUpperCase()"));

            // Assignments write through to the entity, and 12.5 * 2 is stored back as the decimal
            // 25m.
            Run("order.Amount = order.Amount * 2; order.Code = 'b-2'", "order", order);
            Assert.Equal(25m, order["Amount"]);
            Assert.Equal("b-2", order["Code"]);
        }

        [Fact]
        public void LibraryCountsForwardRoundsHalvesUpAndWritesExactAmounts()
        {
            var a = new DateTime(2024, 1, 31);
            var b = new DateTime(2024, 2, 1, 6, 0, 0);
            // From Jan 31 00:00 to Feb 1 06:00 is 30 hours, which is 1.25 days, and the month
            // boundary it crosses counts as one month.
            Assert.Equal(new object[] { 1.25, 30.0, 1.0 }, (object[])Run("[DaysBetween(a, b), HoursBetween(a, b), MonthsBetween(a, b)]", "a", a, "b", b));
            // 2.5 and 0.125 round half up to 3 and 0.13, while Trunc keeps 0.29 and 4.35 exactly
            // rather than dropping a binary-float cent.
            Assert.Equal(new object[] { 3.0, 0.13, 0.29, 4.35 }, (object[])Run("[Round(2.5, 0), Round(0.125, 2), Trunc(0.29, 2), Trunc(4.35, 2)]"));
            // The last three amounts check how zero groups in the hundred-million range are
            // written.
            Assert.Equal(new object[] { "贰角玖分", "壹拾玖元玖角玖分", "壹亿贰仟万元整", "壹亿零壹拾万元整", "壹亿元整" },
                (object[])Run("[RMB(0.29), RMB(19.99), RMB(120000000), RMB(100100000), RMB(100000000)]"));
        }

        [Fact]
        public void ScriptDatesAreLocalTime()
        {
            var order = NewOrder("d-1", 1m);
            order["Created"] = new DateTime(2024, 5, 1, 7, 30, 0);
            Assert.Equal(7.0, Run("HourOf(order.Created)", "order", order));
            Assert.Equal(1.0, Run("DayOf(order.Created)", "order", order));
            // January 31 plus one month is held to the last day of February 2024, February 29, and
            // the time of day is kept.
            Assert.Equal(new DateTime(2024, 2, 29, 7, 30, 0), Run("IncMonth(d, 1)", "d", new DateTime(2024, 1, 31, 7, 30, 0)));

            Run("order.Created = IncDay(order.Created, 1)", "order", order);
            var orders = ServiceFactory.GetService<IOrderService>();
            // A save and reload through the order service must still read 07:30, with no time-zone
            // shift.
            Assert.Equal(new DateTime(2024, 5, 2, 7, 30, 0), orders.GetEntity(orders.InsertEntity(order))["Created"]);
        }

        [Fact]
        public void WrappedListsFilterAndSumWithTheirItemsInScope()
        {
            var orders = new EntityListWrapper(new List<Order> { NewOrder("A", 5m), NewOrder("B", 15m), NewOrder("C", 25m) });

            // The filter string is evaluated per item with that item's properties in scope; A
            // fails Amount > 10 and C fails the Code test, leaving B.
            var filtered = (EntityListWrapper)Run("orders.$('Amount > 10 && Code != \"C\"')", "orders", orders);
            Assert.Equal(new[] { "B" }, filtered.Cast<object>().Select(o => ((Biz.Scripts.Wrappers.EntityWrapper)o)["Code"]));
            // 5 + 15 + 25 is 45, and Sum covers the whole list, not the filtered result.
            Assert.Equal(45.0, orders.Sum("Amount"));
        }

        [Fact]
        public void ServiceStartupListenerSetsTheEngineUpAndStopClearsIt()
        {
            var listener = new ServiceStartupListener();
            listener.OnStop(new RuntimeEventArgs(TestRuntime.Config));
            // Once the listener has stopped, any script run is expected to throw.
            Assert.ThrowsAny<Exception>(() => Run("IfNull(null, 1)"));

            listener.OnStart(new RuntimeEventArgs(TestRuntime.Config));
            Assert.Equal(1.0, Run("IfNull(null, 1)"));
            Assert.Single(ScriptFunctionInfoUtils.GetScriptFunctions("test", "Com.Braletor.Valrelio.TestEntity", "Key"));
            // filterEngine is only reachable in scripts after OnStart, and CurrentWeek returns a
            // partial filter that gets bound to a property later.
            var week = (PartialFilter)Run("filterEngine.CurrentWeek()");
            TestRuntime.Execute("INSERT INTO T_ORDER (ID, CODE, CREATED) VALUES (1, 'now', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')");
            TestRuntime.Execute("INSERT INTO T_ORDER (ID, CODE, CREATED) VALUES (2, 'old', '2000-01-01 00:00:00')");
            var orders = ServiceFactory.GetService<IOrderService>();
            // Bound to Created, the filter keeps the row stamped now and drops the row from 2000.
            Assert.Equal("now", orders.GetEntityList(new Criteria().SetFilter(week.ToFilter("Created"))).Single().GetString("Code"));
        }

        [Fact]
        public void DescribedFunctionsAreListedPerCatalogAsFilters()
        {
            var functions = ScriptFunctionInfoUtils.GetScriptFunctions("test", "Com.Braletor.Valrelio.TestEntity", "Key");
            var info = functions.First();
            // For catalog "test" on the test entity, GetChild is the only listed function.
            Assert.Equal(new[] { "GetChild" }, functions.Select(f => f.FunctionName));
            Assert.True(info.IsFilter);
            Assert.Equal(new[] { "deptIds" }, info.Parameters);
            // Another catalog name finds no functions for the same entity and key.
            Assert.Empty(ScriptFunctionInfoUtils.GetScriptFunctions("other", "Com.Braletor.Valrelio.TestEntity", "Key"));
        }

        [Fact]
        public void PlainImportConvertsMapsAndRunsColumnExpressions()
        {
            var config = new PlainDataImportConfig { EntityName = "VALRELIO.Runtime.Tests.Order" };
            // SrcExpr sees every source column of the row as a variable, including "kind", which
            // is not mapped itself.
            config.PropertyMappings.Add(new PropertyMapping { SrcColumn = "code", DestProperty = "Code", SrcExpr = "Upper(code) + '-' + kind" });
            config.PropertyMappings.Add(new PropertyMapping { SrcColumn = "amount", DestProperty = "Amount" });
            config.PropertyMappings.Add(new PropertyMapping { SrcColumn = "tags", DestProperty = "Tags" });
            var data = new DataToImport();
            data.Columns.AddRange(new[] { "code", "amount", "tags", "kind" });
            data.AddDataRow(new[] { "a", "1.5", "x,y", "k" });
            data.AddDataRow(new[] { "b", "2", "", "k" });

            DataImportFactory.CreateImporter(config).ImportData(data);

            var orders = ServiceFactory.GetService<IOrderService>().GetEntityList(new Criteria().AddSortsAsc("Code"));
            Assert.Equal(new[] { "A-k", "B-k" }, orders.Select(o => o.GetString("Code")));
            Assert.Equal(1.5m, orders[0]["Amount"]);
            // "x,y" is split on the comma into a StringList, and the empty cell in the second row
            // is stored as null.
            Assert.Equal(new[] { "x", "y" }, (StringList)orders[0]["Tags"]);
            Assert.Null(orders[1]["Tags"]);

            data.AddDataRow(new[] { "c", "many", "", "k" });
            // The third row's "many" cannot become a decimal, so the import throws.
            var error = Assert.Throws<VALRELIORuntimeException>(() => DataImportFactory.CreateImporter(config).ImportData(data));
            Assert.Equal("TYPE_CONVERSION_FAILURE", error.ErrorCode);
            // The parameters give the zero-based row index, the column, the raw value and the
            // target type.
            Assert.Equal(new object[] { 2, "amount", "many", typeof(decimal) }, error.Parameters);
            // Only the two rows from the first import remain, so the failed run also rolled back
            // its re-import of "a" and "b".
            Assert.Equal(2L, TestRuntime.Scalar("SELECT COUNT(*) FROM T_ORDER"));
        }

        /// <summary>
        /// Each row is "name:parent"; the result lists every stored region as FullCode=Name,
        /// ordered by FullCode.
        /// </summary>
        private static string ImportTree(FindParentStyle style, params string[] rows)
        {
            var config = new TreeDataImportConfig { EntityName = "VALRELIO.Runtime.Tests.Region", FindParentStyle = style, RelationshipColumn = "parent" };
            config.PropertyMappings.Add(new PropertyMapping { SrcColumn = "name", DestProperty = "Name" });
            var data = new DataToImport();
            data.Columns.AddRange(new[] { "name", "parent" });
            foreach (var row in rows)
            {
                data.AddDataRow(row.Split(':'));
            }
            DataImportFactory.CreateImporter(config).ImportData(data);
            var regions = ServiceFactory.GetService<IRegionService>().GetNodesByFilter(null);
            return string.Join(" ", regions.OrderBy(r => r.GetString("FullCode")).Select(r => r.GetString("FullCode") + "=" + r.GetString("Name")));
        }

        [Fact]
        public void TreeImportFindsParentsByFullCodeOrByLevel()
        {
            // With UseFullCode the parent cell holds the full code without separators, read in
            // four-digit segments, so "00010001" becomes 0001.0001 under 0001.
            Assert.Equal("0001=a 0001.0001=b 0001.0002=c 0002=d",
                ImportTree(FindParentStyle.UseFullCode, "a:0001", "b:00010001", "c:00010002", "d:0002"));
            TestRuntime.Execute("DELETE FROM T_REGION");
            Assert.Equal("0001=a 0001.0001=b 0001.0002=c 0002=d",
                ImportTree(FindParentStyle.UseParentRowNo, "a:1", "b:2", "c:2", "d:1"));
            TestRuntime.Execute("DELETE FROM T_REGION");
            // "a" asks for level 2 with no level-1 row before it and still lands at the root, "b"
            // goes under it, and "c" at level 1 becomes the second root.
            Assert.Equal("0001=a 0001.0001=b 0002=c", ImportTree(FindParentStyle.UseParentRowNo, "a:2", "b:3", "c:1"));
            // A parent cell that is not a number is expected to end in an InvalidCastException.
            Assert.Throws<InvalidCastException>(() => ImportTree(FindParentStyle.UseParentRowNo, "e:x"));
        }
    }
}
