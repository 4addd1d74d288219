/*
 * Tests for entity queries against the test database: reading back inserted orders, filters and
 * their combinations, sorting, projection and paging, updates and deletes, transaction scopes, and
 * strongly typed named statements. The constructor empties T_ORDER and T_CUSTOMER and inserts two
 * customers and four orders. Every test therefore starts from ids 1 to 4 with codes A-1, A-2, B_3
 * and B%4, amounts 10 to 40, and tags, status, customer and title set on only some rows. The Codes
 * helpers run a Criteria against Order and join the codes returned, so a filter's result becomes
 * one comparable string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.NamedSql;
using VALRELIO.Runtime.NamedSql.Bindings;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// The attribute on each method names its statement and gives whether it returns one value, a
    /// list or an update count.
    /// </summary>
    [IbatisMapper(Namespace = "VALRELIO.Runtime.Tests")]
    public interface ITestStatements
    {
        [SelectOne("CountByCode")]
        int CountByCode(string table, string code);

        [SelectList("Find")]
        IList<OrderRow> Find(IDictionary<string, object> dict);

        [SelectOne("FindOne")]
        OrderRow FindOne(long id);

        [Update("Rename")]
        int Rename(long id, string code);
    }

    /// <summary>
    /// Rows of the named statements map into this type; Id and Amount are fields and Code is a
    /// property, and the tests read all three.
    /// </summary>
    public class OrderRow
    {
        public long Id;
        public string Code { get; set; }
        public decimal Amount;
    }

    public class QueryTests
    {
        private const string DS = "default";
        /// <summary>
        /// Entity info of Order, which ToQuery needs to turn a Criteria into a query against it.
        /// </summary>
        private readonly IEntityInfo _order;

        public QueryTests()
        {
            Assert.NotNull(TestRuntime.Config);
            // Deleting first and then inserting again means each test sees the same four orders,
            // whatever earlier tests changed or deleted.
            TestRuntime.Execute("DELETE FROM T_ORDER; DELETE FROM T_CUSTOMER");
            _order = MetadataHelper.Instance.GetEntityInfo(typeof(Order));
            Insert(new Customer(), 1, "Name", "Alice");
            Insert(new Customer(), 2, "Name", "Bob");
            AddOrder(1, "A-1", 10m, "red,blue", "S1", 1, new MultilingualString { { "zh", "甲" }, { "en", "One" } });
            AddOrder(2, "A-2", 20m, "blue", "S2", 2, new MultilingualString { { "zh", "乙" } });
            AddOrder(3, "B_3", 30m, null, null, null, null);
            AddOrder(4, "B%4", 40m, "green,red", "S1", null, null);
        }

        private static void Insert(AbstractEntity entity, long id, string property, object value)
        {
            entity["Id"] = id;
            entity[property] = value;
            EntityServiceUtils.InsertEntity(DS, entity);
        }

        private static void AddOrder(long id, string code, decimal amount, string tags, string status, long? customer, MultilingualString title)
        {
            var order = new Order();
            order["Id"] = id;
            order["Code"] = code;
            order["Amount"] = amount;
            // The month of Created is the id, so order n was created at 08:30 on the first of
            // month n in 2024; the date filters below rely on this.
            order["Created"] = new DateTime(2024, (int)id, 1, 8, 30, 0);
            // Null stays null here, so order 3 has none of these values set and IsNull filters
            // match it.
            order["Tags"] = tags == null ? null : StringList.ValueOf(tags);
            order["Status"] = status == null ? null : DataDict.ValueOf(status, null);
            order["Customer"] = customer;
            order["Title"] = title;
            EntityServiceUtils.InsertEntity(DS, order);
        }

        private int Count(Filter filter)
        {
            // A null filter counts every order, which the tests use to check how many rows remain.
            return EntityServiceUtils.Count(DS, new Criteria().SetFilter(filter).ToQuery(_order, false));
        }

        private string Codes(Criteria criteria)
        {
            // Codes are joined with single spaces in the order the rows come back, so an empty
            // result gives an empty string.
            var orders = EntityServiceUtils.SelectEntityList<Order>(DS, criteria.ToQuery(_order, true), criteria.GetLookup());
            return string.Join(" ", orders.Select(o => o.GetString("Code")));
        }

        private string Codes(Filter filter)
        {
            return Codes(new Criteria().SetFilter(filter));
        }

        /// <summary>
        /// Serializes with BinaryFormatter and reads the value back, so a test can check that a key
        /// criteria or a raw filter still works after serialization.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void InsertThenSelectByKeyReadsBackEveryValueTypeAndLobsOnRequest()
        {
            // The long 1 converts implicitly into a key criteria for order 1.
            KeyCriteria key = 1;
            var order = EntityServiceUtils.SelectEntity<Order>(DS, key.ToQuery(_order), key.GetLookup());

            Assert.Equal("A-1", order["Code"]);
            Assert.Equal(10m, order["Amount"]);
            Assert.Equal(new DateTime(2024, 1, 1, 8, 30, 0), order["Created"]);
            Assert.Equal(new[] { "red", "blue" }, (StringList)order["Tags"]);
            Assert.Equal(DataDict.ValueOf("S1", null), order["Status"]);
            Assert.Equal("One", order.GetMultilingualString("Title")["en"]);
            Assert.Equal(1L, order["Customer"]);
            Assert.Equal(1L, order.GetEntityKey().Value);
            // A freshly read entity reports no changed properties.
            Assert.Empty(order.GetChangeSummary().ChangedProperties);

            TestRuntime.Execute("UPDATE T_ORDER SET MEMO = 'long text' WHERE ID = 1");
            // The entity still holds null for Memo after the direct update; ExpandLobProperties
            // then reads the current value of each property named.
            Assert.Null(order["Memo"]);
            EntityServiceUtils.ExpandLobProperties(DS, order, new[] { "Memo" });
            Assert.Equal("long text", order["Memo"]);

            // A key that matches no row yields null rather than an exception.
            Assert.Null(EntityServiceUtils.SelectEntity<Order>(DS, ((KeyCriteria)99).ToQuery(_order), null));

            // After a serialization round trip the key can still be narrowed to Code, and the
            // entity read with it leaves Amount null.
            var copy = RoundTrip(key).AddProperty("Code");
            Assert.Null(EntityServiceUtils.SelectEntity<Order>(DS, copy.ToQuery(_order), copy.GetLookup())["Amount"]);
        }

        [Fact]
        public void ComparisonFilters()
        {
            Assert.Equal("A-2", Codes(Filter.Equal("Amount", 20m)));
            Assert.Equal("A-1 B_3 B%4", Codes(Filter.NotEqual("Code", "A-2")));
            // With amounts 10 to 40, GreatThan 20 gives orders 3 and 4, and GreatEqual 20 adds
            // order 2; LessThan 1 February at midnight gives only order 1, while LessEqual 1
            // February 08:30 includes order 2.
            Assert.Equal("B_3 B%4", Codes(Filter.GreatThan("Amount", 20m)));
            Assert.Equal("A-2 B_3 B%4", Codes(Filter.GreatEqual("Amount", 20m)));
            Assert.Equal("A-1", Codes(Filter.LessThan("Created", new DateTime(2024, 2, 1))));
            Assert.Equal("A-1 A-2", Codes(Filter.LessEqual("Created", new DateTime(2024, 2, 1, 8, 30, 0))));
            Assert.Equal("A-2 B_3", Codes(Filter.Between("Amount", 20m, 30m)));
            // Id 7 has no row and is ignored, and an empty list matches nothing.
            Assert.Equal("A-1 B_3", Codes(Filter.In("Id", new List<long> { 1, 3, 7 })));
            Assert.Equal("", Codes(Filter.In("Id", new List<long>())));
            Assert.Equal("B_3 B%4", Codes(Filter.IsNull("Customer")));
            // Status compares by dictionary value; S1 is set on orders 1 and 4.
            Assert.Equal("A-1 B%4", Codes(Filter.Equal("Status", DataDict.ValueOf("S1", null))));
            // A title can be compared in one language, here en; without a language, 乙 finds order
            // 2, whose only text is zh; only orders 1 and 2 have a zh title.
            Assert.Equal("A-1", Codes(Filter.Equal("Title", "One", "en")));
            Assert.Equal("A-2", Codes(Filter.Equal("Title", "乙")));
            Assert.Equal("A-1 A-2", Codes(Filter.IsNotNull("Title", "zh")));
        }

        [Fact]
        public void LikeModesEscapeWildcardsAndRawKeepsThem()
        {
            // LeftLike matches a prefix and RightLike a suffix; in these modes _ and % in the
            // value are escaped, so "_" finds only B_3 and the prefix "B%" finds only B%4.
            Assert.Equal("A-1 A-2", Codes(Filter.Like("Code", "A", null, MatchMode.LeftLike)));
            Assert.Equal("A-2", Codes(Filter.Like("Code", "-2", null, MatchMode.RightLike)));
            Assert.Equal("B_3", Codes(Filter.Like("Code", "_", null, MatchMode.Like)));
            Assert.Equal("B%4", Codes(Filter.Like("Code", "B%", null, MatchMode.LeftLike)));
            // Without a match mode the % stays a wildcard, so "B%" finds both B orders.
            Assert.Equal("B_3 B%4", Codes(Filter.Like("Code", "B%")));
            Assert.Equal("A-1 A-2", Codes(Filter.NotLike("Code", "B", null, MatchMode.LeftLike)));
        }

        [Fact]
        public void ContainsMatchesWholeItemsOfCollections()
        {
            // Items are compared whole: red or green matches orders 1 and 4, red and blue matches
            // only order 1, and re matches nothing although it is part of red.
            Assert.Equal("A-1 B%4", Codes(Filter.ContainsAny("Tags", StringList.ValueOf("red,green"))));
            Assert.Equal("A-1", Codes(Filter.ContainsAll("Tags", StringList.ValueOf("red,blue"))));
            Assert.Equal("", Codes(Filter.ContainsAny("Tags", StringList.ValueOf("re"))));
            // The same applies to the single Status value: S1 or S2 finds orders 1, 2 and 4.
            Assert.Equal("A-1 A-2 B%4", Codes(Filter.ContainsAny("Status", DataDictList.ValueOf("S1,S2", null))));
        }

        [Fact]
        public void LogicOperatorsGroupsAndConstants()
        {
            Assert.Equal("A-1", Codes(Filter.Equal("Status", DataDict.ValueOf("S1", null)) & Filter.LessThan("Amount", 20m)));
            Assert.Equal("A-1 B%4", Codes(Filter.Equal("Id", 1L) | Filter.Equal("Id", 4L)));
            Assert.Equal("A-2 B_3 B%4", Codes(!Filter.Equal("Id", 1L)));
            // Id 1, or amount above 20 with no tags: only order 3 meets the inner group, because
            // order 4 has tags.
            Assert.Equal("A-1 B_3", Codes(Filter.Group(GroupFilterType.Or, Filter.Equal("Id", 1L),
                Filter.Group(GroupFilterType.And, Filter.GreatThan("Amount", 20m), Filter.IsNull("Tags")))));
            // An And group with no members matches every row and an empty Or group matches none,
            // the same as AlwaysTrue and AlwaysFalse.
            Assert.Equal(4, Count(Filter.Group(GroupFilterType.And)));
            Assert.Equal(0, Count(Filter.Group(GroupFilterType.Or)));
            Assert.Equal(4, Count(Filter.AlwaysTrue()));
            Assert.Equal(0, Count(Filter.AlwaysFalse() | Filter.AlwaysFalse()));
        }

        [Fact]
        public void RawFiltersBindParametersAndRejectInjection()
        {
            // The fragment binds :min from its dictionary, and amount above 15 leaves orders 2, 3
            // and 4, even after serialization.
            Assert.Equal(3, Count(RoundTrip(Filter.Raw("AMOUNT > :min", new Dictionary<string, object> { { "min", 15m } }))));
            Assert.Equal(2, Count(Filter.Raw("AMOUNT > 15 AND CODE LIKE 'B%'")));
            // A semicolon that starts a second statement, or a UNION, is refused when the raw
            // filter is built.
            Assert.Throws<VALRELIORuntimeException>(() => Filter.Raw("1 = 1; DROP TABLE T_ORDER"));
            Assert.Throws<VALRELIORuntimeException>(() => Filter.Raw("1 = 1 UNION SELECT 1"));
            // Here the semicolon sits only inside a quoted literal and the fragment is accepted;
            // B_3 and B%4, plus order 1 from the Or, make three rows.
            Assert.Equal(3, Count(Filter.Raw("CODE LIKE 'B%' OR CODE = 'A-1;'", false) | Filter.Equal("Id", 1L)));
        }

        [Fact]
        public void PartialFilterIsReboundToAProperty()
        {
            // $ is the property the partial filter is later bound to: ToFilter("Amount") gives 20
            // <= Amount < 40, which is orders 2 and 3.
            var partial = new PartialFilter(Filter.GreatEqual("$", 20m) & Filter.LessThan("$", 40m));
            Assert.Equal("A-2 B_3", Codes(partial.ToFilter("Amount")));
            Assert.Equal("A-1", Codes(new PartialFilter(Filter.Equal("$.Code", "A-1")).ToFilter()));
        }

        [Fact]
        public void SortsPropertiesLimitAndPages()
        {
            // Descending amount reverses the insertion order.
            Assert.Equal("B%4 B_3 A-2 A-1", Codes(new Criteria().AddSortsDesc("Amount")));

            // Only Code is requested, yet Id is read as well, while Amount stays null.
            var projected = new Criteria().AddProperty("Code").SetFilter(Filter.Equal("Id", 2L));
            var order = EntityServiceUtils.SelectEntityList<Order>(DS, projected.ToQuery(_order, true), projected.GetLookup()).Single();
            Assert.Equal("A-2", order["Code"]);
            Assert.Equal(2L, order["Id"]);
            Assert.Null(order["Amount"]);

            // MaxResultCount caps the list at three rows; the paged call with 2 and 2 asks for the
            // rows after the first two, and the cap of three leaves only B_3.
            var limited = new Criteria { MaxResultCount = 3 }.AddSortsAsc("Id").ToQuery(_order, true);
            Assert.Equal(3, EntityServiceUtils.SelectEntityList<Order>(DS, limited, null).Count);
            var page = EntityServiceUtils.SelectEntityList<Order>(DS, limited, 2, 2, null);
            Assert.Equal(new[] { "B_3" }, page.Select(o => o.GetString("Code")));
        }

        [Fact]
        public void QueryEntityRunsItsGsqlWithFiltersAndOneBasedPages()
        {
            // OrderView is a query entity, so ToQuery gives an IPlainQuery; only orders 1 and 2
            // have a customer name, and with amounts descending, page 1 of size 1 is Bob's order.
            var view = MetadataHelper.Instance.GetEntityInfo("VALRELIO.Runtime.Tests.OrderView");
            var query = new Criteria().SetFilter(Filter.IsNotNull("CustomerName")).AddSortsDesc("Amount").ToQuery(view, true);
            Assert.IsAssignableFrom<IPlainQuery>(query);
            Assert.Equal(2, EntityServiceUtils.Count(DS, query));
            var rows = EntityServiceUtils.SelectEntityList<SimpleEntity>(DS, query, 1, 1, null);
            Assert.Equal("Bob", rows.Single()["CustomerName"]);
        }

        [Fact]
        public void UpdateSaveChangesAndDeleteChangeRows()
        {
            KeyCriteria key = 2;
            var order = EntityServiceUtils.SelectEntity<Order>(DS, key.ToQuery(_order), null);
            order["Amount"] = 25m;
            // UpdateEntity writes the changed amount and reports one row.
            Assert.Equal(1, EntityServiceUtils.UpdateEntity(DS, order));
            Assert.Equal(25m, Convert.ToDecimal(TestRuntime.Scalar("SELECT AMOUNT FROM T_ORDER WHERE ID = 2")));

            // Code is changed directly in the database; SaveEntityChanges then writes only the
            // changed Amount, so that change survives, and a second save with nothing changed
            // writes no row.
            TestRuntime.Execute("UPDATE T_ORDER SET CODE = 'changed elsewhere' WHERE ID = 2");
            order["Amount"] = 26m;
            Assert.Equal(1, EntityServiceUtils.SaveEntityChanges(DS, order));
            Assert.Equal("changed elsewhere", TestRuntime.Scalar("SELECT CODE FROM T_ORDER WHERE ID = 2"));
            Assert.Equal(0, EntityServiceUtils.SaveEntityChanges(DS, order));

            // Order 2 now has 26, so orders 3 and 4 are above it: two rows are deleted and two
            // remain.
            Assert.Equal(2, EntityServiceUtils.DeleteEntity(DS, _order.FullName, Filter.GreatThan("Amount", 26m).ToCondition()));
            Assert.Equal(2, Count(null));
        }

        [Fact]
        public void ScopeCommitsOnlyWhenEveryJoinedScopeCompletes()
        {
            // A scope disposed without Complete rolls back: the delete is seen inside it, but
            // order 1 is back afterwards.
            using (new DefaultTransactionScope())
            {
                TestRuntime.Execute("DELETE FROM T_ORDER WHERE ID = 1");
                Assert.Equal(3, Count(null));
            }
            Assert.Equal(4, Count(null));

            using (var outer = new DefaultTransactionScope())
            {
                // The inner scope joins the outer one; it ends without Complete, so the whole
                // transaction rolls back although the outer scope completes.
                using (new DefaultTransactionScope(PropagationOption.Required))
                {
                    TestRuntime.Execute("DELETE FROM T_ORDER WHERE ID = 1");
                }
                outer.Complete();
            }
            Assert.Equal(4, Count(null));

            using (var outer = new DefaultTransactionScope())
            {
                using (var inner = new DefaultTransactionScope(PropagationOption.Required))
                {
                    TestRuntime.Execute("DELETE FROM T_ORDER WHERE ID = 1");
                    inner.Complete();
                }
                outer.Complete();
            }
            Assert.Equal(3, Count(null));

            // Mandatory outside any scope throws, because there is no transaction to join.
            Assert.Throws<InvalidOperationException>(() => new DefaultTransactionScope(PropagationOption.Mandatory));
        }

        /// <summary>
        /// A caller may dispose a reader but not its command, as the scheduler's job store does. Were that
        /// command's statement left to the finalizer while its connection waits for the write lock, the lock
        /// holder would wait for the finalizer until the waiter timed out.
        /// </summary>
        [Fact]
        public void CommandLeftUndisposedDoesNotStallTheWriteLockHolder()
        {
            var held = new ManualResetEventSlim();
            Exception waiterError = null;
            // The holder's first delete takes the write lock; it signals, keeps the lock for a
            // second, writes again and then commits.
            var holder = new Thread(() =>
            {
                using (new DefaultTransactionScope())
                {
                    TestRuntime.Execute("DELETE FROM T_ORDER WHERE ID = 99");
                    held.Set();
                    Thread.Sleep(1000);
                    TestRuntime.Execute("DELETE FROM T_ORDER WHERE ID = 99");
                }
            });
            // The waiter starts once the lock is held, leaves a command undisposed, and then waits
            // for the write lock with its own delete.
            var waiter = new Thread(() =>
            {
                held.Wait();
                try
                {
                    using (new DefaultTransactionScope())
                    {
                        ReadWithoutDisposingTheCommand();
                        TestRuntime.Execute("DELETE FROM T_ORDER WHERE ID = 99");
                    }
                }
                catch (Exception e)
                {
                    waiterError = e;
                }
            });
            holder.Start();
            waiter.Start();
            // Half a second in, the collection hands the undisposed command to the finalizer while
            // the waiter is waiting for the lock.
            Thread.Sleep(500);
            GC.Collect();
            // The holder must finish within ten seconds, and the waiter must then get the lock
            // without error.
            Assert.True(holder.Join(10000));
            waiter.Join();
            Assert.Null(waiterError);
        }

        private static void ReadWithoutDisposingTheCommand()
        {
            // Only the reader is disposed; the command is left to the garbage collector.
            ConnectionHelper.CreateCommand(DS, "SELECT ID FROM T_ORDER").ExecuteReader().Dispose();
        }

        [Fact]
        public void UnsupportedKeyTypeAndUnknownPropertyThrow()
        {
            // A double key type is refused when the key criteria is built; an unknown property
            // fails once the filter is used in a query.
            Assert.Throws<VALRELIORuntimeException>(() => new KeyCriteria<double>(1.5));
            Assert.Throws<VALRELIOMetadataException>(() => Count(Filter.Equal("NoSuchProperty", 1)));
        }

        [Fact]
        public void NamedStatementsBindParametersInsertTextAndMapRows()
        {
            // Gives an ITestStatements implementation bound to the data source that runs each
            // method's named statement.
            var statements = NamedSqlUtils.GetStrongTypedSqlStatement<ITestStatements>(DS);

            Assert.Equal(1, statements.CountByCode("T_ORDER", "A-1"));
            // An empty dictionary returns all four rows in id order; a code entry narrows the
            // result to one row, whose Code property and Amount field are both filled.
            Assert.Equal(new[] { 1L, 2L, 3L, 4L }, statements.Find(new Dictionary<string, object>()).Select(r => r.Id));
            var row = statements.Find(new Dictionary<string, object> { { "code", "B_3" } }).Single();
            Assert.Equal("B_3", row.Code);
            Assert.Equal(30m, row.Amount);
            // FindOne with no matching row gives null.
            Assert.Null(statements.FindOne(99));

            // The rename is seen inside the scope and undone when the scope ends without Complete.
            using (new DefaultTransactionScope())
            {
                Assert.Equal(1, statements.Rename(1, "renamed"));
                Assert.Equal("renamed", statements.FindOne(1).Code);
            }
            Assert.Equal("A-1", statements.FindOne(1).Code);
        }
    }
}
