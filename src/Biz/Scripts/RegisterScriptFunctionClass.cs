/*
 * Registers, under the script-function group name "EngineTest", one static function GetChild that
 * scripts can call with an array of department ids. Its attributes give the script name and
 * resource ids for its alias, parameter alias, parameter description and summary. Through
 * ScriptReturnType they also give its result's metadata name and the "Key" dimension.
 */
using System;
using VALRELIO.Runtime.DataObject.Entity.Collections;
using VALRELIO.Runtime.Scripts;

namespace VALRELIO.Runtime.Biz.Scripts
{
    /// <summary>
    /// 自定义脚本函数集合类，静态对象，通过静态方式调用自定义脚本函数
    /// 这些函数可直接在借口脚本中调用
    /// </summary>
    [VALRELIO.Runtime.Scripts.ScriptFunctions("EngineTest")]
    class RegisterScriptFunctionClass
    {
        #region 自定义脚本函数
        /// <summary>
        /// 示例脚本函数，调用时抛出 InvalidOperationException
        /// </summary>
        /// <param name="deptIds">部门Id集合</param>
        /// <returns></returns>
        [ScriptDescription("GetChild", "::VALRELIO.Runtime.ScriptFunctions.ScriptFunctionResources|Dept$GetChild_Alias", new[] { "test" }
        , Parameters = new[] { "deptIds" }
        , ParameterAliasResourceIds = new[] { "::VALRELIO.Runtime.ScriptFunctions.ScriptFunctionResources|Dept$GetChild$deptIds_Alias" }
        , ParameterDescriptionResourceIds = new[] { "::VALRELIO.Runtime.ScriptFunctions.ScriptFunctionResources|Dept$GetChild$deptIds_Description" }
        , SummaryResourceId = "::VALRELIO.Runtime.ScriptFunctions.ScriptFunctionResources|Dept$GetChild_Summary")]
        [return: VALRELIO.Runtime.Biz.Scripts.ScriptReturnType("Com.Braletor.Valrelio.TestEntity", "Key")]
        public static Query.PartialFilter GetChild(string[] deptIds)
        {
            throw new InvalidOperationException();
        }
        #endregion //自定义脚本函数

        #region
        /// <summary>
        /// The same text begins every resource id in GetChild's ScriptDescription, where those ids
        /// are written out in full.
        /// </summary>
        const string ResourceIdPrefix = "::VALRELIO.Runtime.ScriptFunctions.ScriptFunctionResources|Dept$";
        #endregion //
    }
}
