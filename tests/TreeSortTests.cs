/*
 * Tests the tree service on regions, the tree operator used directly on areas with its own
 * splitter, the sort service on steps, adjacent-entity lookups on orders, and a named-SQL service.
 * The constructor starts the runtime, empties the region, step and order tables, and fetches the
 * region service that the Add and Row helpers share. Add builds nodes by code and parent, and Row
 * flattens each derived tree field into one string, so a single assert checks full code, full
 * name, level, order and leaf flag together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Biz;
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Biz.Service.Sort;
using VALRELIO.Runtime.Biz.Service.Tree;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    [Business("VALRELIO.Runtime.Tests.Region")]
    public class Region : BaseTree
    {
        public Region() : base(typeof(Region).FullName) { }
    }

    [Business("VALRELIO.Runtime.Tests.Region")]
    public interface IRegionService : ITreeService<Region> { }

    public class RegionService : TreeService<Region>, IRegionService
    {
        public RegionService() : base(typeof(Region).FullName) { }
    }

    /// <summary>
    /// Step has no metadata attribute of its own; the service interface below carries the business
    /// name.
    /// </summary>
    public class Step : SortEntity
    {
        public Step() : base(typeof(Step).FullName) { }
    }

    [Business("VALRELIO.Runtime.Tests.Step")]
    public interface IStepService : ISortService<long, Step> { }

    public class StepService : SortService<long, Step>, IStepService
    {
        public StepService() : base(typeof(Step).FullName) { }
    }

    public class TreeSortTests
    {
        private readonly IRegionService _regions;

        public TreeSortTests()
        {
            Assert.NotNull(TestRuntime.Config);
            TestRuntime.Execute("DELETE FROM T_REGION; DELETE FROM T_STEP; DELETE FROM T_ORDER");
            _regions = ServiceFactory.GetService<IRegionService>();
        }

        /// <summary>
        /// The name is the lowercase code, so FullName mirrors FullCode in lowercase; pid 0 makes a
        /// root.
        /// </summary>
        private long Add(string code, long pid = 0)
        {
            var region = new Region();
            region["Code"] = code;
            region["Name"] = code.ToLower();
            region["PID"] = pid;
            return _regions.InsertNode(region);
        }

        private string Row(long id)
        {
            var r = _regions.GetNodeById(id);
            // IsLeaf is cast to bool, so the service must return it as a boolean value.
            return string.Format("{0} {1} L{2} #{3} {4}", r["FullCode"], r["FullName"], r["Level"], r["OrderNo"], (bool)r["IsLeaf"] ? "leaf" : "node");
        }

        [Fact]
        public void InsertGivesCodesLevelsOrderAndLeafFlags()
        {
            long a = Add("A");
            long b = Add("B", a);
            long c = Add("C", a);
            long d = Add("D", b);

            // A has children, so it is a node; B and C are ordered 1 and 2 under A, and only B has
            // a child.
            Assert.Equal("A a L1 #1 node", Row(a));
            Assert.Equal("A.B a.b L2 #1 node", Row(b));
            Assert.Equal("A.C a.c L2 #2 leaf", Row(c));
            Assert.Equal("A.B.D a.b.d L3 #1 leaf", Row(d));
            Assert.Equal(new[] { b, c }, _regions.GetNodesByPid(a).Select(r => r.GetLong("ID")));
            Assert.Equal(d, _regions.GetNodeByFullCode("A.B.D").GetLong("ID"));
            // With -1 as the depth, all three descendants of A are returned.
            Assert.Equal(3, _regions.GetNodes("A", -1, null).Count);
            Assert.Equal(new[] { a }, _regions.GetNodesFromRoot(1, null).Select(r => r.GetLong("ID")));
            Assert.Equal(new[] { c }, _regions.GetNodesByFilter(Filter.Equal("Code", "C")).Select(r => r.GetLong("ID")));

            // The three refusals are a duplicate sibling code, a parent id that does not exist,
            // and a code containing the "." splitter.
            Assert.Throws<VALRELIOTreeOperatorException>(() => Add("B", a));
            Assert.Throws<VALRELIOTreeOperatorException>(() => Add("X", 999));
            Assert.Throws<VALRELIOTreeOperatorException>(() => Add("X.Y", a));
        }

        [Fact]
        public void MoveRewritesTheSubtreeAndRefusesItsOwnSubtree()
        {
            long a = Add("A");
            long b = Add("B", a);
            long d = Add("D", b);
            long e = Add("E");

            // With 0 as the third argument, B moves under E and D follows. A is left a leaf, while
            // E keeps order 2 among the roots and becomes a node.
            Assert.True(_regions.MoveNode(b, e, 0));
            Assert.Equal("E.B e.b L2 #1 node", Row(b));
            Assert.Equal("E.B.D e.b.d L3 #1 leaf", Row(d));
            Assert.Equal("A a L1 #1 leaf", Row(a));
            Assert.Equal("E e L1 #2 node", Row(e));

            // Moving E under its own descendant D is refused, and E is left unchanged.
            Assert.Throws<VALRELIOServiceException>(() => _regions.MoveNode(e, d, 0));
            Assert.Equal("E e L1 #2 node", Row(e));

            long f = Add("F", e);
            // Passing B as the third argument places F ahead of B under E.
            Assert.True(_regions.MoveNode(f, e, b));
            Assert.Equal(new[] { f, b }, _regions.GetNodesByPid(e).Select(r => r.GetLong("ID")));
        }

        [Fact]
        public void SaveAndUpdateCascadeCodesAndNamesAndDeleteTakesTheSubtree()
        {
            long a = Add("A");
            long b = Add("B", a);
            long d = Add("D", b);

            var node = _regions.GetNodeById(b);
            node["Code"] = "X";
            node["Name"] = "x";
            // Renaming B cascades into D's FullCode and FullName.
            _regions.SaveNode(node);
            Assert.Equal("A.X a.x L2 #1 node", Row(b));
            Assert.Equal("A.X.D a.x.d L3 #1 leaf", Row(d));

            node = _regions.GetNodeById(d);
            // Level is derived from the tree, so an update that changes it is refused.
            node["Level"] = 7;
            Assert.Throws<VALRELIOTreeOperatorException>(() => _regions.UpdateNode(node));

            // Deleting by full code also takes D, and A becomes a leaf again.
            _regions.DeleteNodeByFullCode("A.X");
            Assert.Null(_regions.GetNodeByFullCode("A.X.D"));
            Assert.Equal("A a L1 #1 leaf", Row(a));
        }

        [Fact]
        public void TreeRulesForSiblingCodesEventsMatchesSplitterAndLevelName()
        {
            long a = Add("A");
            long b = Add("B", a);
            Add("C", a);
            var events = new RecordingSubscriber();
            // The pattern catches only this entity's events whose names end in TreeQuery.
            EventEngine.Subscribe("tree-query", "VALRELIO.Runtime.Tests.Region@*TreeQuery", events);
#pragma warning disable 618
            // The call is marked obsolete, and the warning is suppressed only around it.
            _regions.QueryNodeByPid(a);
#pragma warning restore 618
            EventEngine.Unsubscribe("tree-query");
            // The single query raises two events, both carrying the method name.
            Assert.Equal(new[] { "QueryNodeByPid", "QueryNodeByPid" }, events.Received.Select(e => e.MethodName));

            var node = _regions.GetNodeById(b);
            node["Code"] = "B";
            // Saving a node with its own current code is allowed; taking sibling C's code is
            // refused by both SaveNode and UpdateNode.
            _regions.SaveNode(node);
            node["Code"] = "C";
            Assert.Throws<VALRELIOTreeOperatorException>(() => _regions.SaveNode(node));
            Assert.Throws<VALRELIOTreeOperatorException>(() => _regions.UpdateNode(node));

            TestRuntime.Execute("DELETE FROM T_REGION");
            // The operator is used without a service, and "/" replaces the default splitter.
            var areas = new TreeOperator("VALRELIO.Runtime.Tests.Area", "default") { Splitter = "/" };
            long AddArea(string code, long pid)
            {
                var area = new SimpleEntity("VALRELIO.Runtime.Tests.Area");
                area["Code"] = code;
                area["Name"] = code;
                area["PID"] = pid;
                return areas.InsertNode(area, null);
            }
            long x = AddArea("X", 0);
            long y = AddArea("Y", x);
            long z = AddArea("Z", 0);
            Assert.True(areas.MoveNode(y, z, 0, null));
            Assert.Equal("Z/Y", areas.GetTreeNode(y)["FullCode"]);
            Assert.Equal(new[] { y }, areas.QueryNodes("Z", 1, null).Cast<IBaseEntity>().Select(n => n.GetLong("ID")));
            // Ids are sorted because the node and its child may come back in any order.
            Assert.Equal(new[] { y, z }, areas.QueryNodeWithAllChild(Filter.Equal("Code", "Z")).Cast<IBaseEntity>().Select(n => n.GetLong("ID")).OrderBy(id => id));
            Assert.Empty(areas.QueryNodeWithAllChild(Filter.Equal("Code", "none")));
            // Moving Z under its own child is refused; only some exception is required.
            Assert.ThrowsAny<Exception>(() => areas.MoveNode(z, y, 0, null));
        }

        [Fact]
        public void SortMovesUpAndDownThroughBothInterfaces()
        {
            for (int i = 1; i <= 4; i++)
            {
                // Steps S1 to S4 start with LA_ORDER 1 to 4.
                TestRuntime.Execute(string.Format("INSERT INTO T_STEP (ID, NAME, LA_ORDER) VALUES ({0}, 'S{0}', {0})", i));
            }
            var events = new RecordingSubscriber();
            EventEngine.Subscribe("sort", "VALRELIO.Runtime.Tests.Step@*Move", events);
            try
            {
                var steps = ServiceFactory.GetService<IStepService>();
                // The moved step takes the target's place: S1 moving to S3's slot gives S2 S3 S1
                // S4.
                Assert.Equal(1, steps.Move(1L, 3L));
                Assert.Equal("S2 S3 S1 S4", Names(steps));
                // Through the non-generic interface, S4 takes S2's slot and the steps between them
                // shift down, giving S4 S2 S3 S1.
                Assert.Equal(1, ((ISortService)steps).Move(4L, 2L));
                Assert.Equal("S4 S2 S3 S1", Names(steps));
            }
            finally
            {
                EventEngine.Unsubscribe("sort");
            }
            // Each move raises exactly one Before and one After event.
            Assert.Equal(new[] { "BeforeMove", "AfterMove", "BeforeMove", "AfterMove" }, events.Received.Select(e => e.EventName));
        }

        private static string Names(IStepService steps)
        {
            // Sorting by the Order property reads the LA_ORDER values set by Move.
            return string.Join(" ", steps.GetEntityList(new Criteria().AddSortsAsc("Order")).Select(s => s.GetString("Name")));
        }

        [Fact]
        public void AdjacentEntitiesFollowTheSortAndFilterForTableAndQueryEntity()
        {
            var orders = ServiceFactory.GetService<IOrderService>();
            // The amounts give the order N2, N3, N1, N4 when sorted by amount.
            foreach (var (code, amount) in new[] { ("N1", 30m), ("N2", 10m), ("N3", 20m), ("N4", 40m) })
            {
                var order = new Order();
                order["Code"] = code;
                order["Amount"] = amount;
                orders.InsertEntity(order);
            }
            long Id(string code) => orders.GetEntityList(new Criteria().SetFilter(Filter.Equal("Code", code))).Single().GetLong("Id");
            string Code(Order o) => o == null ? null : o.GetString("Code");
            const string name = "VALRELIO.Runtime.Tests.Order";
            var byAmount = new Criteria().AddSortsAsc("Amount");

            // N3 (20) is followed by N1 (30) and preceded by N2 (10); N4 is last, so it has no
            // next entity.
            Assert.Equal("N1", Code(orders.GetNextEntity(Id("N3"), name, byAmount)));
            Assert.Equal("N2", Code(orders.GetPreviousEntity(Id("N3"), name, byAmount)));
            Assert.Null(orders.GetNextEntity(Id("N4"), name, byAmount));
            Assert.Equal("N2", Code(orders.GetFirstEntity(name, byAmount)));
            Assert.Equal("N4", Code(orders.GetLastEntity(name, byAmount)));
            // The filter drops N4, leaving N1 last.
            Assert.Equal("N1", Code(orders.GetLastEntity(name, new Criteria().SetFilter(Filter.LessThan("Amount", 35m)).AddSortsAsc("Amount"))));
            // With no criteria, N2 comes after N1, matching insertion order.
            Assert.Equal(Id("N2"), orders.GetNextID(Id("N1"), name, null));

            const string view = "VALRELIO.Runtime.Tests.OrderView";
            // Over the view, only N1 (30) and N4 (40) pass the filter, so N4 follows N1.
            Assert.Equal("N4", Code(orders.GetNextEntity(Id("N1"), view, new Criteria().SetFilter(Filter.GreatThan("Amount", 25m)).AddSortsAsc("Amount"))));
            Assert.Equal(Id("N3"), orders.GetPreviousID(Id("N4"), view, null));
        }

        [Fact]
        public void NamedSqlEntityServiceRunsTheNamedStatement()
        {
            TestRuntime.Execute("INSERT INTO T_ORDER (ID, CODE, AMOUNT) VALUES (1, 'NS', 12.5)");
            var service = (INamedSqlEntityService)ServiceFactory.GetService("VALRELIO.Runtime.Tests.OrderSummary");
            var parameters = new NamedSqlParameters();
            parameters["code"] = "NS";

            // The statement reads the "code" parameter and returns one entity with Total, or null
            // when no row matches.
            IEntity summary = service.InvokeNamedSql("VALRELIO.Runtime.Tests.Summary", parameters);
            Assert.Equal(12.5m, summary["Total"]);
            parameters["code"] = "none";
            Assert.Null(service.InvokeNamedSql("VALRELIO.Runtime.Tests.Summary", parameters));
        }
    }
}
