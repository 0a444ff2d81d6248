/*
 * Resolves database routines to their source files and line ranges, and source files back to
 * routines, for a debugger exposed to COM clients. The four-argument lookup turns a named
 * connection into a connection string and provider name through VSCache and DebuggingSettings,
 * then hands off to the five-string overload. That overload asks a provider's procedures folder
 * for the routine's source file and counts its lines to produce a line range. It also keeps one
 * open DbConnection with its connection string and provider name: a call that fills in only those
 * two values replaces the cached connection, and later calls with matching values reuse it.
 * LookupRoutineByFileName goes the other way, finding the routine's XML node in the project model
 * and reading each field through an XPath query taken from resources. Results come back as UInt32
 * codes: DebuggerUtil.S_OK on success, and 1 or an HRESULT on failure.
 */
using EnvDTE;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.Tools;
using IBM.Data.Tools.db2vcxml;
using MethodTrace = IBM.Data.Tools.db2vutlx.MethodTrace;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Provider.Common;
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

namespace IBM.Data.Tools.db2vdbg
{
    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated, so COM clients reach these
    /// methods only through IRIDTableHelper and IRIDTableHelper2, under the ProgId and Guid given
    /// here.
    /// </summary>
    [ProgId("IBM.db2vdbgc.RIDTableHelper.2")]
    [Guid("e0d25059-42fc-4bcc-95c9-490bb050444d")]
    [AutomationProxy(true)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class RIDTableHelper : IRIDTableHelper, IRIDTableHelper2
    {
        #region Structures
        /// <summary>
        /// These are the numeric marks passed to the MethodTrace calls, so each enter, exit, text
        /// and XML record can be told apart in the trace output. The values only need to be
        /// distinct within this file. ComVisible(false) keeps the struct out of the COM type
        /// information.
        /// </summary>
        [ComVisible(false)]
        private struct FileMarks
        {
            #region method RIDTableHelper
            public const Int32 RIDTableHelperCtorEnter = 1;
            public const Int32 RIDTableHelperCtorExit = 2;
            #endregion
            #region method GetFileNameAndLineRangeByRoutine(string ConnectionName, string Schema, string Specific,\r\n\t\t              out string FileName, out uint StartLine, out uint EndLine)
            public const Int32 GetFileNameAndLineRangeByRoutineEnter = 3;
            public const Int32 GetFileNameAndLineRangeByRoutineAssert0 = 4;
            public const Int32 GetFileNameAndLineRangeByRoutineExit = 5;
            #endregion
            #region method GetFileNameAndLineRangeByRoutine0(string ConnectionString, string ProviderName,\r\n\t\t\t\t          string Schema, string Name, string Specific, out string FileName,\r\n\t\t\t\t\t\t      out uint StartLine, out uint EndLine)
            public const Int32 GetFileNameAndLineRangeByRoutine0Enter = 6;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text0 = 7;
            public const Int32 GetFileNameAndLineRangeByRoutine0Exit0 = 8;
            #endregion
            #region method LookupRoutineByFileName(string FileName, out IRoutine Routine)
            public const Int32 LookupRoutineByFileNameEnter = 9;
            public const Int32 LookupRoutineByFileNameText0 = 10;
            public const Int32 LookupRoutineByFileNameExit0 = 11;
            #endregion
            #region method GetInnerTextFromNode(XmlNode routineNode, string xpathQuery)
            public const Int32 GetInnerTextFromNodeEnter = 12;
            public const Int32 GetInnerTextFromNodeText0 = 13;
            public const Int32 GetInnerTextFromNodeExit0 = 14;
            public const Int32 GetFileNameAndLineRangeByRoutine0Exit1 = 15;
            public const Int32 GetFileNameAndLineRangeByRoutine0Exit2 = 16;
            public const Int32 GetFileNameAndLineRangeByRoutine0Exit3 = 17;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text1 = 18;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text2 = 19;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text3 = 20;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text4 = 21;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text5 = 22;
            public const Int32 GetFileNameAndLineRangeByRoutine0Text6 = 23;
            public const Int32 LookupRoutineByFileNameExit1 = 24;
            public const Int32 LookupRoutineByFileNameText1 = 25;
            public const Int32 GetInnerTextFromNodeText1 = 26;
            public const Int32 GetInnerTextFromNodeXml0 = 27;
            public const Int32 GetInnerTextFromNodeExit1 = 28;
            #endregion
        }
        #endregion Structures
        #region private variables
        /// <summary>
        /// This trace area is passed with the enter record of every traced method in this class.
        /// </summary>
        private const MethodTrace.Area traceDebugger = (MethodTrace.Area)9;
        private const String fileName = "RIDTableHelper.cs";
        /// <summary>
        /// These three fields hold the cached connection and the connection string and provider
        /// name it was opened with. They are set together, only on the refresh path of the
        /// five-string overload, and are shared by every call made on this instance.
        /// </summary>
        private String m_connectionString;
        private String m_providerName;
        private DbConnection m_cachedConnection;
        /// <summary>
        /// Each traced method has its own static MethodTrace, shared by all instances. A method
        /// records an enter mark with its own currId and ends with an exit record that carries the
        /// result.
        /// </summary>
        private static MethodTrace RIDTableHelperCtorTrace = new MethodTrace();
        private static MethodTrace GetFileNameAndLineRangeByRoutineTrace = new MethodTrace();
        private static MethodTrace GetFileNameAndLineRangeByRoutine0Trace = new MethodTrace();
        private static MethodTrace GetFileNameAndLineRangeByRoutine1Trace = new MethodTrace();
        private static MethodTrace LookupRoutineByFileNameTrace = new MethodTrace();
        private static MethodTrace GetInnerTextFromNodeTrace = new MethodTrace();
        private static MethodTrace BumperThreadRunTrace = new MethodTrace();
        #endregion
        #region constructor
        /// <summary>
        /// The constructor only writes enter and exit trace records. No connection is opened, so
        /// m_cachedConnection stays null until a refresh call supplies one.
        /// </summary>
        public RIDTableHelper()
        {
            const int currId = 1;
            RIDTableHelperCtorTrace.Record(Util.FI(currId), traceDebugger, 4, Util.FI(currId), FileMarks.RIDTableHelperCtorEnter);
            RIDTableHelperCtorTrace.Record(FileMarks.RIDTableHelperCtorExit, 0);
        }
        #endregion
        #region public methods (IRIDTableHelper methods)
        /// <summary>
        /// Use GetFileNameAndLineRangeByRoutine(string ConnectionName, string Schema, string Name, string Specific,
        ///							out string FileName, out uint StartLine, out uint EndLine)
        /// </summary>
        [Obsolete("Use GetFileNameAndLineRangeByRoutine(string ConnectionName, string Schema, string Name, string Specific,\tout string FileName, out uint StartLine, out uint EndLine)")]
        public UInt32 GetFileNameAndLineRangeByRoutine(String ConnectionName, String Schema, String Specific,
                            out String FileName, out UInt32 StartLine, out UInt32 EndLine)
        {
            const int currId = 3;
            GetFileNameAndLineRangeByRoutineTrace.Record(Util.FI(currId), traceDebugger, 2, Util.FI(currId), FileMarks.GetFileNameAndLineRangeByRoutineEnter);
            GetFileNameAndLineRangeByRoutineTrace.Record(false, FileMarks.GetFileNameAndLineRangeByRoutineAssert0, Util.FI(currId));

            FileName = null;
            StartLine = 0;
            EndLine = 0;

            UInt32 lResult = 0x80000001;
            GetFileNameAndLineRangeByRoutineTrace.Record(FileMarks.GetFileNameAndLineRangeByRoutineExit, unchecked((Int32)lResult));
            return lResult;
        }
        /// <summary>
        /// Get File Name and start and end line by specifying routine Name, Schemaa and Specific Name
        /// in Connect
        /// </summary>
        /// <param name="ConnectionName"></param>
        /// <param name="Schema"></param>
        /// <param name="Name"></param>
        /// <param name="Specific"></param>
        /// <param name="FileName"></param>
        /// <param name="StartLine"></param>
        /// <param name="EndLine"></param>
        /// <returns>S_OK or an error code</returns>
        public UInt32 GetFileNameAndLineRangeByRoutine(String ConnectionName, String Schema, String Name, String Specific,
                            out String FileName, out UInt32 StartLine, out UInt32 EndLine)
        {
            const int currId = 1;
            GetFileNameAndLineRangeByRoutine1Trace.Record(Util.FI(currId), traceDebugger, 2, Util.FI(currId), FileMarks.GetFileNameAndLineRangeByRoutine0Enter);
            UInt32 lResult = DebuggerUtil.S_OK;
            FileName = "";
            StartLine = 0;
            EndLine = 0;

            try
            {
                // The named connection's XML comes from VSCache and is corrected by
                // DebuggerPackage.CorrectConnectionStringInConnectionXml. It is then loaded into
                // DebuggingSettings, which supplies the platform, connection string and provider
                // name used below.
                VSCache.Model xmlProvider = VSCache.Model.createMaster();
                String cLi = xmlProvider.GetConnectionInfoString( ConnectionName );
                cLi = DebuggerPackage.CorrectConnectionStringInConnectionXml(cLi);

                DebuggingSettings session = new DebuggingSettings();
                session.setConnectionXml(cLi);

                DbPlatformName dbPlatform;
                DbPlatformVersion dbVersion;
				session.getPlatformNameAndVersion( out dbPlatform, out dbVersion );

                String cnnString = session.getConnectionString();
                String provName = session.getProviderName();

                String specificName = Specific;
				// On Informix the Name argument is passed on as the specific name, so Specific is
				// ignored there; on other platforms Specific passes through unchanged. Example:
				// with Name "P1" and Specific "S1", Informix looks up "P1" and every other
				// platform looks up "S1".
				if( dbPlatform == DbPlatformName.Informix )
				{
					specificName = Name;
				}

                // Schema is trimmed, so it must not be null. The result and out values come
                // straight from the five-string overload, which turns its own failures into codes.
                lResult = GetFileNameAndLineRangeByRoutine(cnnString, provName, Schema.Trim(), Name, specificName, out FileName, out StartLine, out EndLine);
            }
            catch (VSCacheException e)
            {
				GetFileNameAndLineRangeByRoutine1Trace.Text(0, e.ToString());
				GetFileNameAndLineRangeByRoutine1Trace.Record(0, 1);
                lResult = 1;
			}

			GetFileNameAndLineRangeByRoutine1Trace.Record(0, 0);
            return lResult;
        }

        public UInt32 GetFileNameAndLineRangeByRoutine(String ConnectionString, String ProviderName, String Schema, String Name, String Specific, 
            out String FileName, out UInt32 StartLine, out UInt32 EndLine)
        {
            const int currId = 18;
            GetFileNameAndLineRangeByRoutine0Trace.Record(Util.FI(currId), traceDebugger, 2, Util.FI(currId), FileMarks.GetFileNameAndLineRangeByRoutine0Enter);
            UInt32 lResult = DebuggerUtil.S_OK;
            // This holds only a connection opened for this single call, so the finally block can
            // close it. A connection that becomes m_cachedConnection is never stored here and
            // stays open after the method returns.
            DbConnection lOpenedConnection = null;

            FileName = "";
            StartLine = 0;
            EndLine = 0;

            try
            {
                // The range starts at 1, and the end also starts at 1 before lines are counted, so
                // EndLine is one more than the number of lines read. A three-line file gives
                // StartLine 1 and EndLine 4; an empty file gives 1 and 1.
                UInt32 lStartLine = 1;
                UInt32 lEndLine = 1;

                VSConnection vsConnection = null;

                IBM.Data.Tools.Provider.Common.VSProviderFactory providerFactory =
                    new IBM.Data.Tools.Provider.Common.VSProviderFactory();

                IBM.Data.Tools.Provider.Common.VSProvider provider = providerFactory.CreateProvider(ProviderName);

                if (!String.IsNullOrEmpty(ConnectionString) && !String.IsNullOrEmpty(ProviderName) &&
                    String.IsNullOrEmpty(Schema) && String.IsNullOrEmpty(Name) && String.IsNullOrEmpty(Specific))
                {
                    // We are in a situation where we are just refreshing the cached connection.
					GetFileNameAndLineRangeByRoutine0Trace.Text(0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);
					DbConnection connection = provider.CreateDbConnection();
                    connection.ConnectionString = ConnectionString;
                    // Open runs before the old cached connection is closed and replaced. If Open
                    // throws, the previous cache and its strings are kept, and the general catch
                    // turns the exception into an HRESULT.
                    connection.Open();

                    if (m_cachedConnection != null)
                    {
                        m_cachedConnection.Close();
                    }
                    m_cachedConnection = connection;
                    m_connectionString = ConnectionString;
                    m_providerName = ProviderName;
                }
                else
                {
                    // The cached connection is reused only when it is still Open and both the
                    // connection string and provider name equal the incoming values exactly.
                    // Otherwise a temporary connection is opened for this call and closed in
                    // finally.
                    if (m_cachedConnection != null &&
                        m_cachedConnection.State == ConnectionState.Open &&
                        m_connectionString != null && m_connectionString == ConnectionString &&
                        m_providerName != null && m_providerName == ProviderName)
                    {
						GetFileNameAndLineRangeByRoutine0Trace.Text(0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);
						vsConnection = provider.CreateConnection(m_cachedConnection);
                    }
                    else
                    {
						GetFileNameAndLineRangeByRoutine0Trace.Text(0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);
						DbConnection connection = provider.CreateDbConnection();
                        // This is assigned before Open, so the finally block still closes the
                        // connection if Open throws.
                        lOpenedConnection = connection;
                        connection.ConnectionString = ConnectionString;
                        connection.Open();

                        vsConnection = provider.CreateConnection(connection);
                    }

					GetFileNameAndLineRangeByRoutine0Trace.Text(0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);
					VSProviderObject<IProcedure> procedures = vsConnection.ProceduresFolderProvider;

					GetFileNameAndLineRangeByRoutine0Trace.Text(0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);
					// GetRoutineSource takes Schema, Specific and Name in that order and returns
					// the source file path. A null or empty path counts as not found and yields 1.
					FileName = procedures.GetRoutineSource(Schema, Specific, Name);
					GetFileNameAndLineRangeByRoutine0Trace.Text(0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);

                    if (String.IsNullOrEmpty(FileName))
                    {
						GetFileNameAndLineRangeByRoutine0Trace.Text(FileMarks.GetFileNameAndLineRangeByRoutine0Text2, String.Format(CultureInfo.InvariantCulture, WaitForEventTask.sm_blnBrkCmdLineArgsFilled1, Schema, Specific, Name));
						GetFileNameAndLineRangeByRoutine0Trace.Record(FileMarks.GetFileNameAndLineRangeByRoutine0Exit1, 1);
                        lResult = 1;
                    }
                    else
                    {
						GetFileNameAndLineRangeByRoutine0Trace.Text(FileMarks.GetFileNameAndLineRangeByRoutine0Text0, String.Format(CultureInfo.InvariantCulture, WaitForEventTask.sm_blnBrkCmdLineArgsFilled1, FileName));
						// The file is read once, only to count its lines. A missing file or folder
						// raises FileNotFoundException or DirectoryNotFoundException, which the
						// catches below map to 1. StartLine and EndLine are set only after the
						// whole file has been read, so a failed read leaves them 0 while FileName
						// keeps the path.
						using (StreamReader inputFile = File.OpenText(FileName))
                        {
                            while (inputFile.ReadLine() != null)
                            {
                                lEndLine++;
                            }

                            inputFile.Close();
                            
                            StartLine = lStartLine;
                            EndLine = lEndLine;
							GetFileNameAndLineRangeByRoutine0Trace.Text(FileMarks.GetFileNameAndLineRangeByRoutine0Text1, String.Format(CultureInfo.InvariantCulture, WaitForEventTask.sm_blnBrkCmdLineArgsFilled1, StartLine, EndLine));
						}
                    }
                }
            }
			catch (FileNotFoundException exFNFE)
			{
				// The specific catches sit before the general one. A missing file or directory
				// returns 1, the same code as an empty FileName, rather than an HRESULT.
				GetFileNameAndLineRangeByRoutine0Trace.Text(FileMarks.GetFileNameAndLineRangeByRoutine0Text3, exFNFE.ToString());
				GetFileNameAndLineRangeByRoutine0Trace.Record(FileMarks.GetFileNameAndLineRangeByRoutine0Exit2, 1);
				lResult = 1;
			}
			catch (DirectoryNotFoundException exDNFE)
			{
				GetFileNameAndLineRangeByRoutine0Trace.Text(FileMarks.GetFileNameAndLineRangeByRoutine0Text5, exDNFE.ToString());
				GetFileNameAndLineRangeByRoutine0Trace.Record(FileMarks.GetFileNameAndLineRangeByRoutine0Exit3, 1);
				lResult = 1;
			}
			catch (Exception e)
            {
                // Any other failure, such as a provider, connection or read error, becomes the
                // HRESULT that Marshal.GetHRForException maps from the exception.
                lResult = (UInt32)Marshal.GetHRForException(e);
				GetFileNameAndLineRangeByRoutine0Trace.Record(0, e.ToString(), unchecked((Int32)lResult));
            }
            finally
            {
                // Only the per-call connection is closed here. The cached connection stays open
                // for the next call on this instance.
                if (lOpenedConnection != null)
                {
                    lOpenedConnection.Close();
                }
				GetFileNameAndLineRangeByRoutine0Trace.Record(0, unchecked((Int32)lResult));
            }

            return lResult;
        }

        /// <summary>
        /// Lookup routine by file. The file can be managed (added to Visual Studio) or unmanaged (from
        /// another source).
        /// </summary>
        /// <param name="FileName">file being checked</param>
        /// <param name="Routine">Routine, if valid, otherwise NULL.</param>
        /// <returns>S_OK or an error code</returns>
        public UInt32 LookupRoutineByFileName(String FileName, out IRoutine Routine)
        {
            const int currId = 9;
            LookupRoutineByFileNameTrace.Record(Util.FI(currId), traceDebugger, 2, Util.FI(currId), FileMarks.LookupRoutineByFileNameEnter);
            // rid, name, specific, schemaQualifiedName, schemaQualifiedSpecific, routineType
            String rid = null;
            String specific = null;
            String name = null;
            String schema = null;
            String schemaQualifiedSpecific = null;
            String version = null;

            // Routine stays null unless a matching node is found below.
            Routine = null;

            UInt32 lResult = DebuggerUtil.S_OK;

            // The project model is fetched with a null argument and searched by file name. A null
            // node means the file maps to no routine, which gives result 1 with Routine null.
            IBM.Data.Tools.db2vmdlx.ProjectModel modelReader = IBM.Data.Tools.db2vmdlx.ProjectModel.GetModel(null);
            XmlNode routineNode = modelReader.FindRoutine(FileName);

            // No valid node? Return NULL.
            if (routineNode == null)
            {
				// The not-found path writes its own exit record and then also passes through the
				// common exit record at the end of the method.
				LookupRoutineByFileNameTrace.Text(FileMarks.LookupRoutineByFileNameText0, WaitForEventTask.sm_blnBrkCmdLineArgsFilled2);
				LookupRoutineByFileNameTrace.Record(FileMarks.LookupRoutineByFileNameExit0, 1);
                lResult = 1;
            }
            else
            {
                // Each field is read through GetInnerTextFromNode, which throws a COMException
                // when its query matches nothing. That exception is not caught here, so one
                // missing element makes the whole call throw instead of returning a code, and
                // Routine stays null.
                rid = GetRIDFromNode(routineNode);
                name = GetNameFromNode(routineNode);
                specific = GetSpecificFromNode(routineNode);
                schema = GetSchemaFromNode(routineNode);
                schemaQualifiedSpecific = GetSpecificSchemaFromNode(routineNode);
                version = GetVersionFromNode(routineNode);

                // The routine type is always SP for a routine found this way. The constructor
                // takes rid, specific, name and schema in that order, which differs from the order
                // of the reads above.
                Routine = new IBM.Data.Tools.Debugger.Client.Routine(rid, specific, name, schema, db2psmd.RoutineType.SP, schemaQualifiedSpecific, version);
				LookupRoutineByFileNameTrace.Text(FileMarks.LookupRoutineByFileNameText1, String.Format(CultureInfo.InvariantCulture, WaitForEventTask.sm_blnBrkCmdLineArgsFilled1, rid, name, specific, schema));
            }

			LookupRoutineByFileNameTrace.Record(FileMarks.LookupRoutineByFileNameExit1, unchecked((Int32)lResult));
            return lResult;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Get RID from routine XML node
        /// </summary>
        /// <param name="routineNode">routine node</param>
        /// <returns>routine RID</returns>
        private String GetRIDFromNode(XmlNode routineNode)
        {
            // Each field getter passes GetInnerTextFromNode an XPath expression read from
            // resources by its Constants key, so the element paths are defined in resources rather
            // than in this code.
            return GetInnerTextFromNode(routineNode, DebuggerResourceUtility.GetString(Constants.TEXT_RID));
        }

        /// <summary>
        /// Get unqualified specific name from routine XML node
        /// </summary>
        /// <param name="routineNode">routine node</param>
        /// <returns>routine's unqualified specific name</returns>
        private String GetSpecificFromNode(XmlNode routineNode)
        {
            // This follows the same pattern as GetRIDFromNode, using the TEXT_SPECIFIC resource
            // key.
            return GetInnerTextFromNode(routineNode, DebuggerResourceUtility.GetString(Constants.TEXT_SPECIFIC));
        }

        /// <summary>
        /// Get name from routine XML node
        /// </summary>
        /// <param name="routineNode">routine node</param>
        /// <returns>routine's name</returns>
        private String GetNameFromNode(XmlNode routineNode)
        {
            return GetInnerTextFromNode(routineNode, DebuggerResourceUtility.GetString(Constants.TEXT_NAME));
        }

        /// <summary>
        /// Get schema from routine node
        /// </summary>
        /// <param name="routineNode">routine node</param>
        /// <returns>routine's creator/schema</returns>
        private String GetSchemaFromNode(XmlNode routineNode)
        {
            return GetInnerTextFromNode(routineNode, DebuggerResourceUtility.GetString(Constants.TEXT_SCHEMA));
        }

        /// <summary>
        /// Get schema-qualified specific from routine node
        /// </summary>
        /// <param name="routineNode">routine node</param>
        /// <returns>routine's schematic specific</returns>
        private String GetSpecificSchemaFromNode(XmlNode routineNode)
        {
            // The schema-qualified specific uses its own resource key, separate from the
            // unqualified specific read by GetSpecificFromNode.
            return GetInnerTextFromNode(routineNode, DebuggerResourceUtility.GetString(Constants.TEXT_SPECIFIC_SCHEMA));
        }

        /// <summary>
        /// Get version from routine node
        /// </summary>
        /// <param name="routineNode">routine node</param>
        private String GetVersionFromNode(XmlNode routineNode)
        {
            // The version is read the same way; like every other field, a missing element throws
            // rather than returning null.
            return GetInnerTextFromNode(routineNode, DebuggerResourceUtility.GetString(Constants.TEXT_VERSION));
        }

        /// <summary>
        /// Retreive the inner XML text from the XPath specified from the given XML node.
        /// </summary>
        /// <param name="routineNode">routine node</param>
        /// <param name="xpathQuery">xpath query</param>
        /// <returns>result of the xpath query</returns>
        private String GetInnerTextFromNode(XmlNode routineNode, String xpathQuery)
        {
            const int currId = 14;
            GetInnerTextFromNodeTrace.Record(Util.FI(currId), traceDebugger, 3, Util.FI(currId), FileMarks.GetInnerTextFromNodeEnter);
            String lResult = null;
            // SelectSingleNode evaluates the query relative to routineNode and returns the first
            // matching node, or null if none matches.
            XmlNode onode = routineNode.SelectSingleNode(xpathQuery);

            // Check the result and make sure it exists.
            if (onode == null)
            {
				// When nothing matches, the query and the node's outer XML are traced before a
				// COMException is thrown with the ERR_INTERNAL message and error code 1. No
				// default value is returned.
				GetInnerTextFromNodeTrace.Text(FileMarks.GetInnerTextFromNodeText1, String.Format(CultureInfo.InvariantCulture, WaitForEventTask.sm_blnBrkCmdLineArgsFilled1, xpathQuery));
				GetInnerTextFromNodeTrace.Record(FileMarks.GetInnerTextFromNodeXml0, routineNode.OuterXml);
				GetInnerTextFromNodeTrace.Record(FileMarks.GetInnerTextFromNodeExit0, 1);
				throw new COMException(StringUtils.GetString(Constants.ERR_INTERNAL), 1);
			}

            // InnerText joins the text of all descendants, so an element with child elements
            // returns their combined text, and an empty element returns "".
            lResult = onode.InnerText;
			GetInnerTextFromNodeTrace.Text(FileMarks.GetInnerTextFromNodeText0, "" + lResult);
			GetInnerTextFromNodeTrace.Record(FileMarks.GetInnerTextFromNodeExit1, 0);
			return lResult;
		}
        #endregion private methods
	}
}
