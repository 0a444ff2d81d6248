// Stand-in for the vendor's DB2Exception, DB2Error and DB2ErrorCollection (IBM.Data.DB2): the error the
// server (PostgreSQL, through Npgsql) reports, with its SQLSTATE ("" when it did not reach the server).
// NativeError is -1 for an error the server raised (its SQL code is negative, as for any error) and 0 for a
// failure on the way to the server; Source is the server routine that raised it.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    public sealed class DB2Exception : DbException
    {
        internal DB2Exception(NpgsqlException e) : base(e.Message, e)
        {
            var error = new DB2Error(e);
            Errors = new DB2ErrorCollection(new List<DB2Error> { error });
        }

        public DB2ErrorCollection Errors { get; }

        internal static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        internal static T Run<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (NpgsqlException e)
            {
                throw new DB2Exception(e);
            }
        }
    }

    public sealed class DB2Error
    {
        internal DB2Error(NpgsqlException e)
        {
            var server = e as PostgresException;
            Message = server?.MessageText ?? e.Message;
            SQLState = server?.SqlState ?? "";
            NativeError = server != null ? -1 : 0;
            Source = server?.Routine ?? e.Source;
        }

        public string Message { get; }
        public int NativeError { get; }
        public string Source { get; }
        public string SQLState { get; }
    }

    public sealed class DB2ErrorCollection
    {
        readonly List<DB2Error> m_errors;

        internal DB2ErrorCollection(List<DB2Error> errors)
        {
            m_errors = errors;
        }

        public int Count => m_errors.Count;

        public DB2Error this[int index] => m_errors[index];
    }
}
