/*
 * Maintains a tree stored in one persistent entity whose properties carry tree roles (ID, PID,
 * Code, FullCode, Level, IsLeaf, OrderNo, and optionally Name, FullName, FullID) in their
 * TreePropertyKey extension value. Init turns these tags into a role-to-property map and a
 * role-to-column map. Reads go through Criteria and EntityServiceUtils, while subtree and sibling
 * updates call ITreeDataService named SQL with a copy of the column map plus TableName. Full
 * codes, names and IDs join levels with a splitter, "." unless the entity's own TreePropertyKey
 * value sets another. Write methods first check that the roles they use are mapped.
 */
namespace VALRELIO.Runtime.Biz.Service.Tree
{
    using VALRELIO.Runtime.Biz.Query;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.DataObject;
    using VALRELIO.Runtime.DataObject.Entity;
    using VALRELIO.Runtime.EntityService;
    using VALRELIO.Runtime.EntityService.Query;
    using VALRELIO.Runtime.Metadata.Model.Entity;
    using VALRELIO.Runtime.NamedSql;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 树形操作器，对树形相关的操作
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TreeOperator<T> where T : IBaseEntity
    {
        /// <summary>
        /// Role keys: the values a persistent property may carry under TreePropertyKey to serve as
        /// that tree column. They are also the keys of _properDict and _tableParams.
        /// </summary>
        private const string ID = "ID";

        private const string PID = "PID";

        private const string NAME = "Name";

        private const string CODE = "Code";

        private const string FULLID = "FullID";

        private const string FULLCODE = "FullCode";

        private const string FULLNAME = "FullName";

        private const string ISLEAF = "IsLeaf";

        private const string LEVEL = "Level";

        private const string ORDERNO = "OrderNo";

        /// <summary>
        /// Default level splitter, used while _splitter is null.
        /// </summary>
        private const string SPLITTER = ".";

        /// <summary>
        /// Extension data key read in two places: on each property it names the tree role, and on
        /// the entity itself it names the splitter.
        /// </summary>
        private const string TREE_PROPERTY_KEY = "TreePropertyKey";

        private readonly static IGTPLog logger = VALRELIOLogManager.GetLogger<TreeOperator<T>>();

        /// <summary>
        /// Default sort for tree queries, OrderNo then PID ascending, built once at the end of
        /// Init.
        /// </summary>
        private PropertySort[] _simpleOrder = null;

        private IPersistentEntityInfo _entity = null;

        private string _dataSourceName = null;

        /// <summary>
        /// Null means the default splitter applies; see Splitter.
        /// </summary>
        private string _splitter = null;

        /// <summary>
        /// Persistent properties that carry a tree role, keyed by that role value; built in Init
        /// and read only by InnerInit.
        /// </summary>
        private IDictionary<string, IPersistentPropertyInfo> _propertyExtDatas = null;

        /// <summary>
        /// All persistent properties of the entity keyed by property name, used by GetProperty when
        /// its argument is not a known role.
        /// </summary>
        private IDictionary<string, IPersistentPropertyInfo> _propertys = null;

        /// <summary>
        /// Role key, or an already looked-up property name, mapped to the property name. It is
        /// filled by InnerInit and extended by GetProperty.
        /// </summary>
        private IDictionary<string, string> _properDict = null;

        /// <summary>
        /// Role key mapped to column name, plus "TableName" mapped to the physical table. Each
        /// named SQL call copies this dictionary before adding its own parameters, so per-call
        /// entries never land here.
        /// </summary>
        private IDictionary<string, object> _tableParams = null;

        /// <summary>
        /// Set in Init when the FullName or FullID role is mapped. These switch on the optional
        /// path handling in insert, save, update, move and the projection.
        /// </summary>
        private bool _haveFullName = false;

        private bool _haveFullID = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="entity">绑定的持久化元数据实体</param>
        /// <param name="dataSourceName">数据源名</param>
        public TreeOperator(IPersistentEntityInfo entity, string dataSourceName)
        {
            // Init does all setup. An entity lacking a role is not rejected here but by the first
            // method that checks for that role.
            this.Init(entity, dataSourceName);
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="entityName">绑定的持久化元数据实体名</param>
        /// <param name="dataSourceName">数据源名</param>
        public TreeOperator(string entityName, string dataSourceName)
        {
            // The entity is looked up by name in the metadata engine. An unknown name is logged
            // and raised as ENTITY_NOT_FOUND_BY_ENTITYNAME before any field is set.
            IPersistentEntityInfo entity = MetadataHelper.GetEngine().TryGetObject<IPersistentEntityInfo>(entityName);
            if (entity == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "根据实体名称未找到对应实体");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ENTITY_NOT_FOUND_BY_ENTITYNAME, entityName);
            }
            this.Init(entity, dataSourceName);
        }

        /// <summary>
        /// 数据源名
        /// </summary>
        public string DataSourceName
        {
            get { return this._dataSourceName; }

            // Changing the data source affects every later query and named SQL call of this
            // instance.
            set { this._dataSourceName = value; }
        }

        /// <summary>
        /// 层级分隔符
        /// </summary>
        public string Splitter
        {
            get
            {
                // A null field falls back to ".", so assigning null restores the default.
                if (this._splitter != null)
                {
                    return this._splitter;
                }
                else
                {
                    return SPLITTER;
                }
            }

            set { this._splitter = value; }
        }

        /// <summary>
        /// 顺序属性名
        /// </summary>
        public string OrderNoProperty
        {
            // Each role property resolves through GetProperty and yields the mapped property name,
            // or an empty string when no property carries the role. Callers use PropertyExist to
            // reject the empty case before relying on the name.
            get { return GetProperty(ORDERNO); }
        }

        /// <summary>
        /// 编码属性名
        /// </summary>
        public string CodeProperty
        {
            get { return GetProperty(CODE); }
        }

        /// <summary>
        /// ID属性名
        /// </summary>
        public string IDProperty
        {
            get { return GetProperty(ID); }
        }

        /// <summary>
        /// 是否是叶子节点属性名
        /// </summary>
        public string IsLeafProperty
        {
            get { return GetProperty(ISLEAF); }
        }

        /// <summary>
        /// level属性名
        /// </summary>
        public string LevelProperty
        {
            get { return GetProperty(LEVEL); }
        }

        /// <summary>
        /// PID属性名
        /// </summary>
        public string PIDProperty
        {
            get { return GetProperty(PID); }
        }

        /// <summary>
        /// FullCode属性名
        /// </summary>
        public string FullCodeProperty
        {
            get { return GetProperty(FULLCODE); }
        }

        /// <summary>
        /// FullID属性名
        /// </summary>
        public string FullIDProperty
        {
            get { return GetProperty(FULLID); }
        }

        /// <summary>
        /// FullName属性名
        /// </summary>
        public string FullNameProperty
        {
            get { return GetProperty(FULLNAME); }
        }

        /// <summary>
        /// Name属性名
        /// </summary>
        public string NameProperty
        {
            get { return GetProperty(NAME); }
        }


