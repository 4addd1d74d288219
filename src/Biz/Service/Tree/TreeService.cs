/*
 * Provides a tree-shaped entity service for one metadata-described entity type, passing every
 * operation to a TreeOperator built from the entity's persistent metadata and data source name.
 * Calls made through the non-generic ITreeService cast this instance to ITreeService<TEntity> and
 * forward to it, casting nodes to TEntity and lists to IList. Each generic interface member
 * publishes a Before event with an argument dictionary, runs the protected method of the same
 * name, and then publishes an After event with a freshly built dictionary holding the same keys.
 * The protected methods and the overridden entity-service hooks each create their own operator, so
 * no operator state carries over between calls. An entity name with no metadata makes every
 * operation fail with the same exception.
 */
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.Common.Logging;

using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;

using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;

using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Event;
using VALRELIO.Runtime.Biz.Event.Engine;

namespace VALRELIO.Runtime.Biz.Service.Tree
{
    /// <summary>
    /// 树形实体服务
    /// </summary>
    public class TreeService<TEntity> : BaseEntityService<long,TEntity>, ITreeService, ITreeService<TEntity> where TEntity : BaseTree
    {
        /// <summary>
        /// This is a static field in a generic class, so each closed TreeService&lt;TEntity&gt;
        /// type has its own logger, tagged with that closed type. In this class it is written to
        /// only when the metadata lookup fails.
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<TreeService<TEntity>>();

        /// <summary>
        /// Looks up the persistent entity metadata registered under EntityName and wraps it,
        /// together with DataSourceName, in a new TreeOperator. Nothing is cached. Each protected
        /// method below calls this once per invocation, so every operation repeats the metadata
        /// lookup and works on an operator of its own.
        /// </summary>
        private TreeOperator<TEntity> InitTreeOperator()
        { 
            // The check that follows treats a null result as an unknown entity name. That is the
            // only failure this method turns into a tree-specific error.
            IPersistentEntityInfo entityInfo = MetadataHelper.GetEngine().TryGetObject<IPersistentEntityInfo>(this.EntityName);

            // The failure is logged at Fatal before the throw. The exception carries the
            // ENTITY_NOT_FOUND_BY_ENTITYNAME code and the entity name, so a caller can tell which
            // service has no matching metadata. No operator is created, and no event has been
            // published yet by the protected method that asked for one.
            if (entityInfo == null)
            {
                logger.WriteTraceLog(LogLevel.Fatal,"根据实体名称未找到对应实体");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ENTITY_NOT_FOUND_BY_ENTITYNAME,this.EntityName);
            }

            // The entity metadata and the data source both come from members of this service, so
            // an operator built here targets the same entity and data source as the service that
            // built it.
            return new TreeOperator<TEntity>(entityInfo, this.DataSourceName);
        }

        /// <summary>
        /// 实体服务类构造方法
        /// </summary>
        /// <param name="entityName">实体对应模型名称</param>
        public TreeService(string entityName) : base(entityName)
        {
        }

        #region ITreeService成员

        #region 基础树结构操作成员接口方法
        /// <summary>
        /// 按指定过滤条件查询实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList ITreeService.GetNodesByFilter(Filter filter)
        {
            // Forwards through the generic interface rather than calling the protected method
            // directly, so the tree query events still fire for non-generic callers. If the
            // returned list does not also implement non-generic IList, the as-conversion gives
            // null instead of throwing.
            return ((ITreeService<TEntity>)this).GetNodesByFilter(filter) as IList;
        }

        /// <summary>
        /// 按照父实体ID查询全部子实体
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        IList ITreeService.GetNodesByPid(long pid)
        {
            // Follows the same forwarding pattern as the filter query. The long pid goes unchanged
            // to the generic member, which records it under the pid key of both event argument
            // sets.
            return ((ITreeService<TEntity>)this).GetNodesByPid(pid) as IList;
        }

        /// <summary>
        /// 按照父实体ID查询符合过滤条件的子实体
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList ITreeService.GetNodesByPidFilter(long pid,Filter filter)
        {
            // Both arguments pass straight through. The list returned by the generic member is
            // converted with as, so a caller of this non-generic member must allow for a null if
            // the list type lacks non-generic IList.
            return ((ITreeService<TEntity>)this).GetNodesByPidFilter(pid, filter) as IList;
        }

        /// <summary>
        /// 按照节点FullCode查询对应树
        /// </summary>
        /// <param name="fullCode"></param>
        /// <returns></returns>
        IList ITreeService.GetNodesByFullCode(string fullCode)
        {
            // Forwards to the generic fullCode query. A null fullCode is passed on as is, because
            // neither this member nor the generic one checks it.
            return ((ITreeService<TEntity>)this).GetNodesByFullCode(fullCode) as IList;
        }

