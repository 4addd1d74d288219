using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 功能完整的业务代理服务接口
    /// </summary>
    [Business("VALRELIO.Runtime.Metadata.FrameworkBusinessService", MetadataRuntimeType.Remote)]
    public interface IFrameworkFacadeService : IBusinessService
    {
        #region 基本代理方法

        /// <summary>
        /// 创建实体实例
        /// </summary>
        /// <param name="entityName">实体元数据名</param>
        /// <returns>实体</returns>
        [Operation("CreateEntity")]
        IEntity CreateEntity(string entityName);

        /// <summary>
        /// 保存创建的实体实例
        /// </summary>
        /// <param name="entityList">实例列表</param>
        /// <returns>实体id，集合</returns>
        [Operation("InsertEntityList")]
        string[] InsertEntityList(IEntity[] entityList);

        /// <summary>
        /// 根据实体列表删除实体
        /// </summary>
        /// <param name="entityList">实体列表</param>
        [Operation("DeleteEntityList")]
        void DeleteEntityList(IEntity[] entityList);

        /// <summary>
        /// 根据实例列表修改实体
        /// </summary>
        /// <param name="entityList">实体列表</param>
        [Operation("UpdateEntityList")]
        void UpdateEntityList(IEntity[] entityList);

        /// <summary>
        /// 根据实例列表保存实体
        /// </summary>
        /// <param name="entityList">实例列表</param>
        [Operation("SaveChanges")]
        void SaveChanges(IEntity[] entityList);
        
        #endregion 基本代理方法
    }
}