        /// <summary>
        /// 获取属性名
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private string GetProperty(string propertyName)
        {
            // A mapped role, or a name cached by an earlier call, is answered from _properDict.
            if (_properDict.ContainsKey(propertyName))
            {
                return _properDict[propertyName];
            }

            // Otherwise the argument is treated as a plain property name: its column and name are
            // cached under the argument, and the argument itself is returned. PropertyExist
            // depends on this, since the names it receives were already resolved by the role
            // properties. Any other input, including an empty string, yields an empty string.
            if (_propertys.ContainsKey(propertyName))
            {
                _tableParams.Add(propertyName, _propertys[propertyName].ColumnName);
                _properDict.Add(propertyName, _propertys[propertyName].Name);
                return propertyName;
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据树形编码获取树形实体的集合
        /// </summary>
        /// <param name="fullCode">树形编码</param>
        /// <param name="filter">查询条件</param>
        /// <returns>树节点集合</returns>
        public IList<T> QueryNodes(string fullCode, Filter filter)
        {
            // Level -1 means no depth bound. The code match is fullCode plus splitter, so the node
            // named by fullCode is not itself in the result.
            return QueryNodes(fullCode, -1, filter);
        }

        /// <summary>
        /// 根据树形父节点ID获取树形结构的集合
        /// </summary>
        /// <param name="pid">树形父节点</param>
        /// <param name="filter">查询条件</param>
        /// <returns>树节点集合</returns>
        public IList<T> QueryNodes(long pid, Filter filter)
        {
            // Children of one parent: PID equality is combined with the caller's filter and sent
            // through the unbounded overload.
            return this.QueryNodes(Filter.Equal(PIDProperty, pid) & filter);
        }

        /// <summary>
        /// 根据树形编码获取树形实体的集合
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <returns>树节点集合</returns>
        public IList<T> QueryNodes(Filter filter)
        {
            // An empty full code and level -1 add no code or level condition, so only the caller's
            // filter and the default sort apply.
            return QueryNodes(string.Empty, -1, filter);
        }

        /// <summary>
        /// 根据树形编码获取树形实体的集合
        /// </summary>
        /// <param name="fullCode">树形编码</param>
        /// <param name="queryLevel"> 默认值(-1)查询所有子节点，大于0是查询树形第queryLevel的节点</param>
        /// <param name="filter">查询条件</param>
        /// <returns>树节点集合</returns>
        public IList<T> QueryNodes(string fullCode, int queryLevel, Filter filter)
        {
            // FullCode, Level, OrderNo and PID must be mapped; a missing role throws
            // PROPERTY_IS_NULL.
            PropertyExist(FullCodeProperty, LevelProperty, OrderNoProperty, PIDProperty);
            Filter queryFilter = null;
            // queryLevel is a depth limit. With no full code the bound is absolute: 2 returns
            // levels 1 and 2. With a full code the start node is loaded (GetNode throws if it is
            // absent) and its level is added. For example, "A.B" at level 2 with queryLevel 1
            // gives a bound of 3, which returns only its children.
            if (queryLevel > 0)
            {
                if (fullCode == string.Empty)
                {
                    queryFilter = GetFilter(fullCode, queryLevel, filter);
                }
                else
                {
                    T node = GetNode(fullCode, null);
                    int level = node.GetInteger(LevelProperty);
                    queryFilter = GetFilter(fullCode, level + queryLevel, filter);
                }
            }
            else
            {
                // Zero or a negative queryLevel imposes no level bound.
                queryFilter = GetFilter(fullCode, -1, filter);
            }
            Criteria criteria = new Criteria().SetFilter(queryFilter).AddSorts(_simpleOrder);
            return QueryNodes(criteria);
        }

        /// <summary>
        /// 根据查询条件获取树形实体的集合
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <param name="projections">查询的投影</param>
        /// <returns>树节点集合</returns>
        public IList<T> QueryNodes(Criteria criteria, ProjectionLookup projections = null)
        {
            // The criteria's sorts are kept in the query; projections, when given, are passed on
            // unchanged.
            return EntityServiceUtils.SelectEntityList<T>(_dataSourceName, CreateQuery(criteria, true), projections);
        }

        /// <summary>
        /// 获取指定全编码的对象节点,如果获取不到则会抛出异常。
        /// </summary>
        /// <param name="fullcode">树节点全编码</param>
        /// <returns>返回查询出来符合的树节点</returns>
        public T GetNode(string fullcode, Filter filter = null)
        {
            var result = TryGetNode(fullcode, filter);
            if (result == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "根据编码未找到对应实体");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ENTITY_NOT_FOUND_BY_CODE, fullcode);
            }
            return result;
        }

        /// <summary>
        /// 获取指定全编码的对象节点,如果获取不到则返回null。
        /// </summary>
        /// <param name="fullcode">树节点全编码</param>
        /// <returns>返回查询出来符合的树节点</returns>
        public T TryGetNode(string fullcode, Filter filter = null)
        {
            // Exact full-code match ANDed with the caller's filter, using the default sort and the
            // tree properties from CreateProjection. If several rows match, the first by OrderNo
            // then PID is returned.
            filter = GetCodeFilter(fullcode, false) & filter;
            Criteria criteria = new Criteria().SetFilter(filter).AddSorts(_simpleOrder);
            var result = QueryNodes(criteria, CreateProjection());
            return result.Count != 0 ? result[0] : default(T);
        }