        /// <summary>
        /// 按照节点FullCode查询符合过滤条件的对应树
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList ITreeService.GetNodesByFullCodeFilter(string fullCode,Filter filter)
        {
            // Non-generic entry to the filtered fullCode query. The events and the operator call
            // happen in the generic member, and this member only adapts the return type.
            return ((ITreeService<TEntity>)this).GetNodesByFullCodeFilter(fullCode, filter) as IList;
        }

        /// <summary>
        /// 查询指定FullCode的指定级别子树，FullCode为空时，根据起初级别queryLevel从根节点查询子树
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="queryLevel"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList ITreeService.GetNodes(string fullCode, int queryLevel, Filter filter)
        {
            // queryLevel is forwarded as an int. The generic member boxes it into the event
            // arguments, so handlers read it from the queryLevel key as an int.
            return ((ITreeService<TEntity>)this).GetNodes(fullCode, queryLevel, filter) as IList;
        }

        /// <summary>
        /// 按过滤条件及指定级别从顶级查询树
        /// </summary>
        /// <param name="queryLevel"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList ITreeService.GetNodesFromRoot(int queryLevel, Filter filter)
        {
            // Forwards to GetNodesFromRoot in the generic interface. The root-level behaviour
            // itself comes from the protected method, which supplies an empty fullCode.
            return ((ITreeService<TEntity>)this).GetNodesFromRoot(queryLevel, filter) as IList;
        }

        /// <summary>
        /// 按照指定FullCode查询，返回对应节点(如果节点FullCode不存在，或返回多个节点，会抛出异常)
        /// </summary>
        /// <param name="fullCode"></param>
        /// <returns></returns>
        BaseTree ITreeService.GetNodeByFullCode(string fullCode)
        {
            // Single nodes need no conversion. TEntity is constrained to BaseTree, so the generic
            // result is returned as is, and anything thrown by the generic call propagates
            // unchanged.
            return ((ITreeService<TEntity>)this).GetNodeByFullCode(fullCode);
        }

        /// <summary>
        /// 按照指定FullCode并按照过滤条件查询，返回对应节点(如果节点FullCode不存在，不满足过滤条件或返回多个节点，会抛出异常)
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        BaseTree ITreeService.GetNodeByFullCodeFilter(string fullCode,Filter filter)
        {
            // Like the unfiltered lookup, this returns the TEntity directly as BaseTree. The
            // filter reaches TryGetNode through the generic member and the protected method.
            return ((ITreeService<TEntity>)this).GetNodeByFullCodeFilter(fullCode, filter);
        }

        /// <summary>
        /// 按照指定ID查询，返回对应节点(如果节点ID不存在，会抛出异常)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        BaseTree ITreeService.GetNodeById(long id)
        {
            // The id lookup is forwarded so that the BeforeTreeQuery and AfterTreeQuery events
            // carry the id under the id key.
            return ((ITreeService<TEntity>)this).GetNodeById(id);
        }

        /// <summary>
        /// 按节点ID删除一个节点及节点下子节点
        /// </summary>
        /// <param name="id"></param>
        void ITreeService.DeleteNodeById(long id)
        {
            ((ITreeService<TEntity>)this).DeleteNodeById(id);
        }

        /// <summary>
        /// 按节点FullCode删除一个节点及节点下的子节点
        /// </summary>
        /// <param name="fullCode"></param>
        void ITreeService.DeleteNodeByFullCode(string fullCode)
        {
            ((ITreeService<TEntity>)this).DeleteNodeByFullCode(fullCode);
        }

