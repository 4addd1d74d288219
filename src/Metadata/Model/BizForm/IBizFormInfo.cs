/*
 * Metadata for a business form, exposing only the entity that the form edits.
 */
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.Model.BizForm
{
    /// <summary>
    /// 业务表单元数据：表单编辑的主实体。
    /// </summary>
    public interface IBizFormInfo : IRootMetadataObject
    {
        IEntityInfo MasterEntity { get; }
    }
}