        /// <summary>
        /// 通过ID获取树对象，如果获取不到则会抛出异常。
        /// </summary>
        /// <param name="id">树ID</param>
        /// <returns>根据ID查询的树节点</returns>
        public T GetTreeNode(long id)
        {
            var result = TryGetTreeNode(id);
            if (result == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "根据ID未找到相应的树实体,id:[" + id + "]");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ENTITY_NOT_FOUND_BY_ID, id);
            }
            return result;
        }

        /// <summary>
        /// 通过ID获取树对象，如果获取不到则返回null。
        /// </summary>
        /// <param name="id">树ID</param>
        /// <returns> 根据ID获取的树对象</returns>
        public T TryGetTreeNode(long id)
        {
            // Reads by primary key (entity full name plus id) instead of by query, so no filter or
            // sort is involved. The projection asks for the tree properties.
            IEntityKey key = new LongKey(_entity.FullName, id);
            return EntityServiceUtils.SelectEntity<T>(this.DataSourceName,key,CreateProjection());
        }

        /// <summary>
        /// 根据条件查询满足条件的节点及该节点所有的子节点。会把子节点的结构信息包含查询结果中。
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <returns>返回符合查询条件的节点树</returns>
        public IList<T> QueryNodeWithAllChild(Filter filter)
        {
            // First pass: find the nodes matching the filter and collect their full codes.
            Criteria criteria = new Criteria().SetFilter(filter).AddSorts(_simpleOrder);
            IList<T> nodes = QueryNodes(criteria, CreateProjection());
            IList<string> fullCodes = new List<string>();
            foreach (var node in nodes)
            {
                fullCodes.Add(node.GetString(FullCodeProperty));
            }
            // Codes lying under another matched code are dropped, so each subtree is requested
            // once. For example, matches "A", "A.1" and "B" leave "A" and "B".
            IList<string> pathCodes = RemoveDescendantCodes(fullCodes);

            if (pathCodes.Count > 0)
            {

                GroupFilter groupFilter = new GroupFilter(GroupFilterType.Or);
                foreach (var item in pathCodes)
                {
                    // The node itself, and a left-like match on the full code plus the splitter: for
                    // "A", "A." selects the rows under "A".
                    groupFilter.AddFilter(Filter.Equal(FullCodeProperty, item));
                    groupFilter.AddFilter(Filter.Like(FullCodeProperty, item + this.Splitter, null, MatchMode.LeftLike));
                }

                // Second pass through the unbounded overload, which checks the roles and applies
                // the default sort. Unlike the first pass, no projection is given.
                return QueryNodes(string.Empty, -1, groupFilter);
            }
            // When the filter matched no nodes, nothing is returned.
            return new List<T>();
        }



        /// <summary>
        /// 获取指定Id的节点
        /// </summary>
        /// <param name="id">树节点id</param>
        /// <returns>返回查询出来符合的树节点</returns>
        [Obsolete("本方法已过期，请使用GetTreeNode方法")]
        public T GetNode(long id)
        {
            var result = TryGetNode(id);
            if (result == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "根据编码未找到对应实体");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ENTITY_NOT_FOUND_BY_ID, id);
            }
            return result;
        }

        /// <summary>
        /// 获取指定Id的节点
        /// </summary>
        /// <param name="id">树节点ID</param>
        /// <returns>返回查询出来符合的树节点</returns>
        [Obsolete("本方法已过期，请使用TryGetTreeNode方法")]
        public T TryGetNode(long id)
        {
            // Goes through QueryNodes(Filter), so FullCode, Level, OrderNo and PID must be mapped
            // even though only ID is filtered.
            var result = QueryNodes(GetIdFilter(id));
            return result != null ? (result.Count != 0 ? result[0] : default(T)) : default(T);
        }

        /// <summary>
        /// 插入树形节点：PID 为 0 或空时是顶级节点，父节点由 PID 找出，排在父节点的最后一个子节点之后。
        /// </summary>
        /// <param name="entity">树形节点实体</param>
        /// <param name="filter">搜索条件</param>
        /// <returns>新节点的 ID</returns>
        public long InsertNode(T entity, Filter filter)
        {
            // Only PID is checked here; the overload checks the remaining roles.
            PropertyExist(PIDProperty);
            // An unset PID counts as 0, the top level.
            long pid = entity.Get(PIDProperty) == null ? 0 : entity.GetLong(PIDProperty);
            // For a top-level node the entity itself is passed as parent, and the overload
            // recognises this by reference as no parent. Otherwise the parent is loaded by ID, and
            // a missing one raises TREE_PARENT_ENTITY_NOT_FOUND_BY_ID.
            T parent = pid == 0 ? entity : TryGetTreeNode(pid);
            if (parent == null)
            {
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.TREE_PARENT_ENTITY_NOT_FOUND_BY_ID, pid);
            }
            // autoOrderNo is true, so the node goes after its last sibling.
            return InsertNode(entity, parent, true, filter);
        }

        /// <summary>
        /// 在父节点下插入树形节点；父节点是节点自己时插入顶级节点。编码在同一父节点下不能重复，也不能含分隔符；
        /// 全编码、层级（顶级为 1）、全名称、全 ID 由父节点得出；autoOrderNo 为 true 时排在最后一个子节点之后，
        /// 否则用节点自己的顺序号。新节点是叶子节点，父节点不再是叶子节点。
        /// </summary>
        /// <param name="entity">树形节点实体</param>
        /// <param name="parentEntity">父节点</param>
        /// <param name="autoOrderNo">是否自动取顺序号</param>
        /// <param name="filter">搜索条件</param>
        /// <returns>新节点的 ID</returns>
        public long InsertNode(T entity, T parentEntity, bool autoOrderNo, Filter filter)
        {
            // Name is required here even when FullName is not mapped.
            PropertyExist(IDProperty, NameProperty, CodeProperty, IsLeafProperty, FullCodeProperty, LevelProperty, OrderNoProperty, PIDProperty);
            // Rejects a null entity before any property is read from it.
            ValidatorProperty("IGTPEntity", entity);
            string code = entity.GetString(CodeProperty);
            // The code must be non-empty without leading or trailing whitespace. It also may not
            // contain the splitter, because the splitter separates levels in FullCode.
            ValidatorProperty(CodeProperty, code);
            if (code.Contains(this.Splitter))
            {
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.INSERT_ENTITY_CODE_ERROR, code, this.Splitter);
            }
            // Parent being the entity itself means top level: parent becomes null and PID 0.
            T parent = ReferenceEquals(parentEntity, entity) ? default(T) : parentEntity;
            long pid = parent == null ? 0 : parent.GetLong(IDProperty);
            ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
            // Sibling duplicate check under the same PID, where top-level nodes share PID 0. It
            // runs before anything is written.
            ValidatorCodeRepeat(treeDataService, pid, code, filter);

            entity.Set(PIDProperty, pid);
            // Paths derive from the parent. Parent FullCode "A.B" at level 2 with code "C" gives
            // FullCode "A.B.C" and level 3; a top-level node gets its code as FullCode and level
            // 1.
            entity.SetString(FullCodeProperty, parent == null ? code : parent.GetString(FullCodeProperty) + this.Splitter + code);
            entity.Set(LevelProperty, parent == null ? 1 : parent.GetInteger(LevelProperty) + 1);
            if (autoOrderNo)
            {
                // The next order is the current sibling maximum plus one. With no siblings the
                // maximum reads as 0, so the first child gets 1.
                entity.Set(OrderNoProperty, GetMaxOrderByPid(treeDataService, pid, filter) + 1);
            }
            // A new node has no children yet.
            entity.Set(IsLeafProperty, true);
            if (_haveFullName)
            {
                string name = entity.GetString(NameProperty);
                entity.SetString(FullNameProperty, parent == null ? name : parent.GetString(FullNameProperty) + this.Splitter + name);
            }
            // FullID needs the database ID, so it is built only after the insert has filled the ID
            // property. It is then written with a second save.
            EntityServiceUtils.InsertEntity(_dataSourceName, entity);
            long id = entity.GetLong(IDProperty);
            if (_haveFullID)
            {
                entity.SetString(FullIDProperty, parent == null ? id.ToString() : parent.GetString(FullIDProperty) + this.Splitter + id);
                EntityServiceUtils.SaveEntityChanges(_dataSourceName, entity);
            }
            // The in-memory parent's IsLeaf decides whether the stored parent is switched to
            // non-leaf. The parent object passed in is not modified.
            if (parent != null && parent.GetBoolean(IsLeafProperty))
            {
                UpdateIsleaf(treeDataService, pid, false, filter);
            }
            return id;
        }

        /// <summary>
        /// 保存树形节点，如果指定了搜索条件，只有搜索到的节点才能进行更改操作，否则抛出异常。
        /// </summary>
        /// <param name="entity">树形节点实体</param>
        /// <param name="filter">搜索条件</param>
        /// <returns>保存的数量</returns>
        public int SaveNode(T entity, Filter filter)
        {
            PropertyExist(IDProperty, NameProperty, CodeProperty, IsLeafProperty, FullCodeProperty, LevelProperty, OrderNoProperty, PIDProperty);
            long id = entity.GetLong(IDProperty);
            ValidatorProperty(IDProperty, id);
            ValidatorProperty("IGTPEntity", entity);
            // The stored node is the reference for the checks below; GetTreeNode throws if the ID
            // is unknown.
            T oldEntity = GetTreeNode(id);
            // PID, FullCode and Level cannot be changed through a save. Only properties in the
            // change summary are compared, and a changed value must equal the stored one.
            SaveValidatorProperty(PIDProperty, entity, oldEntity);
            SaveValidatorProperty(FullCodeProperty, entity, oldEntity);
            SaveValidatorProperty(LevelProperty, entity, oldEntity);
            if (_haveFullName)
            {
                SaveValidatorProperty(FullNameProperty, entity, oldEntity);
                // A changed Name is passed to UpdateName's named SQL, then the node's FullName is
                // rebuilt from its old parent path. For example, old FullName "Root.Dept" with new
                // name "Sales" gives "Root.Sales".
                if (entity.GetChangeSummary().ChangedProperties.Any(str => str.Equals(NameProperty)))
                {
                    string name = entity.GetString(NameProperty);
                    ValidatorProperty(NameProperty, name);
                    UpdateName(name, oldEntity, filter);
                    string parentName = GetParentCodeOrName(oldEntity.GetString(FullNameProperty));
                    string newFullName = parentName == string.Empty ? name : string.Format("{0}{1}{2}", parentName, this.Splitter, name);
                    entity.SetString(FullNameProperty, newFullName);
                }
            }
            // A new code must be unique among the siblings under the current parent. Passing the
            // node's own id leaves the node itself out of the check.
            if (entity.GetChangeSummary().ChangedProperties.Any(str => str.Equals(CodeProperty)))
            {
                string code = entity.GetString(CodeProperty);
                ValidatorProperty(CodeProperty, code);
                ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
                ValidatorCodeRepeat(treeDataService, oldEntity.GetLong(PIDProperty), code, filter, id);
                // UpdateCode's named SQL runs before the entity is saved. The node's FullCode is
                // then rebuilt like FullName: "A.B" with code "C" becomes "A.C".
                UpdateCode(code, oldEntity, filter);
                string parentCode = GetParentCodeOrName(oldEntity.GetString(FullCodeProperty));
                string newFullCode = parentCode == string.Empty ? code : string.Format("{0}{1}{2}", parentCode, this.Splitter, code);
                entity.SetString(FullCodeProperty, newFullCode);
            }
            // Returns the count reported by SaveEntityChanges.
            return EntityServiceUtils.SaveEntityChanges(_dataSourceName, entity);
        }

        /// <summary>
        /// 直接更新树形节点实体
        /// </summary>
        /// <param name="entity">树节点实体</param>
        /// <returns></returns>
        public int UpdateNode(T entity, Filter filter)
        {
            PropertyExist(IDProperty, NameProperty, CodeProperty, IsLeafProperty, FullCodeProperty, LevelProperty, OrderNoProperty, PIDProperty);
            long id = entity.GetLong(IDProperty);
            ValidatorProperty(IDProperty, id);
            // Unlike SaveNode, which compares only changed properties, each protected value here
            // is compared with the stored node. The entity must therefore carry the stored PID,
            // FullCode and Level, and FullName when it is mapped.
            T oldEntity = GetTreeNode(id);
            ValidatorProperty("IGTPEntity", entity);
            UpdateValidatorProperty(PIDProperty, entity, oldEntity);
            UpdateValidatorProperty(FullCodeProperty, entity, oldEntity);
            UpdateValidatorProperty(LevelProperty, entity, oldEntity);
            // Code must be non-empty without surrounding whitespace; OrderNo and IsLeaf are passed
            // through the same null check.
            ValidatorProperty(CodeProperty, entity.GetString(CodeProperty));
            ValidatorProperty(OrderNoProperty, entity.GetInteger(OrderNoProperty));
            ValidatorProperty(IsLeafProperty, entity.GetBoolean(IsLeafProperty));

            if (_haveFullName)
            {
                UpdateValidatorProperty(FullNameProperty, entity, oldEntity);
                ValidatorProperty(NameProperty, entity.GetString(NameProperty));
                string newName = entity.GetString(NameProperty);
                string oldName = oldEntity.GetString(NameProperty);
                // Name and code changes are found by comparing with the stored node rather than
                // through the change summary, then handled as in SaveNode.
                if (newName != oldName)
                {
                    UpdateName(newName, oldEntity, filter);
                    string parentName = GetParentCodeOrName(oldEntity.GetString(FullNameProperty));
                    string newFullName = parentName == string.Empty ? newName : string.Format("{0}{1}{2}", parentName, this.Splitter, newName);
                    entity.SetString(FullNameProperty, newFullName);
                }
            }
            string code = entity.GetString(CodeProperty);
            string oldCode = oldEntity.GetString(CodeProperty);
            if (code != oldCode)
            {
                ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
                // The node's own id is excluded from the sibling duplicate check, so keeping its
                // place under the same parent is not a clash.
                ValidatorCodeRepeat(treeDataService, oldEntity.GetLong(PIDProperty), code, filter, id);
                UpdateCode(code, oldEntity, filter);
                string parentCode = GetParentCodeOrName(oldEntity.GetString(FullCodeProperty));
                string newFullCode = parentCode == string.Empty ? code : string.Format("{0}{1}{2}", parentCode, this.Splitter, code);
                entity.SetString(FullCodeProperty, newFullCode);
            }
            return EntityServiceUtils.UpdateEntity(_dataSourceName, entity);
        }

        /// <summary>
        /// 移动树形节点
        /// </summary>
        /// <param name="id">被移动的树形节点的id</param>
        /// <param name="pid">移动后的pid</param>
        /// <param name="targetId">移动后的树形节点的id</param>
        /// <param name="filter">搜索条件过滤器</param>
        /// <returns>是否移动成功</returns>
        public bool MoveNode(long id, long pid, long targetId, Filter filter)
        {
            PropertyExist(IDProperty, NameProperty, CodeProperty, IsLeafProperty, FullCodeProperty, LevelProperty, OrderNoProperty, PIDProperty);
            ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
            // The node is loaded first to get its old PID, code and full code; GetTreeNode throws
            // on an unknown id.
            T node = GetTreeNode(id);
            var oldPid = node.GetLong(PIDProperty);
            var code = node.GetString(CodeProperty);
            // A code clash is only possible when the parent changes. The node is not yet under the
            // new parent, so no id is excluded.
            if (oldPid != pid)
            {
                this.ValidatorCodeRepeat(treeDataService, pid, code, filter);
            }
            string fullcode = node.GetString(FullCodeProperty);
            bool allUpdated = true;
            int updatedCount = 0;
            int orderNo = 0;
            // With a positive targetId the node takes the target's OrderNo, and UpdateOrderByPid
            // runs for that position under the new parent. Otherwise the node goes after the last
            // child (maximum OrderNo plus 1). Each named SQL call must report at least one row, or
            // allUpdated turns false.
            if (targetId > 0)
            {
                T target = GetTreeNode(targetId);
                orderNo = target.GetInteger(OrderNoProperty);
                updatedCount = UpdateOrdeByPid(treeDataService, pid, orderNo, filter);
                allUpdated = allUpdated && (updatedCount > 0);
            }
            else
            {
                orderNo = GetMaxOrderByPid(treeDataService, pid, filter) + 1;
            }
            // Sets the node's PID and OrderNo in one statement.
            updatedCount = UpdatePidAndOrde(treeDataService, pid, orderNo, id, filter);
            allUpdated = allUpdated && (updatedCount > 0);

            // Paths and levels are only rewritten when the parent changes.
            if (oldPid != pid)
            {
                IDictionary<string, object> newparams = new Dictionary<string, object>(_tableParams);
                // Prefixes include the trailing splitter and are empty for the top level (PID 0).
                // Moving "A.X" from "A" to "B.C" gives oldCodePrefix "A.", newCodePrefix "B.C."
                // and newParentCode "B.C". The parent nodes are loaded again for each prefix.
                string newParentCode = pid == 0 ? "" : this.GetTreeNode(pid).GetString(FullCodeProperty);
                string newCodePrefix = pid == 0 ? "" : this.GetTreeNode(pid).GetString(FullCodeProperty) + this.Splitter;
                string oldCodePrefix = oldPid == 0 ? "" : this.GetTreeNode(oldPid).GetString(FullCodeProperty) + this.Splitter;
                newparams.Add("newParentCode", newParentCode);
                newparams.Add("newCodePrefix", newCodePrefix);
                newparams.Add("oldCodePrefix", oldCodePrefix);

                if (_haveFullName)
                {
                    string newNamePrefix = pid == 0 ? "" : this.GetTreeNode(pid).GetString(FullNameProperty) + this.Splitter;
                    string oldNamePrefix = oldPid == 0 ? "" : this.GetTreeNode(oldPid).GetString(FullNameProperty) + this.Splitter;
                    newparams.Add("newNamePrefix", newNamePrefix);
                    newparams.Add("oldNamePrefix", oldNamePrefix);
                    // The _haveFullName and _haveFullID entries are added only when the flag is
                    // true.
                    newparams.Add("_haveFullName", _haveFullName);
                }

                if (_haveFullID)
                {
                    string newIDPrefix = pid == 0 ? "" : this.GetTreeNode(pid).GetString(FullIDProperty) + this.Splitter;
                    string oldIDPrefix = oldPid == 0 ? "" : this.GetTreeNode(oldPid).GetString(FullIDProperty) + this.Splitter;
                    newparams.Add("newIDPrefix", newIDPrefix);
                    newparams.Add("oldIDPrefix", oldIDPrefix);
                    newparams.Add("_haveFullID", _haveFullID);
                }

                // The node's full code from before the move is passed with the prefixes to
                // UpdateCodeLevel.
                newparams.Add("fullcode", fullcode);
                newparams.Add("splitter", this.Splitter);
                if (filter != null)
                {
                    string condition = filter.ToCondition().ToGSQLString(this._entity);
                    newparams.Add("dynamicCondition", condition);
                }

                updatedCount = treeDataService.UpdateCodeLevel(newparams);
                allUpdated = allUpdated && (updatedCount > 0);

                // After the move, the old parent becomes a leaf if no children remain. The new
                // parent stops being a leaf when the moved node is its only child. Both counts use
                // the caller's filter.
                if (GetChildCount(treeDataService, oldPid, filter) == 0)
                    UpdateIsleaf(treeDataService, oldPid, true, filter);

                if (GetChildCount(treeDataService, pid, filter) == 1)
                    UpdateIsleaf(treeDataService, pid, false, filter);
            }

            // Any statement that reported zero rows ends in a generic Exception. It is raised only
            // after all the statements above have been issued; success returns true.
            if (!allUpdated)
            {
                throw new Exception("treeNode move faild ");
            }
            else
            {
                return allUpdated;
            }
        }

        /// <summary>
        /// 删除TreeNode节点
        /// </summary>
        /// <param name="fullcode">树形编码</param>
        /// <param name="filter">筛选条件</param>
        /// <returns>删除的数量</returns>
        public int DeleteNode(string fullcode, Filter filter)
        {
            PropertyExist(IDProperty, IsLeafProperty, FullCodeProperty, PIDProperty);
            ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
            // DeleteTree receives the full code and the splitter, under the key "Splitter" rather
            // than the "splitter" used elsewhere, plus the filter as a GSQL condition.
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("fullcode", fullcode);
            param.Add("Splitter", this.Splitter);
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            int result = treeDataService.DeleteTree(param);

            // If nothing was deleted, the parent is left as it is.
            if (result == 0)
            {
                return result;
            }

            // The parent code is the full code cut at its last splitter, so "A.B" gives "A". A
            // top-level code has no splitter, and then there is no parent to update.
            string parentFullCode = GetParentCode(fullcode);
            if (string.IsNullOrEmpty(parentFullCode))
            {
                return result;
            }

            // The parent is looked up by exact code without the caller's filter. If it is not
            // found, the delete count is returned unchanged.
            T parentNode = TryGetNode(parentFullCode);
            if (parentNode == null)
            {
                return result;
            }

            // The parent becomes a leaf once no children remain under the filter.
            if (GetChildCount(treeDataService, parentNode.GetLong(IDProperty), filter) == 0)
            {
                UpdateIsleaf(treeDataService, parentNode.GetLong(IDProperty), true, filter);
            }

            return result;
        }

        /// <summary>
        /// 删除TreeNode节点
        /// </summary>
        /// <param name="id">树节点id</param>
        /// <returns>删除的数量</returns>
        public int DeleteNode(long id)
        {
            // An unknown id deletes nothing and returns 0. Otherwise the node's subtree is deleted
            // by full code with no filter.
            T node = TryGetTreeNode(id);
            if (node == null)
            {
                return 0;
            }
            else
            {
                return DeleteNode(node.GetString(FullCodeProperty), null);
            }
        }

        /// <summary>
        /// 更新树节点的编码
        /// </summary>
        /// <param name="code">草根节点的编码</param>
        /// <param name="oldEntity">节点的实体信息</param> 
        /// <param name="filter">筛选条件</param>
        private void UpdateCode(string code, T oldEntity, Filter filter)
        {
            // The stored FullCode and Code must be non-empty without surrounding whitespace, or
            // ARGUMENT_IS_NULL_OR_EMPTY is thrown.
            string oldFullCode = oldEntity.GetString(FullCodeProperty);
            ValidatorProperty("oldFullCode", oldFullCode);
            string oldCode = oldEntity.GetString(CodeProperty);
            ValidatorProperty("oldCode", oldCode);
            // Nothing happens for an empty or unchanged code.
            if (!string.IsNullOrEmpty(code) && !oldCode.Equals(code))
            {
                // The new full code replaces the last segment: "A.B" with code "C" gives "A.C". A
                // top-level node, whose code equals its full code, gets just "C".
                string newParentCode = string.Empty;
                //当节点为顶级节点时
                if (oldCode.Equals(oldFullCode))
                {
                    //设置newParentCode为新的值
                    newParentCode = code;
                }
                else
                {
                    //设置newParentCode为新的值
                    newParentCode = string.Format("{0}{1}{2}", GetParentCodeOrName(oldFullCode), this.Splitter, code);
                }
                ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
                // Copying _tableParams keeps the shared column map free of per-call entries. The
                // statement receives this node's old and new full code and the splitter.
                IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
                param.Add("newParentCode", newParentCode);
                param.Add("oldParentCode", oldFullCode);
                param.Add("splitter", this.Splitter);

                if (filter != null)
                {
                    string condition = filter.ToCondition().ToGSQLString(this._entity);
                    param.Add("dynamicCondition", condition);
                }
                treeDataService.UpdateCode(param);
            }
        }

        /// <summary>
        /// 更新树节点的名称
        /// </summary>
        /// <param name="name">草根节点的名称</param>
        /// <param name="oldEntity">节点的实体信息</param> 
        /// <param name="filter"></param>
        private void UpdateName(string name, T oldEntity, Filter filter)
        {
            string oldFullName = oldEntity.GetString(FullNameProperty);
            ValidatorProperty("oldFullName", oldFullName);
            string oldName = oldEntity.GetString(NameProperty);
            ValidatorProperty("oldName", oldName);
            if (!string.IsNullOrEmpty(name) && !oldName.Equals(name))
            {
                // Same steps as UpdateCode, applied to Name and FullName. For example, old
                // FullName "Root.Dept" renamed to "Sales" passes "Root.Sales" as the new full
                // name.
                string newParentName = string.Empty;
                //当节点为顶级节点时
                if (oldName.Equals(oldFullName))
                {
                    //设置newParentName为新的值
                    newParentName = name;
                }
                else
                {
                    //设置newParentName为新的值
                    newParentName = string.Format("{0}{1}{2}", GetParentCodeOrName(oldFullName), this.Splitter, name);
                }
                ITreeDataService treeDataService = NamedSqlUtils.GetStrongTypedSqlStatement<ITreeDataService>(_dataSourceName);
                IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
                param.Add("newParentName", newParentName);
                param.Add("oldParentName", oldFullName);
                param.Add("splitter", this.Splitter);

                if (filter != null)
                {
                    string condition = filter.ToCondition().ToGSQLString(this._entity);
                    param.Add("dynamicCondition", condition);
                }
                treeDataService.UpdateName(param);
            }
        }

        /// <summary>
        /// 获取子节点的数量
        /// </summary>
        /// <param name="treeDataService">treeDataService</param>
        /// <param name="id">树形节点的id</param>
        /// <param name="filter">查询条件</param>
        /// <returns>子节点的数量</returns>
        private int GetChildCount(ITreeDataService treeDataService, long id, Filter filter)
        {
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("id", id);
            // Each filter-aware helper passes the caller's filter under "dynamicCondition",
            // rendered as a GSQL string against the bound entity. With no filter, the key is
            // absent.
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            return treeDataService.GetChildCountById(param);
        }

        /// <summary>
        /// 更新Isleaf字段
        /// </summary>
        /// <param name="treeDataService">treeDataService</param>
        /// <param name="id">树形节点id</param>
        /// <param name="isLeaf">是否叶子节点</param>
        /// <param name="filter">查询条件</param>
        /// <returns>更新的数量</returns>
        private int UpdateIsleaf(ITreeDataService treeDataService, long id, bool isLeaf, Filter filter)
        {
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("isLeaf", isLeaf);
            param.Add("id", id);
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            return treeDataService.UpdateIsleafById(param);
        }

        /// <summary>
        /// 根据Order值更新节点
        /// </summary>
        /// <param name="treeDataService">treeDataService类</param>
        /// <param name="pid">移动后的父节点的Id</param>
        /// <param name="orderNo">目标节点的顺序号</param>
        /// <param name="filter">查询条件</param>
        /// <returns>更新的数量</returns>
        private int UpdateOrdeByPid(ITreeDataService treeDataService, long pid, int orderNo, Filter filter)
        {
            // Passes the new parent id and the target's OrderNo; MoveNode requires a non-zero row
            // count from this call.
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("pid", pid);
            param.Add("orderNo", orderNo);
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            return treeDataService.UpdateOrderByPid(param);
        }

        /// <summary>
        /// 获取最大的Order值
        /// </summary>
        /// <param name="treeDataService">treeDataService</param>
        /// <param name="pid">树形Pid</param>
        /// <param name="filter">查询条件</param>
        /// <returns>根据pid获取到的最大的order值</returns>
        private int GetMaxOrderByPid(ITreeDataService treeDataService, long pid, Filter filter)
        {
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("pid", pid);
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            // The result is read as text. Null gives 0, and text that int.TryParse cannot read
            // also leaves 0. For example, "7" gives 7, so the next sibling gets 8.
            object maxOrderValue = treeDataService.MaxOrder(param);
            int maxOrder = 0;
            if (maxOrderValue == null)
            {
                return maxOrder;
            }
            int.TryParse(maxOrderValue.ToString(), out maxOrder);
            return maxOrder;
        }

        /// <summary>
        /// 根据Code或者Name获取父节点
        /// </summary>
        /// <param name="fullCodeOrName">Code或者Name</param>
        /// <returns>根据节点获取的父节点</returns>
        private string GetParentCodeOrName(string fullCodeOrName)
        {
            if (fullCodeOrName == null)
            {
                return string.Empty;
            }
            // Cuts at the last splitter, so "A.B.C" gives "A.B". Null or a single segment gives an
            // empty string, which callers treat as top level.
            if (fullCodeOrName.LastIndexOf(Splitter) == -1)
            {
                return string.Empty;
            }
            return fullCodeOrName.Substring(0, fullCodeOrName.LastIndexOf(Splitter));
        }

        /// <summary>
        /// 根据FullCode获取父节点的code
        /// </summary>
        /// <param name="fullcode">树节点全编码</param>
        /// <returns>根据Code获取到的父节点</returns>
        private string GetParentCode(string fullcode)
        {
            if (fullcode == null)
            {
                return string.Empty;
            }
            // Same rule as GetParentCodeOrName; DeleteNode uses an empty result to skip the parent
            // update.
            if (fullcode.LastIndexOf(Splitter) == -1)
            {
                return string.Empty;
            }
            return fullcode.Substring(0, fullcode.LastIndexOf(Splitter));
        }

        /// <summary>
        /// 验证属性合法性
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">属性值</param> 
        private void ValidatorProperty(string propertyName, object value)
        {
            // Rejects null, then for strings also empty values and values with leading or trailing
            // whitespace, such as " A". Non-string values are only null-checked. All three cases
            // raise ARGUMENT_IS_NULL_OR_EMPTY.
            if (value == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "参数名：[" + propertyName + "] 的值不允许为：[" + value + "]");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ARGUMENT_IS_NULL_OR_EMPTY, propertyName, value);
            }

            if (value is string && string.IsNullOrEmpty(value as string))
            {
                logger.WriteTraceLog(LogLevel.Error, "参数名：[" + propertyName + "] 的值不允许为：[" + value + "]");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ARGUMENT_IS_NULL_OR_EMPTY, propertyName, value);
            }

            if (value is string)
            {
                string stringValue = value as string;
                if (stringValue.Trim().Length != stringValue.Length)
                {
                    logger.WriteTraceLog(LogLevel.Error, "参数名：[" + propertyName + "] 的值不允许为：[" + value + "]");
                    throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ARGUMENT_IS_NULL_OR_EMPTY, propertyName, value);
                }
            }
        }

        /// <summary>
        /// 在更新过程中，验证是否允许更新字段值
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="entity">需要更新的实体</param>
        /// <param name="oldEntity">老的实体</param> 
        private void UpdateValidatorProperty(string propertyName, T entity, T oldEntity)
        {
            // Compares with object.Equals on the boxed values, so the new value must equal the
            // stored one, not merely be non-null.
            object value = entity.Get(propertyName);
            object oldValue = oldEntity.Get(propertyName);
            if (value == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "执行update方法时，不允许设置" + propertyName + "为空");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ARGUMENT_IS_NULL_OR_EMPTY, propertyName);
            }
            if (!value.Equals(oldValue))
            {
                logger.WriteTraceLog(LogLevel.Error, "执行update方法时，不允许更新" + propertyName + "的值，只能与原来的实体相同");
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.PROPERTY_VALUE_IS_NOT_EQUALE, propertyName);
            }
        }

        /// <summary>
        /// 在保存的过程中验证属性名是否合法
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="entity">实体</param>
        /// <param name="oldEntity">老的实体</param>
        private void SaveValidatorProperty(string propertyName, T entity, T oldEntity)
        {
            // Unchanged properties pass without comparison. A changed one must still equal the
            // stored value, so setting it back to the same value is accepted.
            if (entity.GetChangeSummary().ChangedProperties.Any(str => str.Equals(propertyName)))
            {
                object value = entity.Get(propertyName);
                object oldValue = oldEntity.Get(propertyName);
                if (value == null)
                {
                    logger.WriteTraceLog(LogLevel.Error, "执行save方法时，不允许设置" + propertyName + "为空");
                    throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.ARGUMENT_IS_NULL_OR_EMPTY, propertyName);
                }
                if (!value.Equals(oldValue))
                {
                    logger.WriteTraceLog(LogLevel.Error, "执行save方法时，不允许更新" + propertyName + "的值，只能与原来的实体相同");
                    throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.PROPERTY_VALUE_IS_NOT_EQUALE, propertyName);
                }
            }
        }

        /// <summary>
        /// 判断属性名是否存在
        /// </summary>
        /// <param name="prop">属性名集合</param>
        private void PropertyExist(params string[] prop)
        {
            // Each name is resolved again through GetProperty, which may cache it; the first
            // unmapped one raises PROPERTY_IS_NULL.
            foreach (var item in prop)
            {
                if (GetProperty(item) == string.Empty)
                {
                    logger.WriteTraceLog(LogLevel.Error, "方法所需的属性值[" + item + "]不允许为空");
                    throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.PROPERTY_IS_NULL, item);
                }
            }
        }

        /// <summary>
        /// 获取处理后的查询路径
        /// </summary>
        /// <param name="codeList">要处理的查询路径列表</param>
        /// <returns>处理后的查询路径列表</returns>
        private IList<string> RemoveDescendantCodes(IList<string> codeList)
        {
            ((List<string>)codeList).Sort();

            // After the in-place sort of the incoming List, each code comes before the codes that
            // extend it. This copy is trimmed while the sorted original is scanned.
            var result = codeList.ToList();
            // parent is the index of the last kept code that later codes are tested against; -1
            // until the second element is reached.
            int parent = -1;
            for (int i = 0, len = codeList.Count; i < len; i++)
            {
                if (i > 0)
                {
                    if (parent == -1)
                    {
                        parent = i - 1;
                    }
                    // A code starting with the kept code plus splitter lies in its subtree and is
                    // dropped, and parent stays so deeper codes are tested against it too. Sorted
                    // "A", "A.1", "A.1.2", "B" leaves "A" and "B". The splitter keeps "AB" from
                    // counting as under "A".
                    if (codeList[i].StartsWith(codeList[parent] + this.Splitter))
                    {
                        result.Remove(codeList[i]);
                    }
                    else
                    {
                        parent = i;
                    }
                }
            }

            return result;
        }

       /// <summary>
       /// 将查询条过程查询条件转换为查询引擎的查询条件
       /// </summary>
       /// <param name="criteria">查询条过程查询条件</param>
       /// <param name="includeOrderBy">包含排序的情况</param>
       /// <returns>返回所需查询的条件</returns>
       private IQuery CreateQuery(Criteria criteria, bool includeOrderBy)
        {
            // Without criteria, the query covers the bound entity on the current data source with
            // no condition or sort from criteria.
            if (criteria == null)
            {
                return QueryFactory.Create(this._entity, this.DataSourceName);
            }
            else
            {
                return criteria.ToQuery(this._entity, includeOrderBy, this.DataSourceName);
            }
        }

        /// <summary>
        /// 创建树形的查询投影
        /// </summary>
        /// <returns></returns>
        private ProjectionLookup CreateProjection()
        {
            // The eight structure properties are always requested, plus FullName and FullID when
            // mapped.
            ProjectionLookup projections = new ProjectionLookup();
            projections.AddProjection(ProjectionMode.Property, "", IDProperty);
            projections.AddProjection(ProjectionMode.Property, "", NameProperty);
            projections.AddProjection(ProjectionMode.Property, "", PIDProperty);
            projections.AddProjection(ProjectionMode.Property, "", CodeProperty);
            projections.AddProjection(ProjectionMode.Property, "", FullCodeProperty);
            projections.AddProjection(ProjectionMode.Property, "", LevelProperty);
            projections.AddProjection(ProjectionMode.Property, "", IsLeafProperty);
            projections.AddProjection(ProjectionMode.Property, "", OrderNoProperty);
            if (_haveFullName)
                projections.AddProjection(ProjectionMode.Property, "", FullNameProperty);
            if (_haveFullID)
                projections.AddProjection(ProjectionMode.Property, "", FullIDProperty);
            return projections;
        }

        /// <summary>
        ///  验证COde是否已经重复
        /// </summary>
        /// <param name="treeDataService">treeDataService</param>
        /// <param name="pid">父ID</param>
        /// <param name="code">编码</param>
        /// <param name="id">需要排除ID的情况</param>
        /// <param name="filter">查询条件</param> 
        private void ValidatorCodeRepeat(ITreeDataService treeDataService, long pid, string code, Filter filter, long id = -1)
        {
            // An empty code is not checked. The default id of -1 is passed when no node needs
            // excluding, as in insert and move.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("pid", pid);
            param.Add("code", code);
            param.Add("id", id);
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            int count = treeDataService.ValidatorCodeRepair(param);
            // Any match other than the node id itself is a duplicate.
            if (count > 0)
            {
                logger.WriteTraceLog(LogLevel.Error, (m) => { m("同一个父结点下不允许重复code:[{0}],pid:[{1}]", code, pid); });
                throw new VALRELIOTreeOperatorException(TreeOperatorErrorCode.MOVE_TREE_ERROR_CODE_REPEAT, code, pid);
            }
        }

        /// <summary>
        /// 更新节点的pid和order的值
        /// </summary>
        /// <param name="treeDataService">treeDataService</param>
        /// <param name="pid">树节点的pid</param>
        /// <param name="orderNo">树节点的orderno</param>
        /// <param name="id">树节点的id</param>
        /// <param name="filter">查询条件</param>
        /// <returns>更新的数量</returns>
        private int UpdatePidAndOrde(ITreeDataService treeDataService, long pid, int orderNo, long id, Filter filter)
        {
            // Passes the splitter together with the new PID, the OrderNo and the node id.
            IDictionary<string, object> param = new Dictionary<string, object>(_tableParams);
            param.Add("pid", pid);
            param.Add("orderNo", orderNo);
            param.Add("id", id);
            param.Add("splitter", this.Splitter);
            if (filter != null)
            {
                string condition = filter.ToCondition().ToGSQLString(this._entity);
                param.Add("dynamicCondition", condition);
            }
            return treeDataService.UpdatePidAndOrder(param);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="entity">树型结构元数据</param>
        /// <param name="dataSourceName">数据源名</param>
        private void Init(IPersistentEntityInfo entity, string dataSourceName)
        {
            this._dataSourceName = dataSourceName;
            this._entity = entity;
            // Properties with a non-empty TreePropertyKey value, keyed by that value. ToDictionary
            // throws if two properties carry the same value, and the name-keyed dictionary below
            // throws on duplicate names.
            this._propertyExtDatas = entity.GetAllPersistentProperties().Select(p => new { p, key = p.ExtData.GetValue(TREE_PROPERTY_KEY) })
                .Where(a => !string.IsNullOrEmpty(a.key))
                .Select(a => a.p).ToDictionary(item => item.ExtData.GetValue(TREE_PROPERTY_KEY));
            this._propertys = entity.GetAllPersistentProperties().
                ToDictionary(p => p.Name);

            // InnerInit must run before any GetProperty call, because it creates the two
            // dictionaries that GetProperty reads and writes.
            this.InnerInit();
            // For an unmapped optional role the role property returns an empty string, and
            // GetProperty of an empty string is empty again, so the flag stays false.
            _haveFullID = GetProperty(FullIDProperty) != string.Empty;
            _haveFullName = GetProperty(FullNameProperty) != string.Empty;

            // The same key on the entity itself overrides the splitter; an empty value keeps ".".
            string splitter = entity.ExtData.GetValue(TREE_PROPERTY_KEY);
            if (!string.IsNullOrEmpty(splitter))
            {
                _splitter = splitter;
            }
            // The default sort is built last, after the roles are known.
            _simpleOrder = GetOrder(null).ToArray();
        }

        /// <summary>
        /// 内部初始化
        /// </summary>
        private void InnerInit()
        {
            this._tableParams = new Dictionary<string, object>();
            this._properDict = new Dictionary<string, string>();
            foreach (var item in _propertyExtDatas)
            {
                // Only the ten role keys are copied; tagged properties with any other value are
                // ignored.
                switch (item.Key)
                {
                    case ID:
                    case PID:
                    case NAME:
                    case CODE:
                    case LEVEL:
                    case ISLEAF:
                    case ORDERNO:
                    case FULLCODE:
                    case FULLNAME:
                    case FULLID:
                        this._tableParams.Add(item.Key, item.Value.ColumnName);
                        this._properDict.Add(item.Key, item.Value.Name);
                        break;
                    default:
                        break;
                }
            }
            // TableName is added after the roles, so each named SQL call gets the physical table
            // name next to the column names.
            this._tableParams.Add("TableName", _entity.Table.DbTableName);
        }

        /// <summary>
        /// 获取排序对象列表
        /// </summary>
        /// <param name="list">排序对象</param>
        /// <returns>可用于树形的排序对象</returns>
        private List<PropertySort> GetOrder(List<PropertySort> list)
        {
            List<PropertySort> result = new List<PropertySort>();
            // OrderNo first, PID as the tie-break, then any extra sorts. Init passes null, so only
            // the first two apply.
            result.Add(PropertySort.Asc(OrderNoProperty, null));
            result.Add(PropertySort.Asc(PIDProperty, null));
            if (list != null)
            {
                result.AddRange(list);
            }
            return result;
        }

        /// <summary>
        /// 根据根节点的编码和层级生成查询条件
        /// </summary>
        /// <param name="fullcode">树节点的编码</param>
        /// <param name="rootLevelNum">树节点层级的数字</param>
        /// <param name="filter">查询条件</param>
        /// <returns>根据条件生成的查询条件</returns>
        private Filter GetFilter(string fullcode, int rootLevelNum, Filter filter)
        {
            // AND of the optional parts: descendants of fullcode (not the node itself), level at
            // most rootLevelNum, and the caller's filter. Absent parts are left out.
            GroupFilter groupFilter = new GroupFilter(GroupFilterType.And);
            if (fullcode != string.Empty)
                groupFilter.AddFilter(GetCodeFilter(fullcode, true));
            if (rootLevelNum > 0)
                groupFilter.AddFilter(GetLevelFilter(rootLevelNum));
            if (filter != null)
                groupFilter.AddFilter(filter);
            return groupFilter;
        }

        /// <summary>
        /// 根据节点编码生成查询条件
        /// </summary>
        /// <param name="fullcode">树节点的编码</param>
        /// <param name="isLike">是否模糊匹配</param>
        /// <returns>查询的条件</returns>
        private Filter GetCodeFilter(string fullcode, bool isLike)
        {
            Filter filter;
            if (!isLike)
            {
                filter = Filter.Equal(FullCodeProperty, fullcode);
            }
            else
            {
                // A left-like match on code plus splitter selects the subtree below. "A" matches
                // "A.1" and "A.1.2", but neither "A" itself nor "AB".
                filter = Filter.Like(FullCodeProperty, (fullcode + Splitter), null, MatchMode.LeftLike);
            }
            return filter;
        }

        /// <summary>
        /// 根据树节点id生成查询条件
        /// </summary>
        /// <param name="id">树节点的id</param>
        /// <returns>具体的查询条件</returns>
        private Filter GetIdFilter(long id)
        {
            return Filter.Equal(IDProperty, id);
        }

        /// <summary>
        /// 根据层级数字生成查询条件
        /// </summary>
        /// <param name="levelNum">层级序号</param>
        /// <returns>查询条件</returns>
        private Filter GetLevelFilter(int levelNum)
        {
            // The upper bound is inclusive; top-level nodes have level 1.
            return Filter.LessEqual(LevelProperty, levelNum);
        }
    }
}
