using VALRELIO.Runtime.DataObject.Enums;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Biz.Query.Factory
{
    /// <summary>
    /// 条件表达式工厂接口
    /// </summary>
    public interface IFilterFactory
    {
        /// <summary>
        /// 新建指定操作类型的表达式类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="opType">操作类型</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter New(string propertyName, OperatorType opType, object value, string cultureKey = null);

        /// <summary>
        /// 创建“等于”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter Equal(string propertyName, object value, string cultureKey = null);

        /// <summary>
        /// 创建原生sql条件表达式
        /// </summary>
        /// <param name="rawExpression">原生的条件表达式</param>
        /// <param name="needCheckingInjection">验证参数中是否存在sql注入可能</param>
        /// <returns>条件表达式</returns>
        Filter Raw(string rawExpression, bool needCheckingInjection = true);

        /// <summary>
        ///创建原生sql条件表达式
        /// </summary>
        /// <param name="rawExpression">原生的条件表达式</param>
        /// <param name="parameters">参数</param>
        /// <param name="needCheckingInjection">验证参数中是否存在sql注入可能</param>
        /// <returns>条件表达式</returns>
        Filter Raw(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection = true);

        /// <summary>
        /// 创建“类似”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <param name="mode">匹配模式</param>
        /// <returns>条件表达式</returns>
        Filter Like(string propertyName, string value, string cultureKey = null, MatchMode mode = MatchMode.Raw);

        /// <summary>
        /// 创建“包含”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <remarks>请勿和Or运算符一起使用，会出现无法预料的错误</remarks>
        /// <returns>条件表达式</returns>
        Filter Contains(string propertyName, VALRELIOEnum value, string cultureKey = null);

        /// <summary>
        /// 创建"不类似"比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <param name="mode">匹配模式</param>
        /// <returns>条件表达式</returns>
        Filter NotLike(string propertyName, object value, string cultureKey = null, MatchMode mode = MatchMode.Raw);

        /// <summary>
        /// 创建“大于等于”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter GreatEqual(string propertyName, object value, string cultureKey = null);

        /// <summary>
        /// 创建“大于”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter GreatThan(string propertyName, object value, string cultureKey = null);

        /// <summary>
        /// 创建“小于等于”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter LessEqual(string propertyName, object value, string cultureKey = null);

        /// <summary>
        /// 创建“小于”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter LessThan(string propertyName, object value, string cultureKey = null);

        /// <summary>
        /// 创建“不等于”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter NotEqual(string propertyName, object value, string cultureKey = null);

        /// <summary>
        /// 创建表示属性为空的条件表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter IsNull(string propertyName, string cultureKey = null);

        /// <summary>
        /// 创建表示属性不为空的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>表达式实例</returns>
        Filter IsNotNull(string propertyName, string cultureKey = null);

        /// <summary>
        /// 创建组条件表达式
        /// </summary>
        /// <param name="groupType">组比较类型</param>
        /// <returns>组条件表达式</returns>
        GroupFilter Group(GroupFilterType groupType);

        /// <summary>
        /// 创建“是否在指定集合中”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="values">右侧集合值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter In(string propertyName, IList values, string cultureKey = null);

        /// <summary>
        /// 创建一定为假表达式(用于比较条件外部增加的条件，目前为扩展的行级权限)
        /// </summary>
        /// <returns>表达式实例</returns>
        Filter AlwaysFalse();

        /// <summary>
        /// 创建一定为真表达式(用于比较条件外部增加的条件，目前为扩展的行级权限)
        /// </summary>
        /// <returns>表达式实例</returns>
        Filter AlwaysTrue();

        /// <summary>
        /// 创建“在指定范围内”比较类型的表达式
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="lower">左侧值</param>
        /// <param name="higher">右侧值</param>
        /// <param name="cultureKey">语言</param>
        /// <returns>条件表达式</returns>
        Filter Between(string propertyName, object lower, object higher, string cultureKey = null);

        /// <summary>
        /// 创建一个组条件表达式
        /// </summary>
        /// <param name="groupType">组比较类型</param>
        /// <param name="filters">集合类型的比较条件</param>
        GroupFilter Group(GroupFilterType groupType, params Filter[] filters);
    }
}
