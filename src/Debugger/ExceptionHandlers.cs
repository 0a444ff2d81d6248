/*
 * Writes exception details to a MethodTrace through Record, tagged with the caller's location
 * code. HandleDB2Exception records one line per DB2 error (index, message, native error, source
 * and SQLSTATE) and then the full exception text; HandleException records only the exception text.
 */
using System;
using System.Runtime.InteropServices;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.Debugger
{
    [ComVisible(false)]
    public class ExceptionHandlers
    {
        public static void HandleDB2Exception(MethodTrace who, DB2Exception what, int where)
        {
            for (var i = 0; i < what.Errors.Count; i++)
            {
                var e = what.Errors[i];
                var msg = i + ": " +
                          e.Message + " " +
                          e.NativeError + " " +
                          e.Source + " " +
                          e.SQLState;
                who.Record(where, msg, 0);
            }

            who.Record(where, what.ToString(), 0);
        }

        public static void HandleException(MethodTrace who, Exception what, int where)
        {
            who.Record(where, what.ToString(), 0);
        }
    }
}
