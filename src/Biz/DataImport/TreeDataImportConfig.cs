/*
 * Adds tree placement to the base settings: FindParentStyle chooses full-code or numeric matching,
 * and RelationshipColumn names the column holding that value.
 */
namespace VALRELIO.Runtime.Biz.DataImport
{
    [System.Serializable]
    public class TreeDataImportConfig : DataImportConfig
    {       
        public FindParentStyle FindParentStyle { get; set; }

        /// <summary>
        /// 父节点关联的列
        /// </summary>
        public string RelationshipColumn { get; set; }
    }
}
