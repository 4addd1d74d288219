/*
 * Tests the service layer against the shared test database, using a sample order service with two
 * transactional methods and an advice that records whether a platform context and a "default"
 * transaction exist when it runs. The constructor makes sure the runtime has started and empties
 * T_ORDER and T_CUSTOMER before every test, so each test counts rows from zero. Services are
 * fetched from ServiceFactory by metadata name, interface or entity type, and the tests check
 * returned rows, raised events, error codes and rollback. Tests that register global subscribers
 * or advices remove them in finally blocks so later tests never see them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AopAlliance.Aop;
using AopAlliance.Intercept;
using VALRELIO.Runtime.Biz;
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Query.Factory;
using VALRELIO.Runtime.Biz.Scopes;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Biz.Service.Local;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Common;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// The metadata name here matches Order's full type name, and the lookups in the first test
    /// expect that name to resolve to this interface.
    /// </summary>
    [Business("VALRELIO.Runtime.Tests.Order")]
    public interface IOrderService : IBaseEntityService<long, Order>
    {
        /// <summary>
        /// Required transaction: the failure test expects the row inserted by this method to be
        /// gone after either exception.
        /// </summary>
        [Transaction(TransactionType.Required)]
        void InsertThenFail(Order order, bool business);

        /// <summary>
        /// The advice test expects this to return true, so the proxy must open a transaction before
        /// the call reaches the body.
        /// </summary>
        [Transaction(TransactionType.Required)]
        bool InTransaction();
    }

    public class OrderService : BaseEntityService<long, Order>, IOrderService
    {
        public OrderService() : base(typeof(Order).FullName) { }

        /// <summary>
        /// Always throws after inserting. A business exception is expected to reach the caller as
        /// is, while the other exception is expected to come back wrapped as a service exception
        /// with code 000018$CALL_SERVICE_ERROR.
        /// </summary>
        public void InsertThenFail(Order order, bool business)
        {
            InsertEntity(order);
            if (business)
            {
                throw new VALRELIOBizException(null, "TEST", "000001$REFUSED", order["Code"]);
            }
            throw new InvalidOperationException("broken");
        }

        public bool InTransaction()
        {
            // True only while a transaction is open on this service's own data source.
            return DefaultTransactionScope.GetTransaction(DataSourceName) != null;
        }
    }

    /// <summary>
    /// Advice around a service call that records where in the chain it ran.
    /// </summary>
    public class RecordingAdviceFactory : IAdviceFactory, IMethodInterceptor
    {
        /// <summary>
        /// One entry per intercepted call, in call order; the test reads it after removing the
        /// advice.
        /// </summary>
        public readonly List<string> Seen = new List<string>();

        /// <summary>
        /// Returns itself for every target, so all intercepted services write into the same Seen
        /// list.
        /// </summary>
        public IAdvice CreateAdvice(object target)
        {
            return this;
        }

        /// <summary>
        /// The entry is written before Proceed, so it shows the context and transaction state at
        /// this advice's place in the chain, not the state inside the method.
        /// </summary>
        public object Invoke(IMethodInvocation invocation)
        {
            Seen.Add(invocation.Method.Name + ": context " + (PlatformContextScope.Current != null)
                + ", transaction " + (DefaultTransactionScope.GetTransaction("default") != null));
            return invocation.Proceed();
        }
    }

    public class ServiceTests
    {
        private const string OrderName = "VALRELIO.Runtime.Tests.Order";

        /// <summary>
        /// xUnit builds a new instance for each test, so this cleanup runs before every test, and
        /// reading Config starts the runtime on first use.
        /// </summary>
        public ServiceTests()
        {
            Assert.NotNull(TestRuntime.Config);
            TestRuntime.Execute("DELETE FROM T_ORDER; DELETE FROM T_CUSTOMER");
        }

        /// <summary>
        /// Only Code and Amount are set; other columns keep whatever the insert gives them.
        /// </summary>
        private static Order NewOrder(string code, decimal amount)
        {
            var order = new Order();
            order["Code"] = code;
            order["Amount"] = amount;
            return order;
        }

        [Fact]
        public void ServicesAreFoundByMetadataNameInterfaceAndType()
        {
            Assert.IsAssignableFrom<IOrderService>(ServiceFactory.GetService(OrderName));
            Assert.IsAssignableFrom<IOrderService>(ServiceFactory.GetService(typeof(IOrderService)));
            Assert.NotNull(ServiceFactory.GetService<IOrderService>());
            Assert.Equal(typeof(IOrderService), ServiceFactory.GetServiceRuntimeType(OrderName));
            // The data source comes from metadata: the order uses "default", and ArchivedOrder is
            // mapped to "archive".
            Assert.Equal("default", ServiceFactory.GetServiceDataSourceName(OrderName));
            Assert.Equal("archive", ServiceFactory.GetServiceDataSourceName("VALRELIO.Runtime.Tests.ArchivedOrder"));
            Assert.IsAssignableFrom<IOrderService>(ServiceFactory.GetService(typeof(Order)));
            // A type that is not bound to any service is refused with a service exception.
            Assert.Throws<VALRELIOServiceException>(() => ServiceFactory.GetService(typeof(ITestStatements)));
            // Customer has an entity class but no service runtime class, which gives this specific
            // error code.
            Assert.Equal("000006$NOT_FOUND_SERVICE_INTERFACE_RUNTIME_CLASS",
                Assert.Throws<VALRELIOServiceException>(() => ServiceFactory.GetService("VALRELIO.Runtime.Tests.Customer")).ErrorCode);
        }

        [Fact]
        public void ListsHonourPropertiesAndCulturesPagesCountAndRulesMatchWholeNames()
        {
            TestRuntime.Execute("INSERT INTO T_ORDER (ID, CODE, AMOUNT, TITLE_zh, TITLE_en) VALUES (1, 'P-1', 1, '苹果', 'Apple'), (2, 'P-2', 2, '梨', 'Pear'), (3, 'P-3', 3, '桃', 'Peach')");
            var service = ServiceFactory.GetService<IOrderService>();
            // Only Code is selected. The English title filter drops P-1, and sorting by code gives
            // P-2 then P-3.
            var list = service.GetEntityList(new Criteria().AddProperty("Code").SetFilter(Filter.NotEqual("Title", "Apple", "en")).AddSortsAsc("Code"));
            Assert.Equal(new[] { "P-2", "P-3" }, list.Select(o => o.GetString("Code")));
            // Amount was not in the property list, so it comes back unloaded.
            Assert.Null(list[0]["Amount"]);

            // With page size 3 and zero-based page 0 for three rows: one page, which is the last,
            // and no cap exceeded.
            var page = service.GetPagedEntityList(new Criteria(), 3, 0, true);
            Assert.Equal(new object[] { 1, true, false }, new object[] { page.PageCount, page.IsLastPage, page.IsGreatThanMaxCount });
            // MaxResultCount 2 caps three rows at two, so one row per page gives 2 pages. Page 1
            // is then the last, and the flag reports that the cap was hit.
            page = service.GetPagedEntityList(new Criteria { MaxResultCount = 2 }, 1, 1, true);
            Assert.Equal(new object[] { 2, true, true }, new object[] { page.PageCount, page.IsLastPage, page.IsGreatThanMaxCount });

            // Name rules match whole names, so a longer name that ends in the archived name falls
            // back to "default".
            Assert.Equal("default", ServiceFactory.GetServiceDataSourceName("Demo.VALRELIO.Runtime.Tests.ArchivedOrder"));
        }

        [Fact]
        public void EntityServiceJobsChangeAndReadRowsAndRaiseTheirEvents()
        {
            var events = new RecordingSubscriber();
            // The "@*" pattern catches every event of the order entity, and it is unsubscribed in
            // finally so later tests raise into nothing.
            EventEngine.Subscribe("service-jobs", OrderName + "@*", events);
            try
            {
                var service = ServiceFactory.GetService<IOrderService>();
                long id = service.InsertEntity(NewOrder("S-1", 5m));
                service.InsertEntity(NewOrder("S-2", 15m));
                Assert.True(id > 0);

                Order order = service.GetEntity(id);
                order["Amount"] = 6m;
                // Both UpdateEntity and SaveChanges return the number of rows changed, here 1.
                Assert.Equal(1, service.UpdateEntity(order));
                order["Code"] = "S-1b";
                Assert.Equal(1, service.SaveChanges(order));
                // Memo is set directly in SQL; GetEntityWithLob must load the named LOB property
                // to return it.
                TestRuntime.Execute("UPDATE T_ORDER SET MEMO = 'memo' WHERE ID = " + id);
                Assert.Equal("memo", service.GetEntityWithLob(id, new[] { "Memo" })["Memo"]);

                var criteria = new Criteria().SetFilter(Filter.GreatThan("Amount", 0m)).AddSortsDesc("Amount");
                // Amount descending: S-2 (15) comes before S-1b (6).
                Assert.Equal(new[] { "S-2", "S-1b" }, service.GetEntityList(criteria).Select(o => o.GetString("Code")));
                Assert.Equal(2, service.GetEntityListCount(criteria));
                // One row per page at page index 1 gives the second row, S-1b.
                IPagedList<Order> page = service.GetPagedEntityList(criteria, 1, 1, true);
                Assert.Equal(2, page.TotalCount);
                Assert.Equal("S-1b", page.Entities.Single().GetString("Code"));
                Assert.True(service.Exist(id));
                Assert.True(service.ExistByCriteria(new Criteria().SetFilter(Filter.Equal("Code", "S-2"))));

                Assert.Equal(1, service.DeleteEntity(id));
                Assert.False(service.Exist(id));
            }
            finally
            {
                EventEngine.Unsubscribe("service-jobs");
            }
            // Distinct names are compared sorted, so repeats and order do not matter. Count, page,
            // save and LOB calls must raise only names from this set.
            var names = events.Received.Select(e => e.EventName).Distinct().ToList();
            Assert.Equal(new[] { "BeforeInsert", "AfterInsert", "BeforeQuery", "AfterQuery", "BeforeUpdate", "AfterUpdate",
                "BeforeExist", "AfterExist", "BeforeDelete", "AfterDelete" }.OrderBy(n => n), names.OrderBy(n => n));
        }

        [Fact]
        public void QueryEntityServiceAndGenericInvokerRunByMetadataName()
        {
            ServiceFactory.GetService<IOrderService>().InsertEntity(NewOrder("Q-1", 7m));

            // The query service for the view sees the row inserted through the order service.
            IQueryEntityService view = ServiceFactory.GetQueryService("VALRELIO.Runtime.Tests.OrderView");
            Assert.Equal(1, view.GetEntityListCount(new Criteria().SetFilter(Filter.Equal("Code", "Q-1"))));

            var invoker = ServiceFactory.GetServiceInvoker(OrderName);
            Assert.Equal(1, invoker.Invoke("GetEntityListCount", new object[] { new Criteria() }));
            // The insert's id was not kept, so it is read back; the table holds only this row.
            long id = (long)TestRuntime.Scalar("SELECT ID FROM T_ORDER");
            // The invoker takes a method name and an argument array and returns the result as
            // object.
            var order = (IEntity)invoker.Invoke("GetEntity", new object[] { id });
            Assert.Equal("Q-1", order["Code"]);
            Assert.Throws<VALRELIOServiceException>(() => invoker.Invoke("NoSuchMethod", new object[0]));
        }

        [Fact]
        public void FacadeAndEntityExtensionsReachTheEntitysService()
        {
            var facade = (IFrameworkFacadeService)ServiceFactory.GetService("VALRELIO.Runtime.Metadata.FrameworkBusinessService");
            var order = (Order)facade.CreateEntity(OrderName);
            order["Code"] = "F-1";
            // Each returned key string is a comma followed by the key, and the insert also writes
            // the key back into the entity.
            string[] keys = facade.InsertEntityList(new IEntity[] { order });
            long id = (long)order.GetEntityKey().Value;
            Assert.Equal("," + id, keys.Single());
            // An OrderSummary entity gives only the comma, with no key value after it.
            Assert.Equal(",", facade.InsertEntityList(new[] { facade.CreateEntity("VALRELIO.Runtime.Tests.OrderSummary") }).Single());

            order["Amount"] = 3m;
            facade.UpdateEntityList(new IEntity[] { order });
            // The entity extension reaches the same service, which accepts the id as text.
            IQueryService service = order.GetService();
            Assert.Equal(3m, service.GetEntityByIdString(id.ToString())["Amount"]);
            order["Code"] = "F-2";
            facade.SaveChanges(new IEntity[] { order });
            Assert.Equal("F-2", TestRuntime.Scalar("SELECT CODE FROM T_ORDER"));

            facade.DeleteEntityList(new IEntity[] { order });
            // COUNT(*) comes back as a long, hence 0L.
            Assert.Equal(0L, TestRuntime.Scalar("SELECT COUNT(*) FROM T_ORDER"));
        }

        [Fact]
        public void FailuresAreSortedAndRollTheTransactionBack()
        {
            var service = ServiceFactory.GetService<IOrderService>();

            var business = Assert.Throws<VALRELIOBizException>(() => service.InsertThenFail(NewOrder("T-1", 1m), true));
            Assert.Equal("000001$REFUSED", business.ErrorCode);
            var wrapped = Assert.Throws<VALRELIOServiceException>(() => service.InsertThenFail(NewOrder("T-2", 1m), false));
            Assert.Equal("000018$CALL_SERVICE_ERROR", wrapped.ErrorCode);
            Assert.IsType<InvalidOperationException>(wrapped.InnerException);

            // Both inserts were rolled back, whichever exception left the method.
            Assert.Equal(0L, TestRuntime.Scalar("SELECT COUNT(*) FROM T_ORDER"));
        }

        [Fact]
        public void AdvicesRunInOrderAroundTheTransaction()
        {
            var before = new RecordingAdviceFactory();
            var after = new RecordingAdviceFactory();
            // These advice lists are shared by every service, so they are emptied again in
            // finally.
            LocalServiceFactory.BeforeTransactionAdvices.Add(before);
            LocalServiceFactory.AfterTransactionAdvices.Add(after);
            try
            {
                var service = ServiceFactory.GetService<IOrderService>();
                Assert.True(service.InTransaction());
                // A null criteria counts all rows; the table was cleared, so 0.
                Assert.Equal(0, service.GetEntityListCount(null));
            }
            finally
            {
                LocalServiceFactory.BeforeTransactionAdvices.Remove(before);
                LocalServiceFactory.AfterTransactionAdvices.Remove(after);
            }
            Assert.Equal(new[] { "InTransaction: context True, transaction False", "GetEntityListCount: context True, transaction False" }, before.Seen);
            // Only the after-transaction advice sees the transaction of InTransaction.
            // GetEntityListCount is expected to run with no transaction at either position.
            Assert.Equal(new[] { "InTransaction: context True, transaction True", "GetEntityListCount: context True, transaction False" }, after.Seen);
        }

        [Fact]
        public void SubQueryFiltersSelectThroughAnotherEntity()
        {
            TestRuntime.Execute("INSERT INTO T_CUSTOMER (ID, NAME) VALUES (1, 'Alice'); INSERT INTO T_CUSTOMER (ID, NAME) VALUES (2, 'Bob')");
            TestRuntime.Execute("INSERT INTO T_ORDER (ID, CODE, CUSTOMER_ID) VALUES (1, 'A', 1); INSERT INTO T_ORDER (ID, CODE, CUSTOMER_ID) VALUES (2, 'B', 2)");
            var factory = new FilterFactory();
            var service = ServiceFactory.GetService<IOrderService>();

            // Orders whose Customer is in the Ids of customers named Bob: only order B.
            var filter = factory.SubQuery("Customer", SubQueryOperatorType.In, Filter.Equal("Name", "Bob"), "Id", "VALRELIO.Runtime.Tests.Customer");
            Assert.Equal("B", service.GetEntityList(new Criteria().SetFilter(filter)).Single().GetString("Code"));
            filter = factory.SubQuery("Customer", SubQueryOperatorType.NotIn, Filter.Equal("Name", "Bob"), "Id", "VALRELIO.Runtime.Tests.Customer");
            Assert.Equal("A", service.GetEntityList(new Criteria().SetFilter(filter)).Single().GetString("Code"));
            // No customer is named Carol, so NOT EXISTS holds for both orders.
            filter = factory.SubQuery(null, SubQueryOperatorType.NotExists, Filter.Equal("Name", "Carol"), null, "VALRELIO.Runtime.Tests.Customer");
            Assert.Equal(2, service.GetEntityListCount(new Criteria().SetFilter(filter)));
            // Both codes are one letter, so the single-character pattern matches both.
            Assert.Equal(2, service.GetEntityListCount(new Criteria().SetFilter(factory.Like("Code", "_"))));
        }

        [Fact]
        public void ImpersonationReplacesAndRestoresTheRequest()
        {
            var outer = DataContextManager.CreateNewRequestContext(1, "admin");
            try
            {
                // The scope changes the session user but keeps the same request id.
                using (new ImpersonationUserScope(7, "timer"))
                {
                    Assert.Equal("timer", DataContextManager.SessionContext.UserCode);
                    Assert.Equal(outer.RequestId, DataContextManager.RequestContext.RequestId);
                }
                // Disposing the scope puts back the very same request object and the outer user.
                Assert.Same(outer, DataContextManager.RequestContext);
                Assert.Equal("admin", DataContextManager.SessionContext.UserCode);
            }
            finally
            {
                // Both contexts are cleared so later tests do not inherit this request.
                DataContextManager.RequestContext = null;
                DataContextManager.SessionContext = null;
            }
        }
    }
}
