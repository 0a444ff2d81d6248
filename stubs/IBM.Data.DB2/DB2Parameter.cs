// Stand-in for the vendor's DB2Parameter, DB2ParameterCollection and DB2Type (IBM.Data.DB2): a parameter of a
// DB2Command, handed on to Npgsql as a positional parameter (see DB2Command.cs). DB2Type holds the server type
// names the catalog (SYSCAT.ROUTINEPARMS.TYPENAME in stubs/db2server/schema.sql) gives; a type not set is taken
// from DbType, else from the value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using NpgsqlTypes;

namespace IBM.Data.DB2
{
    /// <summary>
    /// Only fifteen members, fewer than IBM's DB2Type, which also has kinds such as Graphic, DbClob
    /// and VarBinary. Here each member's position also indexes DbTypes and PgTypes, so a member
    /// added or moved needs its entry at the same place in both arrays.
    /// </summary>
    public enum DB2Type
    {
        SmallInt, Integer, BigInt, Real, Double, Decimal, Char, VarChar, Clob, Blob, Date, Time, Timestamp, Xml, Boolean
    }

    public sealed class DB2Parameter : DbParameter
    {
        DB2Type? m_type;
        string m_name = "";
        string m_sourceColumn = "";

        public DB2Parameter() { }

        public DB2Parameter(string parameterName, DB2Type db2Type, int size, ParameterDirection direction,
            bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            ParameterName = parameterName;
            DB2Type = db2Type;
            Size = size;
            Direction = direction;
            IsNullable = isNullable;
            Precision = precision;
            Scale = scale;
            SourceColumn = sourceColumn;
            SourceVersion = sourceVersion;
            Value = value;
        }

        public DB2Type DB2Type
        {
            get => m_type ?? TypeOf(Value);
            set => m_type = value;
        }

        public override DbType DbType
        {
            get => DbTypes[(int)DB2Type];
            set
            {
                int index = Array.IndexOf(DbTypes, value);
                m_type = index >= 0 ? (DB2Type)index : DB2Type.VarChar;
            }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => m_name; set => m_name = value ?? ""; }
        public override int Size { get; set; }
        public override string SourceColumn { get => m_sourceColumn; set => m_sourceColumn = value ?? ""; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override byte Precision { get; set; }
        public override byte Scale { get; set; }

        public override void ResetDbType()
        {
            m_type = null;
        }

        internal bool TypeSet => m_type != null;

        internal NpgsqlDbType NpgsqlDbType => PgTypes[(int)DB2Type];

        static DB2Type TypeOf(object value)
        {
            switch (value)
            {
                case short _: return DB2Type.SmallInt;
                case int _: return DB2Type.Integer;
                case long _: return DB2Type.BigInt;
                case float _: return DB2Type.Real;
                case double _: return DB2Type.Double;
                case decimal _: return DB2Type.Decimal;
                case byte[] _: return DB2Type.Blob;
                case DateTime _: return DB2Type.Timestamp;
                case TimeSpan _: return DB2Type.Time;
                case bool _: return DB2Type.Boolean;
                default: return DB2Type.VarChar;
            }
        }

        // Indexed by DB2Type.
        static readonly DbType[] DbTypes =
        {
            DbType.Int16, DbType.Int32, DbType.Int64, DbType.Single, DbType.Double, DbType.Decimal, DbType.StringFixedLength,
            DbType.String, DbType.String, DbType.Binary, DbType.Date, DbType.Time, DbType.DateTime, DbType.Xml, DbType.Boolean
        };

        static readonly NpgsqlDbType[] PgTypes =
        {
            NpgsqlDbType.Smallint, NpgsqlDbType.Integer, NpgsqlDbType.Bigint, NpgsqlDbType.Real, NpgsqlDbType.Double,
            NpgsqlDbType.Numeric, NpgsqlDbType.Char, NpgsqlDbType.Varchar, NpgsqlDbType.Text, NpgsqlDbType.Bytea,
            NpgsqlDbType.Date, NpgsqlDbType.Time, NpgsqlDbType.Timestamp, NpgsqlDbType.Xml, NpgsqlDbType.Boolean
        };
    }

    public sealed class DB2ParameterCollection : DbParameterCollection
    {
        readonly List<DB2Parameter> m_items = new List<DB2Parameter>();

        public new DB2Parameter this[int index] => m_items[index];

        public new DB2Parameter this[string parameterName] => (DB2Parameter)GetParameter(parameterName);

        internal List<DB2Parameter> Items => m_items;

        public override int Count => m_items.Count;
        public override object SyncRoot => m_items;

        /// <summary>
        /// Only this untyped Add is offered here. IBM's collection also has Add overloads that take
        /// a parameter name with a DB2Type or with a value.
        /// </summary>
        public override int Add(object value)
        {
            m_items.Add((DB2Parameter)value);
            return m_items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear() => m_items.Clear();
        public override bool Contains(object value) => m_items.Contains(value as DB2Parameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)m_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => m_items.GetEnumerator();
        public override int IndexOf(object value) => m_items.IndexOf(value as DB2Parameter);

        public override int IndexOf(string parameterName)
        {
            return m_items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) => m_items.Insert(index, (DB2Parameter)value);
        public override void Remove(object value) => m_items.Remove((DB2Parameter)value);
        public override void RemoveAt(int index) => m_items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => m_items.RemoveAt(IndexOfOrThrow(parameterName));
        protected override DbParameter GetParameter(int index) => m_items[index];
        protected override DbParameter GetParameter(string parameterName) => m_items[IndexOfOrThrow(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => m_items[index] = (DB2Parameter)value;

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            m_items[IndexOfOrThrow(parameterName)] = (DB2Parameter)value;
        }

        int IndexOfOrThrow(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
                throw new IndexOutOfRangeException("No parameter " + parameterName + ".");
            return index;
        }
    }
}