        /// <summary>
        /// 按节点FullCode及过滤条件删除一个节点及节点下的子节点
        /// </summary>
        /// <param name="fullCode"></param>
        void ITreeService.DeleteNodeByFullCodeFilter(string fullCode,Filter filter)
        {
            ((ITreeService<TEntity>)this).DeleteNodeByFullCodeFilter(fullCode, filter);
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pid"></param>
        /// <param name="targetId"></param>
        /// <returns></returns>
        bool ITreeService.MoveNode(long id, long pid, long targetId)
        {
            // The bool from the generic member is returned as is. Non-generic callers see the same
            // result that the operator's MoveNode produced.
            return ((ITreeService<TEntity>)this).MoveNode(id, pid, targetId);
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pid"></param>
        /// <param name="targetId"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        bool ITreeService.MoveNodeByFilter(long id,long pid,long targetId,Filter filter)
        {
            // The filtered move is forwarded with all four arguments in the same order. The
            // generic member publishes them under the id, pid, targetId and filter keys.
            return ((ITreeService<TEntity>)this).MoveNodeByFilter(id, pid, targetId, filter);
        }

        #endregion

        #region 自定义树结构操作成员接口方法
      
        /// <summary>
        /// Forwards to the generic QueryNode, which calls the virtual QueryNode. A subclass
        /// override of QueryNode therefore also decides what non-generic callers get back.
        /// </summary>
        IList ITreeService.QueryNode(string fullCode)
        {
            return ((ITreeService<TEntity>)this).QueryNode(fullCode) as IList;
        }

        /// <summary>
        /// Non-generic entry to the virtual QueryNodeByFilter chain. The result goes through the
        /// same as IList conversion as the other list queries.
        /// </summary>
        IList ITreeService.QueryNodeByFilter(string fullCode, int queryLevel, Filter filter)
        {
            return ((ITreeService<TEntity>)this).QueryNodeByFilter(fullCode, queryLevel, filter) as IList;
        }

        /// <summary>
        /// Forwards to the generic QueryFromRoot, so an override of the virtual QueryFromRoot also
        /// applies to this caller.
        /// </summary>
        IList ITreeService.QueryFromRoot(int queryLevel, Filter filter)
        {
            return ((ITreeService<TEntity>)this).QueryFromRoot(queryLevel, filter) as IList;
        }

        /// <summary>
        /// The pid query on the virtual chain. An override of QueryNodeByPid is honoured here just
        /// as it is for generic callers.
        /// </summary>
        IList ITreeService.QueryNodeByPid(long pid)
        {
            return ((ITreeService<TEntity>)this).QueryNodeByPid(pid) as IList;
        }

        /// <summary>
        /// Returns the int from the virtual DeleteNode through the generic member, unlike the void
        /// delete members above.
        /// </summary>
        int ITreeService.DeleteNode(string fullCode)
        {
            return ((ITreeService<TEntity>)this).DeleteNode(fullCode);
        }

        /// <summary>
        /// (TEntity)node is a checked cast. A BaseTree of a different concrete tree type throws
        /// InvalidCastException before any event is published, while a null node passes through the
        /// cast as null.
        /// </summary>
        long ITreeService.InsertNode(BaseTree node)
        {
            return ((ITreeService<TEntity>)this).InsertNode((TEntity)node);
        }

        /// <summary>
        /// The node is cast to TEntity first, and only then are the insert events and the filtered
        /// operator insert reached.
        /// </summary>
        long ITreeService.InsertNodeByFilter(BaseTree node, Filter filter)
        {
            return ((ITreeService<TEntity>)this).InsertNodeByFilter((TEntity)node, filter);
        }

        /// <summary>
        /// Casts to TEntity and forwards to the generic update. The result, which comes from the
        /// operator's UpdateNode, reaches the caller as a long.
        /// </summary>
        long ITreeService.UpdateNode(BaseTree node)
        {
            return ((ITreeService<TEntity>)this).UpdateNode((TEntity)node);
        }

        /// <summary>
        /// Performs the same cast as UpdateNode and then forwards to the filtered update. A wrong
        /// node type fails at the cast and never reaches the events.
        /// </summary>
        long ITreeService.UpdateNodeByFilter(BaseTree node, Filter filter)
        {
            return ((ITreeService<TEntity>)this).UpdateNodeByFilter((TEntity)node, filter);
        }

        /// <summary>
        /// Forwards to the generic SaveNode, which publishes the update events rather than events
        /// of its own.
        /// </summary>
        long ITreeService.SaveNode(BaseTree node)
        {
            return ((ITreeService<TEntity>)this).SaveNode((TEntity)node);
        }

        /// <summary>
        /// The cast node and the filter go to the generic SaveNodeByFilter. The cast has the same
        /// InvalidCastException behaviour as the other node members.
        /// </summary>
        long ITreeService.SaveNodeByFilter(BaseTree node, Filter filter)
        {
            return ((ITreeService<TEntity>)this).SaveNodeByFilter((TEntity)node, filter);
        }

        /// <summary>
        /// Goes through IBaseEntityService&lt;long, TEntity&gt; rather than
        /// ITreeService&lt;TEntity&gt;, so none of the BeforeTree or AfterTree events defined in
        /// this class are published on this path.
        /// </summary>
        long ITreeService.SaveChanges(BaseTree entity)
        {
            return ((IBaseEntityService<long, TEntity>)this).SaveChanges((TEntity)entity);
        }

        /// <summary>
        /// Also routed through the base entity-service interface and not through the tree events.
        /// This member is void, so any count the update produces is dropped here.
        /// </summary>
        void ITreeService.UpdateEntity(BaseTree entity)
        {
            ((IBaseEntityService<long, TEntity>)this).UpdateEntity((TEntity)entity);
        }
        #endregion

        #endregion

        #region ITreeService<TEntity>成员

        #region 基础树结构操作成员接口方法
        /// <summary>
        /// All the generic members below share this pattern. Each builds an argument dictionary,
        /// publishes Before, calls the protected method of the same name, rebuilds the dictionary,
        /// publishes After and returns. Inside an explicit implementation the simple name binds to
        /// the protected member, not back to this one, so there is no recursion. If the protected
        /// call throws, the After event is never published.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodesByFilter(Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            // Query events always carry the five keys fullCode, queryLevel, filter, id and pid,
            // with the keys a method does not use set to null. A handler can therefore use the
            // indexer on any of them without a KeyNotFoundException.
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);
         
            // GetMetadataName() identifies the entity to handlers. The operation name lets a
            // single BeforeTreeQuery handler tell the many query methods apart.
            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodesByFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodesByFilter(filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            // The After event gets a new dictionary instead of the first one, so values a Before
            // handler wrote into its arguments are not seen by After handlers. Those values are
            // also never read back, because the call above used the original parameter.
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            // Published only after the query has returned. The After arguments do not include the
            // result list, so handlers see the inputs only.
            EventEngine.Publish(this, "AfterTreeQuery", "GetNodesByFilter", GetMetadataName(), EventType.After, objArgs);

            // The list is returned as the operator produced it. No handler has a reference to it
            // through the event arguments.
            return result;
        }

        /// <summary>
        /// pid is boxed as a long in both dictionaries. A handler must unbox it as long, because
        /// unboxing it as int throws InvalidCastException.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodesByPid(long pid)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            // Here pid holds a value and the other four keys are null. This lets a handler tell a
            // parent query from a fullCode query by which key is set.
            objArgs.Add("pid", pid);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodesByPid", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodesByPid(pid);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", pid);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodesByPid", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Both pid and filter are set in the event arguments, and the filter object is the same
        /// instance that reaches the operator. A Before handler could change that object's state,
        /// but not replace it.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodesByPidFilter(long pid,Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", pid);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodesByPidFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodesByPidFilter(pid,filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", pid);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodesByPidFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Only fullCode is set, which marks this as the unfiltered fullCode query for handlers. A
        /// null fullCode shows up in the arguments the same way as an unused key.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodesByFullCode(string fullCode)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodesByFullCode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodesByFullCode(fullCode);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodesByFullCode", GetMetadataName(), EventType.After, objArgs);

