/*
 * Describes one sort key, made of a property name, a direction and an optional culture key, and
 * converts it to the query layer's Sort. Instances come only from the static Asc, Desc and New
 * factories because the constructor is private, and no field changes after creation.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
	public class PropertySort : ISerializable
	{
		private string _propertyName;  //属性名称
		private string _cultureKey;    //对属性进行排序时的主题
		private bool _isDesc;           //是否是降序
		

		private PropertySort(string propertyName, bool isDesc, string cultureKey)
		{
			_propertyName = propertyName;
			_isDesc = isDesc;
			_cultureKey = cultureKey;
		}
		
		/// <summary>
        /// 获取属性名
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }
		
		public string CultureKey
		{
			get { return _cultureKey; }
		}
        /// <summary>
        /// 是否降序
        /// </summary>
        public bool IsDesc
        {
            get { return _isDesc; }
        }
		
		/// <summary>
		/// Picks Sort.Desc or Sort.Asc from the stored flag and passes the property name and
		/// culture key on unchanged.
		/// </summary>
		public VALRELIO.Runtime.EntityService.Query.Sort ToSort(IEntityInfo metadata)
		{
			Sort sort = null;
			if (_isDesc)
			{
				sort = Sort.Desc(_propertyName, _cultureKey) ;
			}
			else
			{
				sort = Sort.Asc(_propertyName, _cultureKey) ;
			}
			return sort ;
		}

        #region 创建静态排序方法
        /// <summary>
        /// 创建降序排序
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
		public static PropertySort Desc(string propertyName, string cultureKey = null)
        {
			return new PropertySort(propertyName, true, cultureKey) ;
        }

        /// <summary>
        /// 创建升序排序
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
		public static PropertySort Asc(string propertyName, string cultureKey = null)
        {
            return new PropertySort(propertyName, false, cultureKey);
        }
        /// <summary>
        /// 创建一个新的排序器
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="isDesc">指定是否是降序排序</param>
        /// <returns></returns>
		public static PropertySort New(string propertyName, bool isDesc, string cultureKey = null)
        {
            return new PropertySort(propertyName, isDesc, cultureKey);
        }
        #endregion

        #region 序列化

        /// <summary>
        /// The value stored under "IsAsc" is the descending flag as GetObjectData writes it, and it
        /// is read back into _isDesc, so a descending sort stays descending after a round trip.
        /// </summary>
        protected PropertySort(SerializationInfo info, StreamingContext context)
        {
            _propertyName = info.GetString("PropertyName");
            _isDesc = info.GetBoolean("IsAsc");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PropertyName", _propertyName);
            info.AddValue("IsAsc", _isDesc);
        }
        #endregion

        /// <summary>
        /// 转换成字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
			// A culture key is appended after an underscore: ("Name", "en", descending) gives
			// "Name_en desc", while ("Name", null, ascending) gives "Name asc".
			return _propertyName + ((_cultureKey != null) ? ("_" + _cultureKey + " ") : " ") + (_isDesc ? "desc" : "asc");
        }
	}
}
