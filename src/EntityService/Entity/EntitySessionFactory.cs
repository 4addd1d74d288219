/*
 * Keeps one session factory per data source name in a process-wide concurrent map. Each factory is
 * also its own session, and inserting through it writes the entity at once with
 * EntityServiceUtils.InsertEntity on that data source.
 */
using System.Collections.Concurrent;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.EntityService.Entity
{
    /// <summary>
    /// 数据源上的实体会话：在当前事务范围内保存实体。
    /// </summary>
    public interface IEntitySession
    {
        void Insert(IEntity entity);
    }

    public interface IEntitySessionFactory
    {
        IEntitySession GetSession();
    }

    public static class EntitySessionFactory
    {
        private static readonly ConcurrentDictionary<string, IEntitySessionFactory> _factories = new ConcurrentDictionary<string, IEntitySessionFactory>();

        /// <summary>
        /// 数据源的会话工厂；没有时 create 为 true 则创建，否则返回 null。
        /// </summary>
        public static IEntitySessionFactory GetSessionFactory(string dataSourceName, bool create)
        {
            IEntitySessionFactory factory;
            // When the name is missing and create is false, factory stays null and null is
            // returned.
            if (_factories.TryGetValue(dataSourceName, out factory) || !create)
            {
                return factory;
            }
            // GetOrAdd returns whichever instance ends up stored, so callers racing on a new name
            // all get the same factory.
            return _factories.GetOrAdd(dataSourceName, name => new SessionFactory(name));
        }

        private class SessionFactory : IEntitySessionFactory, IEntitySession
        {
            private readonly string _dataSourceName;

            public SessionFactory(string dataSourceName)
            {
                _dataSourceName = dataSourceName;
            }

            public IEntitySession GetSession()
            {
                // The session holds nothing but the data source name, so the factory hands out
                // itself.
                return this;
            }

            public void Insert(IEntity entity)
            {
                EntityServiceUtils.InsertEntity(_dataSourceName, entity);
            }
        }
    }
}