            return result;
        }
        /// <summary>
        /// fullCode and filter are both carried, and the protected call receives the same two
        /// values. A handler that reassigns dictionary entries does not change what is queried.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodesByFullCodeFilter(string fullCode,Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodesByFullCodeFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodesByFullCodeFilter(fullCode, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodesByFullCodeFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// This is the only base query that sets fullCode, queryLevel and filter together.
        /// queryLevel is boxed as an int, while id and pid are boxed as long in the other events.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodes(string fullCode,int queryLevel,Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodes", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodes(fullCode, queryLevel, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodes", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// fullCode is published as null here, even though the protected method queries with an
        /// empty string. Handlers see null, not the value that reaches the operator.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.GetNodesFromRoot(int queryLevel,Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodesFromRoot", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodesFromRoot(queryLevel, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodesFromRoot", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Publishes a single-node query under BeforeTreeQuery, the same event name as the list
        /// queries. The operation name "GetNodeByFullCode" separates it from the others.
        /// </summary>
        TEntity ITreeService<TEntity>.GetNodeByFullCode(string fullCode)
        {

            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodeByFullCode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodeByFullCode(fullCode);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodeByFullCode", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// The filtered single-node lookup. If TryGetNode throws because no node or several nodes
        /// match, only the Before event will have fired.
        /// </summary>
        TEntity ITreeService<TEntity>.GetNodeByFullCodeFilter(string fullCode, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodeByFullCodeFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodeByFullCodeFilter(fullCode, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodeByFullCodeFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// The id goes under the id key as a boxed long. Move events carry their node the same way,
        /// but delete events put it under key.
        /// </summary>
        TEntity ITreeService<TEntity>.GetNodeById(long id)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", id);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "GetNodeById", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = GetNodeById(id);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", id);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "GetNodeById", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Insert, update and save events use a smaller argument set with only entity and filter.
        /// The same node instance is placed in both dictionaries, so After handlers see the object
        /// as it stands once InsertNode has returned.
        /// </summary>
        long ITreeService<TEntity>.InsertNode(TEntity node)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeInsert", "InsertNode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = InsertNode(node);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeInsert", "InsertNode", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Publishes BeforeTreeInsert and AfterTreeInsert around the filtered insert, with the
        /// filter under the filter key and the node under entity.
        /// </summary>
        long ITreeService<TEntity>.InsertNodeByFilter(TEntity node, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "BeforeTreeInsert", "InsertNodeByFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = InsertNodeByFilter(node, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "AfterTreeInsert", "InsertNodeByFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// The update events wrap the operator's UpdateNode. The returned long is the operator's
        /// result widened from a smaller integer type, as UpdateNode below shows.
        /// </summary>
        long ITreeService<TEntity>.UpdateNode(TEntity node)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeUpdate", "UpdateNode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = UpdateNode(node);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeUpdate", "UpdateNode", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Like UpdateNode, but the filter is set in the arguments and passed to the operator.
        /// </summary>
        long ITreeService<TEntity>.UpdateNodeByFilter(TEntity node,Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "BeforeTreeUpdate", "UpdateNodeByFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = UpdateNodeByFilter(node, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "AfterTreeUpdate", "UpdateNodeByFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// A save publishes the update event names BeforeTreeUpdate and AfterTreeUpdate, not a
        /// separate save event. Update handlers therefore run for saves too, and must check the
        /// operation name "SaveNode" to tell the two apart.
        /// </summary>
        long ITreeService<TEntity>.SaveNode(TEntity node)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeUpdate", "SaveNode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = SaveNode(node);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeUpdate", "SaveNode", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Shares the update events with UpdateNodeByFilter. Only the operation name
        /// "SaveNodeByFilter" distinguishes the two for a handler.
        /// </summary>
        long ITreeService<TEntity>.SaveNodeByFilter(TEntity node, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "BeforeTreeUpdate", "SaveNodeByFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = SaveNodeByFilter(node, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("entity", node);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "AfterTreeUpdate", "SaveNodeByFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Delete events use the keys key, fullCode and filter. The id travels under key, not id,
        /// unlike in the query and move events. The delete returns nothing, so the After event is
        /// the only sign that the delete finished.
        /// </summary>
        void ITreeService<TEntity>.DeleteNodeById(long id)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            // The boxed long id goes under key, and fullCode stays null. This is how a handler
            // tells a delete by id from a delete by fullCode.
            objArgs.Add("key", id);
            objArgs.Add("fullCode", null);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeDelete", "DeleteNodeById", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            DeleteNodeById(id);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", id);
            objArgs.Add("fullCode", null);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeDelete", "DeleteNodeById", GetMetadataName(), EventType.After, objArgs);
        }

        /// <summary>
        /// Sets fullCode, while key and filter stay null. This member is void, so any count the
        /// operator reports is not passed to callers.
        /// </summary>
        void ITreeService<TEntity>.DeleteNodeByFullCode(string fullCode)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", null);
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeDelete", "DeleteNodeByFullCode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            DeleteNodeByFullCode(fullCode);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", null);
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeDelete", "DeleteNodeByFullCode", GetMetadataName(), EventType.After, objArgs);
        }

        /// <summary>
        /// The filtered delete by fullCode. All three delete keys are present, and only key is
        /// null.
        /// </summary>
        void ITreeService<TEntity>.DeleteNodeByFullCodeFilter(string fullCode, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", null);
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "BeforeTreeDelete", "DeleteNodeByFullCodeFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            DeleteNodeByFullCodeFilter(fullCode, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", null);
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "AfterTreeDelete", "DeleteNodeByFullCodeFilter", GetMetadataName(), EventType.After, objArgs);
        }

        /// <summary>
        /// Move events carry id, pid and targetId together with filter. A false result from the
        /// operator still produces the After event, because only an exception skips it.
        /// </summary>
        bool ITreeService<TEntity>.MoveNode(long id, long pid,long targetId)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("id", id);
            objArgs.Add("pid", pid);
            objArgs.Add("targetId", targetId);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeMove", "MoveNode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = MoveNode(id, pid, targetId);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("id", id);
            objArgs.Add("pid", pid);
            objArgs.Add("targetId", targetId);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeMove", "MoveNode", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// Same as MoveNode, but the filter is published and then passed to the operator's MoveNode
        /// as its fourth argument.
        /// </summary>
        bool ITreeService<TEntity>.MoveNodeByFilter(long id, long pid, long targetId, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("id", id);
            objArgs.Add("pid", pid);
            objArgs.Add("targetId", targetId);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "BeforeTreeMove", "MoveNodeByFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = MoveNodeByFilter(id, pid, targetId, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("id", id);
            objArgs.Add("pid", pid);
            objArgs.Add("targetId", targetId);
            objArgs.Add("filter", filter);

            EventEngine.Publish(this, "AfterTreeMove", "MoveNodeByFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        #endregion

        #region 自定义树结构操作成员接口方法

        /// <summary>
        /// Calls the virtual QueryNode, so a subclass override runs between the two events, and the
        /// events fire whichever implementation is used.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.QueryNode(string fullCode)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "QueryNode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = QueryNode(fullCode);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "QueryNode", GetMetadataName(), EventType.After, objArgs);

            return result;

        }

        /// <summary>
        /// Publishes under the operation name "QueryNodeByFilter" and then calls the virtual
        /// method, which by default makes the same operator call as GetNodes.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.QueryNodeByFilter(string fullCode, int queryLevel, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "QueryNodeByFilter", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = QueryNodeByFilter(fullCode, queryLevel, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "QueryNodeByFilter", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// fullCode is published as null, while the default QueryFromRoot queries with an empty
        /// string. An override can pick its own start point.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.QueryFromRoot(int queryLevel, Filter filter)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "BeforeTreeQuery", "QueryFromRoot", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = QueryFromRoot(queryLevel, filter);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", queryLevel);
            objArgs.Add("filter", filter);
            objArgs.Add("id", null);
            objArgs.Add("pid", null);

            EventEngine.Publish(this, "AfterTreeQuery", "QueryFromRoot", GetMetadataName(), EventType.After, objArgs);

            return result;

        }

        /// <summary>
        /// The virtual counterpart of GetNodesByPid. The event arguments match that method, and
        /// only the operation name differs.
        /// </summary>
        IList<TEntity> ITreeService<TEntity>.QueryNodeByPid(long pid)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", pid);

            EventEngine.Publish(this, "BeforeTreeQuery", "QueryNodeByPid", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = QueryNodeByPid(pid);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("fullCode", null);
            objArgs.Add("queryLevel", null);
            objArgs.Add("filter", null);
            objArgs.Add("id", null);
            objArgs.Add("pid", pid);

            EventEngine.Publish(this, "AfterTreeQuery", "QueryNodeByPid", GetMetadataName(), EventType.After, objArgs);

            return result;
        }

        /// <summary>
        /// The events reuse the operation name "DeleteNodeByFullCode", so handlers cannot tell this
        /// call from DeleteNodeByFullCode by name. Unlike that method, this one returns the int it
        /// gets back from the virtual DeleteNode.
        /// </summary>
        int ITreeService<TEntity>.DeleteNode(string fullCode)
        {
            IDictionary<string, object> objArgs = null;

            //事件触发前参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", null);
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "BeforeTreeDelete", "DeleteNodeByFullCode", GetMetadataName(), EventType.Before, objArgs);

            //执行方法
            var result = DeleteNode(fullCode);

            //事件触发后参数
            objArgs = new Dictionary<string, object>();
            objArgs.Add("key", null);
            objArgs.Add("fullCode", fullCode);
            objArgs.Add("filter", null);

            EventEngine.Publish(this, "AfterTreeDelete", "DeleteNodeByFullCode", GetMetadataName(), EventType.After, objArgs);

            // The value returned here is whatever the virtual DeleteNode, or an override of it,
            // returned.
            return result;
        }
        #endregion

        #endregion

        #region 基类方法实现
        #region 基础树结构操作基类方法
        /// <summary>
        /// 按指定过滤条件查询实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodesByFilter(Filter filter)
        {
            // Uses the filter-only overload of QueryNodes, with no parent or fullCode restriction.
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.QueryNodes(filter);
        }

        /// <summary>
        /// 按照父实体ID查询全部子实体
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodesByPid(long pid)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // pid is a long, so overload resolution picks the pid overload rather than the
            // fullCode one. The null filter means no extra condition.
            return treeOperator.QueryNodes(pid,null);
        }

        /// <summary>
        /// 按照父实体ID查询符合过滤条件的子实体
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodesByPidFilter(long pid,Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Same operator call as GetNodesByPid, with the caller's filter in place of null.
            return treeOperator.QueryNodes(pid, filter);
        }

        /// <summary>
        /// 按照节点FullCode查询对应树
        /// </summary>
        /// <param name="fullCode"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodesByFullCode(string fullCode)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // fullCode is typed as string, so the string overload is chosen even when the value is
            // null. A literal null would not be enough to pick between the overloads.
            return treeOperator.QueryNodes(fullCode,null);
        }

        /// <summary>
        /// 按照节点FullCode查询符合过滤条件的对应树
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodesByFullCodeFilter(string fullCode,Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The filtered twin of GetNodesByFullCode. The filter goes to the same
            // string-and-filter overload.
            return treeOperator.QueryNodes(fullCode, filter);
        }

        /// <summary>
        /// 查询指定FullCode的指定级别子树，FullCode为空时，根据起初级别queryLevel从根节点查询子树
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="queryLevel"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodes(string fullCode, int queryLevel, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Uses the three-argument overload of QueryNodes. The depth limit comes entirely from
            // queryLevel, and the caller's fullCode is passed through unaltered.
            return treeOperator.QueryNodes(fullCode, queryLevel, filter);
        }

        /// <summary>
        /// 按过滤条件及指定级别从顶级查询树
        /// </summary>
        /// <param name="queryLevel"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected IList<TEntity> GetNodesFromRoot(int queryLevel, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Makes the same operator call as GetNodes, with fullCode fixed to an empty string
            // rather than null.
            return treeOperator.QueryNodes("", queryLevel, filter);
        }

        /// <summary>
        /// 按照指定FullCode查询，返回对应节点(如果节点FullCode不存在，或返回多个节点，会抛出异常)
        /// </summary>
        /// <param name="fullCode"></param>
        /// <returns></returns>
        protected TEntity GetNodeByFullCode(string fullCode)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // TryGetNode gets a null filter, which makes this the unfiltered twin of
            // GetNodeByFullCodeFilter.
            return treeOperator.TryGetNode(fullCode,null);
        }

        /// <summary>
        /// 按照指定FullCode并按照过滤条件查询，返回对应节点(如果节点FullCode不存在，不满足过滤条件或返回多个节点，会抛出异常)
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected TEntity GetNodeByFullCodeFilter(string fullCode, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Passes the filter to TryGetNode, so the match must satisfy both the fullCode and the
            // filter.
            return treeOperator.TryGetNode(fullCode, filter);
        }

        /// <summary>
        /// 按照指定ID查询，返回对应节点(如果节点ID不存在，会抛出异常)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected TEntity GetNodeById(long id)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Uses the operator's GetNode, keyed by id. The fullCode lookups above use TryGetNode
            // instead.
            return treeOperator.GetNode(id);
        }
        
        /// <summary>
        /// 基类插入实体
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected long InsertNode(TEntity node)
        {
            // Every insert, with or without a filter, creates its operator here, so an unknown
            // entity name fails before anything is written.
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The operator's insert with a null filter. InsertEntity below makes the identical
            // call, so inserts through the tree interface and through the entity service end in
            // the same place.
            return treeOperator.InsertNode(node,null);
        }

        /// <summary>
        /// 基类按过滤条件插入实体
        /// </summary>
        /// <param name="node"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected long InsertNodeByFilter(TEntity node,Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The filtered insert. The returned long is passed on unchanged to the generic member
            // and from there to callers.
            return treeOperator.InsertNode(node,filter);
        }

        /// <summary>
        /// 基类按照更新实体
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected long UpdateNode(TEntity node)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The same operator call feeds the int-returning UpdateEntity, so its result fits an
            // int and is widened to long here.
            return treeOperator.UpdateNode(node, null);
        }

        /// <summary>
        /// 基类按过滤条件更新实体
        /// </summary>
        /// <param name="node"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected long UpdateNodeByFilter(TEntity node, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The filtered update. The result is widened from the operator's type in the same way
            // as in UpdateNode.
            return treeOperator.UpdateNode(node, filter);
        }

        /// <summary>
        /// 基类按更新实体（如果实体主键为0）
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected long SaveNode(TEntity node)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The operator's SaveNode with no filter. SaveChanges below makes the same call but
            // returns the result as an int.
            return treeOperator.SaveNode(node, null);
        }

        /// <summary>
        /// 基类按过滤条件更新实体（如果实体主键为0）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected long SaveNodeByFilter(TEntity node, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The filtered save. The choice between insert and update is made inside the
            // operator's SaveNode.
            return treeOperator.SaveNode(node, filter);
        }

        /// <summary>
        /// 按节点ID删除一个节点及节点下子节点
        /// </summary>
        /// <param name="id"></param>
        protected void DeleteNodeById(long id)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Uses the id overload of the operator's DeleteNode. Its count is dropped here, while
            // DeleteEntity passes on the same call's result.
            treeOperator.DeleteNode(id);
        }

        /// <summary>
        /// 按节点FullCode删除一个节点及节点下的子节点
        /// </summary>
        /// <param name="fullCode"></param>
        protected void DeleteNodeByFullCode(string fullCode)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Makes the same operator call as the virtual DeleteNode(string) below. Here the int
            // result is dropped.
            treeOperator.DeleteNode(fullCode,null);
        }

        /// <summary>
        /// 按节点FullCode及过滤条件删除一个节点及节点下的子节点
        /// </summary>
        /// <param name="fullCode"></param>
        protected void DeleteNodeByFullCodeFilter(string fullCode,Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The filtered delete by fullCode. As with the other void deletes, the result is not
            // returned.
            treeOperator.DeleteNode(fullCode, filter);
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pid"></param>
        /// <param name="targetId"></param>
        /// <returns></returns>
        protected bool MoveNode(long id, long pid, long targetId)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The final null is the filter argument. Apart from that, this is the same operator
            // call as MoveNodeByFilter.
            return treeOperator.MoveNode(id, pid, targetId,null);
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pid"></param>
        /// <param name="targetId"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected bool MoveNodeByFilter(long id, long pid, long targetId,Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Passes all four values to the operator in the order the callers supplied them.
            return treeOperator.MoveNode(id, pid, targetId, filter);
        }
        #endregion

        #region 自定义树基类方法
        /// <summary>
        /// The virtual counterpart of GetNodesByFullCode, making the identical operator call. To
        /// change behaviour for QueryNode callers, override this method. The non-virtual Get
        /// methods are bound directly by the explicit interface members, so hiding them with new in
        /// a subclass would not affect interface callers.
        /// </summary>
        protected virtual IList<TEntity> QueryNode(string fullCode)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.QueryNodes(fullCode, null);
        }

        /// <summary>
        /// By default this makes the same call as GetNodes. Overriding it changes only the
        /// QueryNodeByFilter path.
        /// </summary>
        protected virtual IList<TEntity> QueryNodeByFilter(string fullCode, int queryLevel, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.QueryNodes(fullCode, queryLevel, filter);
        }

        /// <summary>
        /// By default this makes the same call as GetNodesFromRoot, with an empty fullCode.
        /// Non-generic and generic QueryFromRoot callers both reach this method.
        /// </summary>
        protected virtual IList<TEntity> QueryFromRoot(int queryLevel, Filter filter)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.QueryNodes("", queryLevel, filter);
        }
 
        /// <summary>
        /// By default this makes the same call as GetNodesByPid. The pid overload is chosen because
        /// pid is a long.
        /// </summary>
        protected virtual IList<TEntity> QueryNodeByPid(long pid)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.QueryNodes(pid, null);
        }

        /// <summary>
        /// The only string-based delete here that returns the operator's int. Overrides must return
        /// an int as well, and callers of DeleteNode receive it.
        /// </summary>
        protected virtual int DeleteNode(string fullCode)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.DeleteNode(fullCode, null);
        }
        #endregion

        #region 事物操作实间基类方法
        /// <summary>
        /// 插入实体对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override long InsertEntity(TEntity entity)
        {
            // Overrides the base entity-service insert, so inserts made through the base service
            // are handled by the operator's InsertNode with no filter.
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            return treeOperator.InsertNode(entity,null);
        }

        /// <summary>
        /// 按照实体部件名及实体体参数及是否强制更新，更新实体对象，
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override int UpdateEntity(TEntity entity)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The update hook for the base service. The operator's UpdateNode result is returned
            // as an int with no conversion.
            return treeOperator.UpdateNode(entity, null);
        }

        /// <summary>
        /// 按照实体部件名及实体体参数及是否强制更新，如果实体存在更新，不存在插入实体对象，
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override int SaveChanges(TEntity entity)
        {
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // The save hook for the base service, using the operator's SaveNode with no filter and
            // returning its int.
            return treeOperator.SaveNode(entity,null);
        }

        /// <summary>
        /// 按照主键删除对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override int DeleteEntity(KeyCriteria<long> key)
        {
            // Only the Key of the criteria is used, and key.Key is read without a null check, so a
            // null criteria object throws NullReferenceException before any operator is created.
            TreeOperator<TEntity> treeOperator = InitTreeOperator();
            // Goes through the id overload of DeleteNode, as DeleteNodeById does. Here the int
            // result is returned instead of dropped.
            return treeOperator.DeleteNode(key.Key);
        }
        #endregion
        #endregion
    }
}
