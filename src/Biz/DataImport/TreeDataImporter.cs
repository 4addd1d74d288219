/*
 * Imports rows into a tree-shaped entity, in row order, inside one RequiresNew transaction scope.
 * Each row becomes an entity whose parent is found from its relationship cell, either by
 * prefix-matching full codes or by comparing a number against earlier rows. A stack holds the
 * chain from the current root down to the last inserted row. Each InsertEntity overload pops
 * entries until the top is the new row's parent; PushStack then sets the code and order
 * properties, inserts the node and pushes it. Parents must therefore come before their children.
 */
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Biz.Service.Tree;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Entity;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Scripts;
using System;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Biz.DataImport
{
    //批量导入树表数据
    class TreeDataImporter : DataImporter
    {
        const string startCode = "0001";        //树编码起始码

        TreeDataImportConfig _config;
        Stack<StackEntity> _stack = new Stack<StackEntity>();

        public TreeDataImporter(TreeDataImportConfig config)
        {
            _config = config;
        }
        public override void ImportData(DataToImport data)
        {
            using (DefaultTransactionScope scope = new DefaultTransactionScope(PropagationOption.RequiresNew))
            {
                List<PropertyMapping> mappings = GetPropertyMappings(data, _config);

                IScriptEngine engine = ScriptEngineManager.Manager.GetDefaultEngine();

                TreeOperator<IBaseEntity> tree = new TreeOperator<IBaseEntity>(_config.EntityName, ServiceFactory.GetServiceDataSourceName(_config.EntityName));

                IPersistentEntityInfo entityInfo = DataObject.MetadataHelper.Instance.GetPersistentEntityInfo(_config.EntityName);

                string dataRelationship = string.Empty;
                int rowIndex = -1;
                foreach (string[] rowData in data.DataRows)
                {
                    rowIndex++;
                    IScriptContext ctx = InitIScriptContext(data.Columns, rowData);
                    AbstractEntity entity = EntityFactory.CreateEntity(_config.EntityName);
                    for (int i = 0; i < rowData.Length; i++)
                    {
                        // The relationship cell only drives placement and is never written to a
                        // property, even if a mapping names it.
                        if(_config.RelationshipColumn == data.Columns[i])
                        {
                            dataRelationship = rowData[i];
                            continue;
                        }
                        else if (mappings[i] == null)
                        {
                            continue;
                        }
                        SetPropertysValue(entity, rowData[i], data.Columns[i], mappings[i], ctx, engine, entityInfo, rowIndex);
                    }

                    // In the numeric style the cell must parse as an integer; otherwise the import
                    // stops with the zero-based row index in the message.
                    if (_config.FindParentStyle == FindParentStyle.UseFullCode)
                    {
                        InsertEntity(entity, tree, dataRelationship);
                    }
                    else if (int.TryParse(dataRelationship, out int parentRowNo))
                    {
                        InsertEntity(entity, tree, parentRowNo);
                    }
                    else
                    {
                        throw new InvalidCastException(string.Format("第{0}行列名为[{1}]中的值[{2}]转换为整数失败", rowIndex, _config.RelationshipColumn, dataRelationship));
                    }

                }

                scope.Complete();

            }
        }

        /// <summary>
        /// Trace with codes 01, 0101, 0102, 02: 01 becomes root 1; 0101 starts with 01, so it
        /// becomes child 1 with code 01; for 0102 the top 0101 is popped, and it becomes child 2 of
        /// 01 with code 02; for 02 both entries pop, popping the last root sets RootNum to 2, and
        /// it is pushed as a root with code 02 and order 2.
        /// </summary>
        private void InsertEntity(AbstractEntity entity, TreeOperator<IBaseEntity> treeOperator, string fullCode)
        {
            StackEntity stackEntity = new StackEntity();
            stackEntity.Entity = entity;
            stackEntity.FullCode = fullCode;

            if (_stack.Count == 0)
            {
                stackEntity.RootNum = 1;
                PushStack(entity, fullCode, treeOperator, stackEntity);
                return;
            }

            string pcode = string.Empty;

            while (_stack.Count > 0)
            {
                pcode = _stack.Peek().FullCode;

                // A prefix match means the top is the parent, and only the rest of the code after
                // the parent's code is stored on the entity.
                if (fullCode.IndexOf(pcode) == 0)
                {
                    _stack.Peek().ChildNum += 1;
                    PushStack(entity, fullCode.Remove(0, pcode.Length), treeOperator, stackEntity, _stack.Peek().ChildNum);
                    break;
                }
                else
                {
                    if (_stack.Count == 1)
                    {
                        stackEntity.RootNum = _stack.Peek().RootNum + 1;
                    }
                    _stack.Pop();
                }

            }

            // Reached only when every entry was popped, so the row becomes a new root keeping its
            // full code.
            if (_stack.Count == 0)
            {
                PushStack(entity, fullCode, treeOperator, stackEntity, stackEntity.RootNum);
            }

        }

        /// <summary>
        /// The value is compared with the top entry's: larger makes a child of the top, equal makes
        /// a sibling, smaller pops and compares again. For 1, 2, 2, 1: the first row is root 0001;
        /// the second is child 1 with code 0001; the third replaces it on the stack as child 2 with
        /// code 0002; the fourth pops both and becomes root 2 with code 0002.
        /// </summary>
        private void InsertEntity(AbstractEntity entity, TreeOperator<IBaseEntity> treeOperator, int parentRowNo)
        {
            StackEntity stackEntity = new StackEntity();
            stackEntity.Entity = entity;
            stackEntity.ParentRowNum = parentRowNo;
            if (_stack.Count == 0)
            {
                stackEntity.RootNum = 1;
                PushStack(entity, startCode, treeOperator, stackEntity);
                return;
            }

            int parentRow = 0;
            string pCode = string.Empty;
            while (_stack.Count > 0)
            {
                parentRow = _stack.Peek().ParentRowNum;

                if (parentRowNo == parentRow)
                {
                    int orderNo;
                    // Below the root, popping the previous sibling leaves the shared parent on top
                    // to count the new child; a sibling of a root takes the next root number
                    // instead.
                    if (_stack.Count != 1)
                    {
                        _stack.Pop();
                        _stack.Peek().ChildNum += 1;
                        orderNo = _stack.Peek().ChildNum;
                    }
                    else
                    {
                        stackEntity.RootNum = _stack.Peek().RootNum + 1;
                        _stack.Pop();
                        orderNo = stackEntity.RootNum;
                    }

                    // pCode is still empty here, so the code is just the order number padded to
                    // four digits; for example, 2 gives 0002.
                    pCode += orderNo.ToString("0000");
                    PushStack(entity, pCode, treeOperator, stackEntity, orderNo);
                    return;
                }
                else if (parentRowNo > parentRow)
                {
                    _stack.Peek().ChildNum += 1;
                    // The top entry becomes the parent, and the child gets startCode with the
                    // default order 1.
                    PushStack(entity, startCode, treeOperator, stackEntity);
                    return;
                }
                else
                {
                    // A smaller value closes the top branch, and the comparison repeats with its
                    // ancestor; popping the last root makes the row the next root.
                    if (_stack.Count == 1)
                    {
                        stackEntity.RootNum = _stack.Peek().RootNum + 1;
                    }
                    _stack.Pop();
                }
            }
            // Reached when every entry was popped; the row becomes the next root, with its padded
            // root number as code.
            PushStack(entity, stackEntity.RootNum.ToString("0000"), treeOperator, stackEntity, stackEntity.RootNum);
        }

        private void PushStack(AbstractEntity entity, string code,
            TreeOperator<IBaseEntity> treeOperator,
            StackEntity stackEntity, int orderNo = 1)
        {
            // With an empty stack the entity is passed as its own parent, which is how roots are
            // inserted.
            IBaseEntity parentEntity = entity;

            if (_stack.Count > 0)
            {
                parentEntity = _stack.Peek().Entity;
            }

            entity[treeOperator.CodeProperty] = code;
            entity[treeOperator.OrderNoProperty] = orderNo;
            treeOperator.InsertNode(entity, parentEntity, false, null);
            // Pushing after the insert makes this row the candidate parent for the rows that
            // follow.
            _stack.Push(stackEntity);

        }

        class StackEntity
        {
            private int _childNum;

            public AbstractEntity Entity { get; set; }

            public string FullCode { get; set; }

            public int ParentRowNum { get; set; }

            /// <summary>
            /// 子节点orederNo 从1开始，子节点个数
            /// </summary>
            public int ChildNum
            {
                get
                {
                    return _childNum;
                }
                set
                {
                    _childNum = value;
                }
            }
            /// <summary>
            /// Set on entries that become roots and read only from the bottom entry, to number the
            /// next root.
            /// </summary>
            public int RootNum { get; set; }
        }
    }

}
