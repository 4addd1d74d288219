using System;

namespace VALRELIO.Runtime.Biz.DataImport
{
    /// <summary>
    /// 查询父节点的方式
    /// </summary>
    [Serializable]
    public enum FindParentStyle
    {
        /// <summary>
        /// 使用父记录行号查询父节点
        /// </summary>
        UseParentRowNo = 0,
        /// <summary>
        /// 使用父记录fullcode查询父节点
        /// </summary>
        UseFullCode = 1
    }
}
