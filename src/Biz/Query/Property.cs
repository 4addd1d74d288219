/*
 * Names one entity property for a query projection, together with an optional relation path, an
 * include or exclude flag and a culture key. Instances come from the static New overloads. The
 * shorter overloads default the relation path to null, include to true and the culture key to
 * null. ToProjection checks the name against entity metadata, and custom serialization carries
 * only the property name.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    public class Property : ISerializable
    {
        private readonly static IGTPLog logger = VALRELIOLogManager.GetLogger<Property>();

        private String _propertyName;
        private String _relationPath;
        private Boolean _include;
        private String _cultureKey;

        public bool Include
        {
            get { return _include; }
        }

        public String RelationPath
        {
            get { return _relationPath; }
        }

        public String PropertyName
        {
            get { return _propertyName; }
        }

        public String CultureKey
        {
            get { return _cultureKey; }
        }

        internal Property(String propertyName, String relationPath, bool include)
            :this(propertyName, relationPath, include, null)
        {
        }

        internal Property(String propertyName, String relationPath, bool include, String cultureKey)
        {
            this._propertyName = propertyName;
            this._relationPath = relationPath;
            this._include = include;
            this._cultureKey = cultureKey;
        }

        internal Property(String propertyName)
            : this(propertyName, null, true) 
        {
        }

        internal Property(String propertyName, String cultureKey)
            : this(propertyName, null, true, cultureKey)
        {
        }

        /// <summary>
        /// 转换为投影
        /// </summary>
        /// <param name="metadata">实体元数据</param>
        /// <returns>投影</returns>
        public EntityService.Projections.Projection ToProjection(Metadata.Model.Entity.IEntityInfo metadata)
        {
            // Looks the property up by name in the metadata; only property expressions become
            // projections.
            var property = metadata[_propertyName];
            //目前只返回投影值对象
            if (property is Metadata.Model.IPropertyExpression)
            {
                // The projection takes the metadata property's Name and this property's culture
                // key; the relation path and include flag play no part here.
                return EntityService.Projections.Projection.New(property.Name, this._cultureKey);
            }
            // Any other kind of property is logged and raised as the 000013 property-not-exist
            // service error, carrying the entity name and the property.
            logger.WriteTraceLog(LogLevel.Error, "实体" + metadata.FullName + "不存在该属性" + property.Name);
            throw new VALRELIOServiceException("000013$PROPERTY_NAME_NOT_EXIST", metadata.FullName, property);
        }

        public static Property New(string propertyName)
        {
            return new Property(propertyName);
        }

        public static Property New(string propertyName, string cultureKey)
        {
            return new Property(propertyName, cultureKey);
        }

        public static Property New(string propertyName, string relationPath, bool include)
        {
            return new Property(propertyName, relationPath, include);
        }

        public static Property New(string propertyName, string relationPath, bool include, String cultureKey)
        {
            return new Property(propertyName, relationPath, include, cultureKey);
        }

        /// <summary>
        /// Only the name is restored, so after deserialization the relation path and culture key
        /// are null and Include is false. Criteria.GetLookup reads that false as an exclusion.
        /// </summary>
        protected Property(SerializationInfo info, StreamingContext context)
        {
            _propertyName = info.GetString("PropertyName");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PropertyName", _propertyName);
        }


        /// <summary>
        /// Prints only the name, without the relation path or flags.
        /// </summary>
        public override string ToString()
        {
            return _propertyName;
        }
    }
}
