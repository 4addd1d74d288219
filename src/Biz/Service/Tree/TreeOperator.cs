using System.Collections;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Service.Tree;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Biz.Service.Tree
{
    /// <summary>
    /// 树型结构操作器
    /// </summary>
    public class TreeOperator
    {
        /// <summary>
        /// Every member delegates to this generic operator with IBaseEntity as the element type.
        /// This class only adapts its results to non-generic IList.
        /// </summary>
        private TreeOperator<IBaseEntity> _tree;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="entity">表示该模型的实体对象</param>
        /// <param name="dataSourceName">数据源</param>
        public TreeOperator(IPersistentEntityInfo entity, string dataSourceName)
        {
            // The entity metadata is passed in directly, so no lookup by name is done here.
            _tree = new TreeOperator<IBaseEntity>(entity, dataSourceName);
        }

        /// <summary>
        /// 此方法适合会使用 runtime  中的工具类，因为实体会缓存起来，提高性能
        /// </summary>
        /// <param name="entityName">表示该模型的实体名称，实际是通过该名称查询业务实体</param>
        /// <param name="dataSourceName">数据源</param>
        public TreeOperator(string entityName, string dataSourceName)
        {
            // The entity is resolved from its name by the generic operator.
            _tree = new TreeOperator<IBaseEntity>(entityName, dataSourceName);
        }

        /// <summary>
        /// 节点分割符号，用于分割数据中的 fullcode
        /// </summary>
        public string Splitter
        {
            // Reads and writes pass straight through, so changing Splitter here changes how the
            // wrapped operator splits fullcode.
            get => _tree.Splitter;
            set => _tree.Splitter = value;
        }

        /// <summary>
        /// 查询子节点
        /// </summary>
        /// <param name="fullCode">从属节点的 fullcode</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例列表</returns>
        public IList QueryNodes(string fullCode, Filter filter = null)
        {
            // The generic result is cast to IList. This cast throws if the inner result does not
            // implement IList.
            return (IList)_tree.QueryNodes(fullCode, filter);
        }

        /// <summary>
        /// 查询节点
        /// </summary>
        /// <param name="pid">父节点 id</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例列表</returns>
        public IList QueryNodes(long pid, Filter filter = null)
        {
            return (IList)_tree.QueryNodes(pid, filter);
        }

        /// <summary>
        /// 查询节点
        /// </summary>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例列表</returns>
        public IList QueryNodes(Filter filter)
        {
            return (IList)_tree.QueryNodes(filter);
        }

        /// <summary>
        /// 查询节点
        /// </summary>
        /// <param name="fullCode">从属节点的 fullcode</param>
        /// <param name="queryLevel">查询次级</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例列表</returns>
        public IList QueryNodes(string fullCode, int queryLevel, Filter filter)
        {
            return (IList)_tree.QueryNodes(fullCode, queryLevel, filter);
        }

        /// <summary>
        /// 根据查询条件查询节点
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>实例列表</returns>
        public IList QueryNodes(Criteria criteria)
        {
            // The second argument is passed as null, so no extra filter is added to the criteria.
            return (IList)_tree.QueryNodes(criteria, null);
        }

        /// <summary>
        /// 查询节点及其所有下级节点
        /// </summary>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例列表</returns>
        public IList QueryNodeWithAllChild(Filter filter)
        {
            return (IList)_tree.QueryNodeWithAllChild(filter);
        }

        /// <summary>
        /// 获取实例对象
        /// </summary>
        /// <param name="fullcode">实例对象的 fullcode</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例对象</returns>
        public IBaseEntity GetNode(string fullcode, Filter filter = null)
        {
            // Unlike TryGetNode, this is not documented to return null when nothing is found, so
            // callers must be ready for it to fail.
            return _tree.GetNode(fullcode, filter);
        }

        /// <summary>
        /// 获取实例对象，如果不存在返回空
        /// </summary>
        /// <param name="fullcode">实例对象的 fullcode</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>如果不存在返回空</returns>
        public IBaseEntity TryGetNode(string fullcode, Filter filter = null)
        {
            return _tree.TryGetNode(fullcode, filter);
        }

        /// <summary>
        /// Looks a node up by id. Use TryGetTreeNode when a missing node is expected.
        /// </summary>
        public IBaseEntity GetTreeNode(long id)
        {
            return _tree.GetTreeNode(id);
        }

        /// <summary>
        /// This is the id-based counterpart of TryGetNode.
        /// </summary>
        public IBaseEntity TryGetTreeNode(long id)
        {
            return _tree.TryGetTreeNode(id);
        }

        /// <summary>
        /// 插入节点
        /// </summary>
        /// <param name="entity">实例对象</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>实例对象的 id</returns>
        public long InsertNode(IBaseEntity entity, Filter filter)
        {
            return _tree.InsertNode(entity, filter);
        }

        /// <summary>
        /// 修改节点
        /// </summary>
        /// <param name="entity">实例对象</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>影响的实例数</returns>
        public int UpdateNode(IBaseEntity entity, Filter filter)
        {
            return _tree.UpdateNode(entity, filter);
        }

        /// <summary>
        /// Passed straight to the generic SaveNode and returns nothing. Use InsertNode or
        /// UpdateNode when the new id or the affected count is needed.
        /// </summary>
        public void SaveNode(IBaseEntity entity, Filter filter)
        {
            _tree.SaveNode(entity, filter);
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="id">实例对象的 id</param>
        /// <param name="pid">实例对象的父节点 id</param>
        /// <param name="targetId">目标节点 id</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>是否移动成功</returns>
        public bool MoveNode(long id, long pid, long targetId, Filter filter)
        {
            // The node id, its current parent id and the target id are all forwarded unchanged.
            // This wrapper does not check them against each other.
            return _tree.MoveNode(id, pid, targetId, filter);
        }

        /// <summary>
        /// 删除节点
        /// </summary>
        /// <param name="fullcode">实例对象的 fullcode</param>
        /// <param name="filter">条件表达式</param>
        /// <returns>影响的实例数</returns>
        public int DeleteNode(string fullcode, Filter filter)
        {
            return _tree.DeleteNode(fullcode, filter);
        }

        /// <summary>
        /// 删除实例对象
        /// </summary>
        /// <param name="id">实例对象的 id</param>
        /// <returns>影响的实例数</returns>
        public int DeleteNode(long id)
        {
            // This overload takes no filter, unlike DeleteNode(string, Filter).
            return _tree.DeleteNode(id);
        }
    }
}
