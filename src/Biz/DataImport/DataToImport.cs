/*
 * Holds import input as column names plus rows of string cells, matched by position. CreateDataRow
 * sizes a row from the current column count, so the columns must be set first. AddDataRow does not
 * check row length, and ClearData drops the rows but keeps the columns.
 */
using System;
using System.Collections.Generic;


namespace VALRELIO.Runtime.Biz.DataImport
{
    public class DataToImport
    {
        public DataToImport()
        {
            this.Columns = new List<String>();
            this.DataRows = new List<String[]>();
        }

        public List<String> Columns { get; private set; }

        public List<String[]> DataRows { get; private set; }

        public void AddDataRow(string[] row)
        {
            this.DataRows.Add(row);
        }

        public string[] CreateDataRow()
        {
            return new string[this.Columns.Count];
        }

        public Int32 DataRowCount
        {
            get
            {
                return this.DataRows.Count;
            }
        }

        public void ClearData()
        {
            this.DataRows.Clear();
        }
    }
}
