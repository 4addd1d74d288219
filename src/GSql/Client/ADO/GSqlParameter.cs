/*
 * GSqlParameter is a plain set of DbParameter properties; GSqlCommand reads only ParameterName and
 * Value when it binds. GSqlParameterCollection keeps parameters in a list in the order they were
 * added. Its lookups by name ignore a leading colon, so "id" and ":id" find the same entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace VALRELIO.Runtime.GSql.Client.ADO
{
    /// <summary>
    /// GSQL 参数的数据库类型。
    /// </summary>
    public enum GSqlDbType
    {
        VarChar,
        Int,
        BigInt,
        Decimal,
        DateTime,
        Bit,
        VarBinary
    }

    /// <summary>
    /// GSQL 参数，在语句中写作 :name。
    /// </summary>
    public class GSqlParameter : DbParameter
    {
        public GSqlParameter()
        {
        }

        public GSqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// This defaults to VarChar, the first member, and GSqlCommand does not read it when
        /// binding.
        /// </summary>
        public GSqlDbType GSqlDbType { get; set; }

        /// <summary>
        /// DbType starts as Object, the same value that ResetDbType restores.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.Object;

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }

    /// <summary>
    /// GSQL 命令的参数集合。
    /// </summary>
    public class GSqlParameterCollection : DbParameterCollection
    {
        private readonly List<GSqlParameter> _items = new List<GSqlParameter>();

        public override int Count { get { return _items.Count; } }

        public override object SyncRoot { get { return ((ICollection)_items).SyncRoot; } }

        public override int Add(object value)
        {
            // The cast throws InvalidCastException for any other DbParameter type. Duplicate names
            // are accepted, and lookups by name return the first one.
            _items.Add((GSqlParameter)value);
            return _items.Count - 1;
        }

        /// <summary>
        /// The name is stored as given; GSqlCommand adds the colon when it binds.
        /// </summary>
        public GSqlParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new GSqlParameter(parameterName, value);
            _items.Add(parameter);
            return parameter;
        }

        public override void AddRange(System.Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() { _items.Clear(); }

        public override bool Contains(object value) { return _items.Contains(value as GSqlParameter); }

        public override bool Contains(string value) { return IndexOf(value) >= 0; }

        public override void CopyTo(System.Array array, int index) { ((ICollection)_items).CopyTo(array, index); }

        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

        public override int IndexOf(object value) { return _items.IndexOf(value as GSqlParameter); }

        public override int IndexOf(string parameterName)
        {
            // Leading colons are trimmed on both sides, so IndexOf(":id") finds a parameter named
            // "id". The result is -1 when there is no match and the first index when names repeat.
            return _items.FindIndex(p => p.ParameterName.TrimStart(':') == parameterName.TrimStart(':'));
        }

        public override void Insert(int index, object value) { _items.Insert(index, (GSqlParameter)value); }

        public override void Remove(object value) { _items.Remove(value as GSqlParameter); }

        public override void RemoveAt(int index) { _items.RemoveAt(index); }

        /// <summary>
        /// For a missing name IndexOf gives -1, and List.RemoveAt then throws
        /// ArgumentOutOfRangeException; the name-based getter and setter below fail the same way.
        /// </summary>
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }

        protected override DbParameter GetParameter(int index) { return _items[index]; }

        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }

        protected override void SetParameter(int index, DbParameter value) { _items[index] = (GSqlParameter)value; }

        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = (GSqlParameter)value; }
    }
}
