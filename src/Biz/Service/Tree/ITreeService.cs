/*
 * Declares two tree-node service contracts: a generic one over BaseTree-derived entities keyed by
 * long, and a non-generic one that works with BaseTree and untyped IList. Both offer the same
 * families of operations: reads by filter, parent id, full code or id; insert, update, save and
 * delete; and move. Many of these operations have a ByFilter twin that takes an extra Filter.
 * Every read method carries TransactionType.Supports and every write method
 * TransactionType.RequiredNew. Each non-obsolete method is marked Generated and none of the
 * obsolete ones is, and each obsolete method names the method to call instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Common;

namespace VALRELIO.Runtime.Biz.Service.Tree
{
    /// <summary>
    /// Generic form: the key type is fixed to long through IBaseEntityService&lt;long, TEntity&gt;,
    /// and results come back typed as TEntity or IList&lt;TEntity&gt;, so callers need no casts.
    /// </summary>
    public interface ITreeService<TEntity> : IBaseEntityService<long, TEntity> where TEntity : BaseTree
    {
        /// <summary>
        /// 按照条件查询树节点
        /// </summary>
        /// <returns>树节点信息</returns>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodesByFilter(Filter filter);

        /// <summary>
        /// 根据父节点id获取子节点，一级节点数据
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodesByPid(long pid);

        /// <summary>
        /// 根据父节点id获取子节点，一级节点数据，增加查询条件(需要配置映射的字段)
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodesByPidFilter(long pid, Filter filter);
        #region 基于FullCode的方法
        /// <summary>
        /// 根据分级码，查询节点（下一级别的节点）
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodesByFullCode(string fullCode);
        /// <summary>
        /// Filter twin of GetNodesByFullCode; GeneratedAttribute here and Generated() elsewhere are
        /// the same attribute under C# naming rules.
        /// </summary>
        [GeneratedAttribute, Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodesByFullCodeFilter(string fullCode, Filter filter);
        /// <summary>
        /// 根据分级码，查询节点
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodes(String fullCode, int queryLevel, Filter filter);

        /// <summary>
        /// 获取树节点，从Root节点开始,<param name="queryLevel">-1时，取全部</param>
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> GetNodesFromRoot(int queryLevel, Filter filter);

        /// <summary>
        /// 根据代码查询单个节点信息,查询不到返回null
        /// </summary>
        /// <returns>根据代码查询单个节点信息</returns>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        TEntity GetNodeByFullCode(string fullCode);
        /// <summary>
        /// Filter twin of GetNodeByFullCode, still returning one TEntity rather than a list.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        TEntity GetNodeByFullCodeFilter(string fullCode, Filter filter);
        #endregion

        /// <summary>
        /// 根据节点Id查询单个节点信息
        /// </summary>
        /// <returns>节点信息实体</returns>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        TEntity GetNodeById(long id);

        /// <summary>
        /// 插入节点（需要配置映射的字段）
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long InsertNode(TEntity node);

        /// <summary>
        /// Filter twin of InsertNode; like the other insert, update and save methods it returns a
        /// long.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long InsertNodeByFilter(TEntity node, Filter filter);

        /// <summary>
        /// Returns long, matching InsertNode and SaveNode, rather than the int that the obsolete
        /// DeleteNode returns.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long UpdateNode(TEntity node);

        /// <summary>
        /// Filter twin of UpdateNode.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long UpdateNodeByFilter(TEntity node, Filter filter);

        /// <summary>
        /// A third write entry point beside InsertNode and UpdateNode, with the same single-node
        /// argument and long result.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long SaveNode(TEntity node);

        /// <summary>
        /// Filter twin of SaveNode.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long SaveNodeByFilter(TEntity node, Filter filter);

        /// <summary>
        /// Deletes by id and returns nothing, unlike the obsolete DeleteNode, which returns an int.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void DeleteNodeById(long id);


        /// <summary>
        /// This is the replacement named by the obsolete DeleteNode, whose summary describes a deep
        /// delete by full code.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void DeleteNodeByFullCode(string fullCode);
        /// <summary>
        /// Filter twin of DeleteNodeByFullCode.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void DeleteNodeByFullCodeFilter(string fullCode, Filter filter);
        /// <summary>
        /// Takes the node's id, a pid and a targetId, and reports the outcome as a bool. By
        /// contrast, ISortService.Move takes only an id and a targetId and returns an int.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        bool MoveNode(long id, long pid, long targetId);

        /// <summary>
        /// Filter twin of MoveNode.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        bool MoveNodeByFilter(long id, long pid, long targetId, Filter filter);

        #region 过期

        /// <summary>
        /// 根据代码查询节点,查询不到返回空
        /// </summary>
        /// <returns>节点信息实体</returns>
        [Obsolete("本方法已过期，请使用GetNodesByFullCode方法")]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> QueryNode(String fullCode);

        /// <summary>
        /// 根据分级码，查询节点
        /// </summary>
        [Obsolete("本方法已过期，请使用GetNodes方法")]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> QueryNodeByFilter(String fullCode, int queryLevel, Filter filter);

        /// <summary>
        /// 获取树节点，从Root节点开始,<param name="queryLevel">-1时，取全部</param>
        /// </summary>
        [Obsolete("本方法已过期，请使用GetNodesFromRoot方法")]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> QueryFromRoot(int queryLevel, Filter filter);

        /// <summary>
        /// 根据父节点id获取子节点，一级节点数据
        /// </summary>
        [Obsolete("本方法已过期，请使用GetNodesByPid方法")]
        [Transaction(TransactionType.Supports)]
        IList<TEntity> QueryNodeByPid(long pid);

        /// <summary>
        /// 根据分级码进行深删除
        /// </summary>
        [Obsolete("本方法已过期，请使用DeleteNodeByFullCode方法")]
        [Transaction(TransactionType.RequiredNew)]
        int DeleteNode(String fullCode);
        #endregion

    }

    /// <summary>
    /// 树结构服务接口
    /// </summary>
    public interface ITreeService : IBaseEntityService
    {

        /// <summary>
        /// 按照条件查询树节点
        /// </summary>
        /// <returns>树节点信息</returns>
        [Transaction(TransactionType.Supports)]
        [Generated()]
        IList GetNodesByFilter(Filter filter);

        /// <summary>
        /// 根据父节点id获取子节点，一级节点数据
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList GetNodesByPid(long pid);

        /// <summary>
        /// 根据父节点id获取子节点，一级节点数据，增加查询条件(需要配置映射的字段)
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.Supports)]
        IList GetNodesByPidFilter(long pid, Filter filter);
        #region 基于FullCode的方法
        /// <summary>
        /// 根据分级码，查询节点（下一级别的节点）
        /// </summary>
        [Transaction(TransactionType.Supports)]
        [Generated()]
        IList GetNodesByFullCode(string fullCode);
        /// <summary>
        /// Non-generic filter twin; it returns an untyped IList, so callers must cast each element
        /// themselves.
        /// </summary>
        [Generated]
        [Transaction(TransactionType.Supports)]
        IList GetNodesByFullCodeFilter(string fullCode, Filter filter);
        /// <summary>
        /// 根据分级码，查询节点
        /// </summary>

        [Transaction(TransactionType.Supports)]
        [Generated()]
        IList GetNodes(String fullCode, int queryLevel, Filter filter);

        /// <summary>
        /// 获取树节点，从Root节点开始,<param name="queryLevel">-1时，取全部</param>
        /// </summary>
        [Transaction(TransactionType.Supports)]
        [Generated()]
        IList GetNodesFromRoot(int queryLevel, Filter filter);

        /// <summary>
        /// 根据代码查询单个节点信息,查询不到返回null
        /// </summary>
        /// <returns>根据代码查询单个节点信息</returns>
        [Transaction(TransactionType.Supports)]
        [Generated()]
        BaseTree GetNodeByFullCode(string fullCode);

        /// <summary>
        /// Returns BaseTree rather than a derived type, so callers needing their own entity type
        /// must cast it.
        /// </summary>
        [Generated]
        [Transaction(TransactionType.Supports)]
        BaseTree GetNodeByFullCodeFilter(string fullCode, Filter filter);
        #endregion

        /// <summary>
        /// 根据节点Id查询单个节点信息
        /// </summary>
        /// <returns>节点信息实体</returns>
        [Transaction(TransactionType.Supports)]
        [Generated()]
        BaseTree GetNodeById(long id);

        /// <summary>
        /// 插入节点（需要配置映射的字段）
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long InsertNode(BaseTree node);

        /// <summary>
        /// Mirrors the generic InsertNodeByFilter, with the node typed as BaseTree.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long InsertNodeByFilter(BaseTree node, Filter filter);

        /// <summary>
        /// Mirrors the generic UpdateNode, with the node typed as BaseTree.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long UpdateNode(BaseTree node);

        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long UpdateNodeByFilter(BaseTree node, Filter filter);

        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long SaveNode(BaseTree node);

        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long SaveNodeByFilter(BaseTree node, Filter filter);

        /// <summary>
        /// Same contract as the generic DeleteNodeById: delete by id, no result.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void DeleteNodeById(long id);

        /// <summary>
        /// Replacement named by the obsolete DeleteNode in this interface.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void DeleteNodeByFullCode(string fullCode);

        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void DeleteNodeByFullCodeFilter(string fullCode, Filter filter);

        /// <summary>
        /// Same id, pid and targetId arguments and bool result as the generic MoveNode.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        bool MoveNode(long id, long pid, long targetId);

        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        bool MoveNodeByFilter(long id, long pid, long targetId, Filter filter);

        /// <summary>
        /// SaveChanges exists only on the non-generic interface; it takes a BaseTree and returns a
        /// long like the save methods.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        long SaveChanges(BaseTree entity);

        /// <summary>
        /// UpdateEntity also exists only here, and unlike UpdateNode it returns nothing.
        /// </summary>
        [Generated()]
        [Transaction(TransactionType.RequiredNew)]
        void UpdateEntity(BaseTree entity);

        #region 过期
        /// <summary>
        /// 根据代码查询节点,查询不到返回空
        /// </summary>
        /// <returns>节点信息实体</returns>
        [Obsolete("本方法已过期，请使用GetNodes方法")]
        [Transaction(TransactionType.Supports)]
        IList QueryNode(String fullCode);

        /// <summary>
        /// 根据分级码，查询节点
        /// </summary>

        [Transaction(TransactionType.Supports)]
        [Obsolete("本方法已过期，请使用GetNodes方法")]
        IList QueryNodeByFilter(String fullCode, int queryLevel, Filter filter);

        /// <summary>
        /// 获取树节点，从Root节点开始,<param name="queryLevel">-1时，取全部</param>
        /// </summary>
        [Transaction(TransactionType.Supports)]
        [Obsolete("本方法已过期，请使用GetNodesFromRoot方法")]
        IList QueryFromRoot(int queryLevel, Filter filter);

        /// <summary>
        /// 根据父节点id获取子节点，一级节点数据
        /// </summary>
        [Transaction(TransactionType.Supports)]
        [Obsolete("本方法已过期，请使用GetNodesByPid方法")]
        IList QueryNodeByPid(long pid);

        /// <summary>
        /// 根据分级码进行深删除
        /// </summary>
        [Transaction(TransactionType.RequiredNew)]
        [Obsolete("本方法已过期，请使用DeleteNodeByFullCode方法")]
        int DeleteNode(string fullCode);
        #endregion
    }
}
