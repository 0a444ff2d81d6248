/*
 * Presents debugger documents to Visual Studio as a flat, one-level hierarchy: a root item plus
 * one child item for each moniker URL that has been offered to the project. IsDocumentInProject
 * registers URLs that start with the debug protocol prefix and gives each a numeric item id.
 * GetMkDocument, GetCanonicalName, ParseCanonicalName and GetProperty later resolve those ids
 * through the shared m_documents dictionary. OpenItem turns an item's URL into a database
 * connection and a stored procedure object, then opens it in the stored procedure designer in
 * debug mode. Child enumeration uses one shared dictionary enumerator, so a VSHPROPID_FirstChild
 * query must come before VSHPROPID_NextSibling queries. Most of the other hierarchy and command
 * members only trace and return a fixed result code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.GUI.Designers;
using IBM.Data.Tools.GUI.Designers.SP;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Debugger.Unified;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Utilities.Common;

///////////////////////////////////////////////////////////////////////////////////////////////////

namespace IBM.Data.Tools.Debugger
{
#pragma warning disable 0169, 0219, 0414
#pragma warning disable 0108

/// <summary>
/// A COM-invisible hierarchy that holds only a root and leaf document items. Item ids come from
/// m_nextItemID and are never reused, because nothing in the class removes entries from
/// m_documents.
/// </summary>
[ComVisible(false)]
[Guid("4b830775-c8a2-4fcd-a2fe-bd3c4ccdeb4f")]
internal class DebugProject : IVsUIHierarchy, IVsProject, IDebugProject {

  #region Class Data

  // internal collection of urls 
  private Dictionary<uint, string> m_documents; 
  /// <summary>
  /// Cursor shared by the FirstChild and NextSibling cases and by SeekToItem. It must be re-created
  /// after m_documents changes, because a Dictionary enumerator throws InvalidOperationException on
  /// MoveNext once the dictionary has been modified.
  /// </summary>
  private Dictionary<uint, string>.Enumerator m_documents_position;

#pragma warning disable 0414
  /// <summary>
  /// Next id to hand out. Ids grow upward from 1, so for any realistic number of documents they
  /// stay far below VSITEMID_ROOT and VSITEMID_NIL.
  /// </summary>
  private uint m_nextItemID = 1;
  /// <summary>
  /// Caption resource for the root item. GetCanonicalName uses it through a string cast and the
  /// Caption property through ToString.
  /// </summary>
  private ResourceID m_caption = ResourceIDs.DebugProjectCaption;
#pragma warning restore 0414

  /// <summary>
  /// fileName and level are passed to every WriteEntry call on the static traces below; GetProperty
  /// shadows level with its own constant.
  /// </summary>
  private string fileName;
  private int level;

  #endregion Class Data

  #region Traces

  /// <summary>
  /// One static trace object per method, shared by all instances of this class. The pass-through
  /// methods instead create a Db2vutlxMethodTrace on each call at level 10.
  /// </summary>
  private static Db2vutlxTrace CtorTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace GenerateUniqueItemNameTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace GetMkDocumentTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace IsDocumentInProjectTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace OpenItemTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace CloseTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace GetGuidPropertyTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace GetPropertyTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace ParseCanonicalNameTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace QueryCloseTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace GetCanonicalNameTrace = new Db2vutlxTrace();
  private static Db2vutlxTrace SeekToItemTrace = new Db2vutlxTrace();

  #endregion Trace

  #region Constructor

	/// <summary>
	/// Sets the same values as the field initializers and also creates the empty document map, so a
	/// new instance has no child items and hands out id 1 first.
	/// </summary>
	public DebugProject()
	{
		this.m_documents = new Dictionary<uint, string>();
    this.m_nextItemID = 1;
    this.m_caption = ResourceIDs.DebugProjectCaption;
    this.fileName = DebuggerResources.DebugProject_CS;
    this.level = 3;

		CtorTrace.WriteEntry(DebuggerResources.DebugProject_01, 
                         Db2vutlxTrace.Category.Db2, level, fileName, 0);
    CtorTrace.WriteExit(0, 0);
	}

  #endregion Constructor

  #region IVsProject members

  #region Sample VsProject Methods Unimplemented

  /// <summary>
  /// Adding items is refused with E_NOTIMPL; documents enter the hierarchy only through
  /// IsDocumentInProject.
  /// </summary>
  public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_03, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    trace.WriteExit(0, VSConstants.E_NOTIMPL);
    return VSConstants.E_NOTIMPL;
  }

  /// <summary>
  /// Always returns E_NOTIMPL with a null name.
  /// </summary>
  public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName) {

    int returnValue;

    GenerateUniqueItemNameTrace.WriteEntry(DebuggerResources.DebugProject_03, 
                                           Db2vutlxTrace.Category.Db2, level, fileName, 0);
    returnValue = VSConstants.E_NOTIMPL;
    pbstrItemName = null;
    GenerateUniqueItemNameTrace.WriteExit(0, returnValue);

    return returnValue;
  }

  /// <summary>
  /// Reports success but supplies no service provider, so callers receive S_OK together with a null
  /// ppSP.
  /// </summary>
  public int GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_04, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    ppSP = null;
    trace.WriteExit(0, VSConstants.S_OK);
    return VSConstants.S_OK;
  }

  /// <summary>
  /// Returns the moniker URL for an item. The root gets a fixed name built from the debug protocol
  /// prefix, children get their stored URL, and an unknown id yields E_FAIL with a null output. The
  /// values read from UnifiedDebugLaunch only decide whether an extra info trace is written; they
  /// never change the result.
  /// </summary>
  public int GetMkDocument(uint itemid, out string pbstrMkDocument) {

    int returnValue;
    string doc;
    string procName;
    string procSchema;

    GetMkDocumentTrace.WriteEntry(DebuggerResources.DebugProject_03, 
                                  Db2vutlxTrace.Category.Db2, level, fileName, 0);

    doc = null;
    procName = null;
    procSchema = null; 

    // The launch values are read inside a try block whose catch swallows any exception, so the
    // lookup below still runs with procName left null.
    try {
      if (UnifiedDebugLaunch.ProcedureName != null
          && UnifiedDebugLaunch.ProcedureName != DebuggerResources.DebugProject_48)
      {
        procName = UnifiedDebugLaunch.ProcedureName;
        procSchema = UnifiedDebugLaunch.ProcedureSchema;
        doc = UnifiedDebugLaunch.monikConstr;
      }
    }
    catch { }

    returnValue = VSConstants.S_OK;

    try {
      pbstrMkDocument = null;

      if(itemid == VSConstants.VSITEMID_ROOT)
      {
        pbstrMkDocument = DebuggerPackage.s_debugProtocolPrefix + DebuggerResources.DebugProject_49;
        return returnValue;
      }

      // TryGetValue sets the output to null on a miss, so the caller sees a null document along
      // with E_FAIL.
      if(!m_documents.TryGetValue(itemid, out pbstrMkDocument)) {
        returnValue = VSConstants.E_FAIL;
        GetMkDocumentTrace.WriteError(0,
                                      DebuggerResources.DebugProject_05, 
                                      returnValue);
        return returnValue;
      }

      // The info trace is written in three cases: no procedure is being launched, the stored URL
      // is null, or the URL contains procName and procSchema joined twice by the DebugProject_07
      // separator.
      if (procName == null
          || pbstrMkDocument == null
          || pbstrMkDocument.IndexOf(procName + DebuggerResources.DebugProject_07 
                                     + procSchema 
                                     + DebuggerResources.DebugProject_07 + procName
                                     + DebuggerResources.DebugProject_07 + procSchema) >= 0)
      {
        GetMkDocumentTrace.WriteInfo(0,
                                     string.Format(DebuggerResources.DebugProject_06, 
                                                   itemid, pbstrMkDocument));
      }

      return returnValue;
    }
    finally {
      // Runs after returnValue has been set on every path, so the exit trace records the HRESULT
      // actually returned, including E_FAIL.
      GetMkDocumentTrace.WriteExit(0, returnValue);
    }
  }

  /// <summary>
  /// Claims every document whose name starts with the debug protocol prefix plus DebugProject_10. A
  /// URL already stored returns its existing id, and an unseen URL is added under a new id, so
  /// pfFound is 1 in both cases. Any other name gets pfFound 0, VSITEMID_NIL and DP_Unsupported.
  /// pdwPriority must have at least one element, and a null pszMkDocument throws from StartsWith.
  /// Exceptions are traced and rethrown.
  /// </summary>
  public int IsDocumentInProject(string pszMkDocument, 
                                 out int pfFound, 
                                 VSDOCUMENTPRIORITY[] pdwPriority, 
                                 out uint pitemid) {

    int returnValue = VSConstants.S_OK;

    IsDocumentInProjectTrace.WriteEntry(DebuggerResources.DebugProject_03,
                                        Db2vutlxTrace.Category.Db2, level, fileName, 0);

    try {

    IsDocumentInProjectTrace.WriteInfo(0, 
                                       string.Format(DebuggerResources.DebugProject_09, 
                                                     pszMkDocument)); 

    if(!pszMkDocument.StartsWith(DebuggerPackage.s_debugProtocolPrefix + DebuggerResources.DebugProject_10))
    {
      pfFound = 0;
      pitemid = VSConstants.VSITEMID_NIL;
      pdwPriority[0] = VSDOCUMENTPRIORITY.DP_Unsupported;
      IsDocumentInProjectTrace.WriteInfo(0, 
                                         DebuggerResources.DebugProject_11);
    }
    else
    {
      uint canIntFormOfUrl = 0; 

      // ParseCanonicalName does an exact, case-sensitive match, so a URL that differs only in case
      // is stored again under a second id.
      int parseResult = ParseCanonicalName(pszMkDocument, out canIntFormOfUrl);

      if (ErrorHandler.Succeeded(parseResult))
      {
          pitemid = canIntFormOfUrl;
          pfFound = 1;
          IsDocumentInProjectTrace.WriteInfo(0,
                                             string.Format(DebuggerResources.DebugProject_12, 
                                                           pitemid));
      }
      else
      {
          // Example: with ids 1 and 2 in use, a new URL gets id 3 and m_nextItemID becomes 4.
          pitemid = m_nextItemID++;
          this.m_documents[pitemid] = pszMkDocument;
          // Re-creates the shared cursor, because adding to the dictionary invalidates any
          // enumerator taken earlier; SeekToItem then searches again from the first entry.
          this.m_documents_position = this.m_documents.GetEnumerator();
          pfFound = 1;
          IsDocumentInProjectTrace.WriteInfo(0,
                                             string.Format(DebuggerResources.DebugProject_13, 
                                                           pitemid));
      }

      // Any prefixed document, whether found or newly added, is given standard priority.
      pdwPriority[0] = VSDOCUMENTPRIORITY.DP_Standard;
    }
    }
    catch(Exception e) {

      IsDocumentInProjectTrace.WriteError(0, e.ToString(), 0);
      throw;
    }
    finally {

      IsDocumentInProjectTrace.WriteExit(0, returnValue);
    }

    return returnValue;
  }

  /// <summary>
  /// This is used to open an editor on a uri so that the
  /// user can view the contents.
  /// </summary>
  public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {

    // Starts as S_OK. It is replaced first by GetMkDocument's result and later by E_FAIL if the
    // designer cannot be launched; the finally block traces whichever value it ends with.
    int returnValue = VSConstants.S_OK;

    OpenItemTrace.WriteEntry(DebuggerResources.DebugProject_03,
                             Db2vutlxTrace.Category.Db2, level, fileName, 0);

    try {

    OpenItemTrace.WriteInfo(0,
                            string.Format(DebuggerResources.DebugProject_14, itemid));

    OpenItemTrace.WriteInfo(0,
                            string.Format(DebuggerResources.DebugProject_15,
                                          rguidLogicalView.ToString("B"))); 

    string url = null;

    // The item must already be known. An unknown id makes GetMkDocument fail, and that HRESULT is
    // thrown as an exception rather than returned.
    returnValue = GetMkDocument(itemid, out url);

    if (ErrorHandler.Failed(returnValue)) {

      OpenItemTrace.WriteError(0,
                               DebuggerResources.DebugProject_19, 
                               returnValue);   

      throw Marshal.GetExceptionForHR(returnValue);
    }

    OpenItemTrace.WriteInfo(0, 
                            string.Format(DebuggerResources.DebugProject_16, url)); 

    // Every connection and procedure detail used below comes from parsing the URL into a Moniker.
    Moniker moniker = new Moniker(url);                                 

    string conString = moniker.ConnectionString;
    string invariantName = moniker.ProviderName;
    string schema = moniker.Schema;
    string specificName = moniker.SpecificName;
    string name = moniker.Name;
    string version = moniker.Version;

    // conString is passed by reference, so the DebuggerPackage helper can replace it before the
    // connection is created from it.
    DebuggerPackage.ConnectionStringWithPasswordFromConnectionStringWithoutPassword(invariantName, ref conString);

    VSProviderFactory factory = new VSProviderFactory();

    VSConnection conn = factory.CreateConnection(conString, invariantName);

    string connName = conn.DataConn.ConnectionName;

    // When FixConnNameInVSCache returns true, the name it supplies replaces the connection's name;
    // otherwise the name stays as created.
    if (VSServiceProvider.FixConnNameInVSCache(conn.DataConn.ConnString, conn.DataConn.InvariantName, out connName))
    {
      conn.DataConn.ConnectionName = connName;
    }

    VSProc proceduresFolder = conn.ProceduresFolderProvider;

    string procName;

    // Providers that support specific names are queried by the moniker's specific name, and others
    // by its plain name. procName drives the versions and basic-details lookups, while the
    // DebugProject_50 branch below uses name.
    if (proceduresFolder.SupportsSpecificName()) {
      procName = specificName;
    }
    else {
      procName = name;
    }

    // Two null designer arguments are handed to LaunchDesigner unchanged.
    object[] designerArgs = new object[] { null, null };

    // Stays an empty string when no schema document can be created for the connection.
    string schemaContents = "";

    XmlDocument schemaDocument = XmlObjectUtil.CreateXmlDocument(conn.DataConn);

    if (schemaDocument != null) {
      schemaContents = schemaDocument.InnerXml;
    }

    StoredProcedure spObject = null;

    // First source for the procedure object, used when the connection supports procedure versions:
    // the version XML whose node matches the moniker's version. If DeriveVersions returns null or
    // no node matches, spObject stays null here.
    if (conn.IsFeatureSupported(ProviderFeature.ProcedureVersions)) {

      string versionsXml = proceduresFolder.DeriveVersions(schema, procName);

      if (versionsXml != null) {
        versionsXml = getVersionsXML(versionsXml, version);
      }

      if (versionsXml != null) {
        spObject = new StoredProcedure(conn.DataConn);
        spObject.SetXML(versionsXml);
      }
    }

    // Second source, for connections whose platform name equals DebugProject_50. This branch
    // always builds spObject and replaces any version-based object. It loads deep details by
    // version when a non-blank version exists, sets a signature id from the parameters, and
    // replaces schemaContents with the connection's own XML.
    if (conn.DataConn.DbPlatformName.Equals(DebuggerResources.DebugProject_50)) {

      string objectXml = null;

      if (version != null && version.Trim().Length > 0) {
        objectXml = conn.ProceduresFolderProvider.GetXmlIdsDbObjectDetailsDeep(schema, name, version);
      }
      else {
        objectXml = conn.ProceduresFolderProvider.GetXmlDbObjectDetailsDeep(schema, name);
      }

      spObject = new StoredProcedure(conn.DataConn);
      spObject.SetXML(objectXml);

      string uid = getSignatureIDS(spObject.GetParameters(), spObject.Name);
      spObject.SetSignatureId(uid);

      schemaContents = conn.GetXml();
    }

    // Last resort when neither branch produced an object: the basic details for procName.
    if (spObject == null) {
      string objectDetails = proceduresFolder.GetXmlDbObjectDetails(schema, procName);
      spObject = new StoredProcedure(conn.DataConn);
      spObject.SetXML(objectDetails);
    }

    OpenItemTrace.WriteInfo(0,
                            DebuggerResources.DebugProject_17);

    // Need to launch designer to view procedure definition.
    IBMVSScriptDesigner djsd = IBMVSDesignerManager.LaunchDesigner(SPDesignerFactory.SPDesignerFactoryID, 
                                                                   url, 
                                                                   spObject, 
                                                                   schemaContents, 
                                                                   designerArgs, 
                                                                   name, url) as IBMVSScriptDesigner;
    OpenItemTrace.WriteInfo(0,
                            DebuggerResources.DebugProject_18);

    // A null result, which includes a designer of another type because the cast uses as, is
    // reported as E_FAIL with no window frame and no exception.
    if (djsd == null) {

      ppWindowFrame = null;
      returnValue = VSConstants.E_FAIL;

      OpenItemTrace.WriteError(0, 
                               DebuggerResources.DebugProject_20, returnValue);   
    }
    else {

      ppWindowFrame = djsd.WindowFrame;

      // Only the Debugging logical view makes an SPDesigner read-only and clears its modified
      // flag. Every launched designer is still switched to debug mode below.
      if (rguidLogicalView == VSConstants.LOGVIEWID_Debugging) {

        SPDesigner spDesigner = djsd as SPDesigner;

        if (spDesigner != null) {
          spDesigner.SetReadOnly(true);
          spDesigner.SetModified(false);
        }
      }

      djsd.Mode = IBMVSCodeGenerator.CodeGeneratorMode.Debug;
    }
    } 
    catch(Exception e) {
      OpenItemTrace.WriteError(0, e.ToString(), 0);
      throw;
    }
    finally {
      OpenItemTrace.WriteExit(0, returnValue);
    }

    return returnValue;
  }

  /// <summary>
  /// Builds an id from the procedure name with invalid path characters replaced. Unless there are
  /// no parameters, it appends DebugProject_07, then each parameter's lower-case type name followed
  /// by DebugProject_23, then removes the last character and appends DebugProject_21. For example,
  /// type names A and B give name + DebugProject_07 + "a" + DebugProject_23 + "b" +
  /// DebugProject_23, minus its last character, plus DebugProject_21. With no parameters, only the
  /// cleaned name is returned.
  /// </summary>
  public string getSignatureIDS(SortedList paramList, string spName)
  {
    spName = GenericUIHelper.GetInvalidPathCharsReplaced(spName);

    if(paramList.Count == 0)
    {
      return spName;
    }

    spName = spName + DebuggerResources.DebugProject_07;

    // SortedList's indexer takes a key rather than a position, so the list is expected to be keyed
    // 1 through Count. A missing key returns null, which then throws at param.GetConnection().
    for (int i = 1; i <=paramList.Count; i++)
    {
        Param param = (Param)paramList[i];

        // On DebugProject_50 platforms, a parameter whose data type name is DebugProject_22 or
        // DebugProject_51 adds that name too, ahead of its type name.
        if (param.GetConnection().DataConn.DbPlatformName.Equals(DebuggerResources.DebugProject_50))
        {
          string typeName = param.DataType.ToString().ToLower();

          if (typeName.Equals(DebuggerResources.DebugProject_22) 
              || typeName.Equals(DebuggerResources.DebugProject_51))
          {
            spName = spName + typeName + DebuggerResources.DebugProject_23;
          }
        }

        spName = spName + param.GetTypeName().ToString().ToLower() + DebuggerResources.DebugProject_23;
    }

    // Drops the final character of the accumulated text, which is the end of the last
    // DebugProject_23 appended in the loop.
    spName = spName.Remove(spName.Length-1);
    spName += DebuggerResources.DebugProject_21;
    return spName;
  }


  /// <summary>
  /// Loads the versions XML with XmlResolver set to null, so no external resources are resolved. It
  /// selects the first node matching an XPath built as DebugProject_24 + version + DebugProject_25
  /// and returns that node's outer XML, or null when nothing matches. Malformed XML throws from
  /// LoadXml.
  /// </summary>
  private string getVersionsXML(string xml, string version)
  {
    XmlDocument xd = new XmlDocument();
    xd.XmlResolver = null;
    xd.LoadXml(xml);

    String expression = DebuggerResources.DebugProject_24 + version + DebuggerResources.DebugProject_25;

    XmlNode xn = xd.SelectSingleNode(expression);

    if (xn == null)
    {
      return null;
    }
    else
    {
      return xn.OuterXml;
    }
  }

    /// <summary>
    /// Accepts the sink but keeps no reference to it and returns cookie 0, so this hierarchy never
    /// raises hierarchy events.
    /// </summary>
    public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie) {

      Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_26, 
                                                          Db2vutlxTrace.Category.Db2, 10,
                                                          fileName, 0);
      pdwCookie = 0;
      trace.WriteExit(0, VSConstants.S_OK);
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Releases nothing; documents and item ids stay in place after it returns.
    /// </summary>
    public int Close() {

      CloseTrace.WriteEntry(DebuggerResources.DebugProject_27,
                            Db2vutlxTrace.Category.Db2, level, fileName, 0); 

      CloseTrace.WriteExit(0, VSConstants.S_OK);

      return VSConstants.S_OK;
    }

    /// <summary>
    /// The root's canonical name is the caption resource, and a child's is its stored URL. That URL
    /// is the same string ParseCanonicalName matches against, so the two methods round-trip. An
    /// unknown id gives E_FAIL and a null name.
    /// </summary>
    public int GetCanonicalName(uint itemid, out string pbstrName) {

      int returnValue;

      GetCanonicalNameTrace.WriteEntry(DebuggerResources.DebugProject_03, 
                                       Db2vutlxTrace.Category.Db2, level, fileName, 0);
      returnValue = VSConstants.S_OK;

      if(itemid == VSConstants.VSITEMID_ROOT) {

        pbstrName = (string)m_caption;
        GetCanonicalNameTrace.WriteInfo(0, pbstrName);
      }
      else if(!m_documents.TryGetValue(itemid, out pbstrName)) {

        returnValue = VSConstants.E_FAIL;
        GetCanonicalNameTrace.WriteError(0,
                                         string.Format(DebuggerResources.DebugProject_29, itemid), 
                                         returnValue);
      }
      else {

        GetCanonicalNameTrace.WriteInfo(0, pbstrName);
      }

      GetCanonicalNameTrace.WriteExit(0, returnValue);

      return returnValue;
    }

    /// <summary>
    /// Only VSHPROPID_PreferredLanguageSID is answered, with a GUID from DebuggerConstants for any
    /// item id. Every other property returns Guid.Empty and DISP_E_MEMBERNOTFOUND.
    /// </summary>
    public int GetGuidProperty(uint itemid, int propid, out Guid pguid) {

      int returnValue;

      GetGuidPropertyTrace.WriteEntry(DebuggerResources.DebugProject_03, 
                                      Db2vutlxTrace.Category.Db2, level, fileName, 0);

      returnValue = VSConstants.S_OK;

      switch((__VSHPROPID)propid)
      {
        case __VSHPROPID.VSHPROPID_PreferredLanguageSID:
          pguid = new Guid(DebuggerConstants.VSHierarchy_IVsProjectGuid);
          returnValue = VSConstants.S_OK;
          break;
        default:
          pguid = Guid.Empty;
          returnValue = VSConstants.DISP_E_MEMBERNOTFOUND;
          break;
      }

      GetGuidPropertyTrace.WriteExit(0, returnValue);

      return returnValue;
    }

    /// <summary>
    /// No item has a nested hierarchy, so this always fails, with a zero pointer and item id.
    /// </summary>
    public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested) {

      Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_30, 
                                                          Db2vutlxTrace.Category.Db2, 10,
                                                          fileName, 0);
      ppHierarchyNested = IntPtr.Zero;
      pitemidNested = 0;
      trace.WriteExit(0, VSConstants.E_FAIL);
      return VSConstants.E_FAIL;
    }

    /// <summary>
    /// Answers the properties needed to show a flat list. Stored items report the root as parent
    /// and this object as parent hierarchy, while ids not in the dictionary, including the root,
    /// get VSITEMID_NIL or null. Nothing is expandable, and unlisted properties return
    /// DISP_E_MEMBERNOTFOUND with 0.
    /// </summary>
    public int GetProperty(uint itemId, int propId, out Object propVal)
    {
      // Shadows the level field, so this method's entry trace uses level 5 instead of the field's
      // 3.
      const int level = 5;

      int returnValue;
      string name;

      GetPropertyTrace.WriteEntry(DebuggerResources.DebugProject_03, 
                                  Db2vutlxTrace.Category.Db2, level, fileName, 0);

      returnValue = VSConstants.S_OK;

      try {

      // The name is used only in the trace message. Ids inside the __VSHPROPID range, or the
      // __VSHPROPID2 range below it, are shown by enum name; others are shown as numbers.
      name = propId.ToString();

      if (propId <= (int)__VSHPROPID.VSHPROPID_LAST && propId >= (int)__VSHPROPID.VSHPROPID_FIRST)
      {
        name = ((__VSHPROPID)propId).ToString();
      }
      else if (propId < (int)__VSHPROPID.VSHPROPID_FIRST && propId >= (int)__VSHPROPID2.VSHPROPID_FIRST2)
      {
        name = ((__VSHPROPID2)propId).ToString();
      }

      GetPropertyTrace.WriteInfo(0,
                                 DebuggerResources.DebugProject_31 + name); 

      switch((__VSHPROPID)propId)
      {
        case __VSHPROPID.VSHPROPID_Parent:
            if (m_documents.ContainsKey(itemId))
            {
              propVal = VSConstants.VSITEMID_ROOT;
            }
            else
            {
              propVal = VSConstants.VSITEMID_NIL;
            }
            returnValue = VSConstants.S_OK;
            break;

        // Restarts the shared cursor from the first entry; children come in the dictionary's
        // enumeration order. Example: with items 1, 2 and 3, FirstChild of the root returns 1 and
        // leaves the cursor on it. An empty dictionary, or a non-root item, gives VSITEMID_NIL.
        case __VSHPROPID.VSHPROPID_FirstChild:
            propVal = VSConstants.VSITEMID_NIL;
            if (itemId == VSConstants.VSITEMID_ROOT)
            {
                m_documents_position = m_documents.GetEnumerator();
                if (m_documents_position.MoveNext()) 
                {
                    propVal = m_documents_position.Current.Key;
                }
            }
            returnValue = VSConstants.S_OK;
            break;

        // Continues from the shared cursor and re-seeks only when the cursor is not already on
        // itemId. Continuing the example, NextSibling of 1 returns 2 without a search, and
        // NextSibling of 3 finds no further entry and returns VSITEMID_NIL.
        case __VSHPROPID.VSHPROPID_NextSibling:
            propVal = VSConstants.VSITEMID_NIL;
            if (m_documents.ContainsKey(itemId) && SeekToItem(itemId)) 
            {
                if (m_documents_position.MoveNext()) 
                {
                    propVal = m_documents_position.Current.Key;
                }
            }
            returnValue = VSConstants.S_OK;
            break;

        // The root's caption is the caption resource; any other id not in the dictionary fails
        // with E_FAIL.
        case __VSHPROPID.VSHPROPID_Caption:
            if (!m_documents.ContainsKey(itemId))
            {
              if (itemId == VSConstants.VSITEMID_ROOT)
              {
                propVal = m_caption.ToString();
                returnValue = VSConstants.S_OK;
              }
              else
              {
                propVal = null;
                returnValue = VSConstants.E_FAIL;
              }
              break;
            }

            // A child shows the moniker's Name. If the stored URL cannot be deserialized as a
            // Moniker, the raw URL is shown instead.
            try {
              IBM.Data.Tools.db2vcxml.Moniker mon = new Moniker(m_documents[itemId]);
              propVal = mon.Name;
            }
            catch (IBM.Data.Tools.db2vcxml.UrlDeserializationException) { 
              propVal = m_documents[itemId];
            }
            returnValue = VSConstants.S_OK;
            break;

        case __VSHPROPID.VSHPROPID_IconImgList:
            propVal = null;
            returnValue = VSConstants.DISP_E_MEMBERNOTFOUND;
            break;

        case __VSHPROPID.VSHPROPID_IconIndex:
            propVal = null;
            returnValue = VSConstants.DISP_E_MEMBERNOTFOUND;
            break;

        case __VSHPROPID.VSHPROPID_Expandable:
            propVal = false;
            returnValue = VSConstants.S_OK;
            break;

        case __VSHPROPID.VSHPROPID_BrowseObject:
            propVal = null;
            returnValue = VSConstants.E_NOINTERFACE;
            break;

        case __VSHPROPID.VSHPROPID_ParentHierarchy:
            if (m_documents.ContainsKey(itemId))
            {
              propVal = this;
            }
            else
            {
              propVal = null;
            }
            returnValue = VSConstants.S_OK;
            break;

        case __VSHPROPID.VSHPROPID_ParentHierarchyItemid:
            if (m_documents.ContainsKey(itemId))
            {
              propVal = VSConstants.VSITEMID_ROOT;
            }
            else
            {
              propVal = VSConstants.VSITEMID_NIL;
            }
            returnValue = VSConstants.S_OK;
            break;

        case __VSHPROPID.VSHPROPID_ShowOnlyItemCaption:
            propVal = true;
            returnValue = VSConstants.S_OK;
            break;

        case __VSHPROPID.VSHPROPID_HasEnumerationSideEffects:
            propVal = false;
            returnValue = VSConstants.S_OK;
            break;

        default:
            propVal = 0;
            returnValue = VSConstants.DISP_E_MEMBERNOTFOUND;
            break;
      }
    }
    catch(Exception e) {
      GetPropertyTrace.WriteError(0, e.ToString(), 0);
      throw;
    }
    finally {

      GetPropertyTrace.WriteExit(0, returnValue);
    }

    return returnValue;
  }

  /// <summary>
  /// Returns E_NOTIMPL with a null provider, and SetSite also ignores any provider offered, so no
  /// site is ever held.
  /// </summary>
  public int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_33, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    ppSP = null;
    trace.WriteExit(0, VSConstants.E_NOTIMPL);
    return VSConstants.E_NOTIMPL;
  }

  /// <summary>
  /// Finds the item whose stored URL equals pszName by scanning every key, using an exact,
  /// case-sensitive comparison; the first match wins. No match, including an empty dictionary,
  /// leaves VSITEMID_NIL and returns E_FAIL. The root's caption is never matched here.
  /// </summary>
  public int ParseCanonicalName(string pszName, out uint pitemid) {

    int returnValue;

    ParseCanonicalNameTrace.WriteEntry(DebuggerResources.DebugProject_03, 
                                       Db2vutlxTrace.Category.Db2, level, fileName, 0);

    returnValue = VSConstants.S_OK;
    pitemid = VSConstants.VSITEMID_NIL;

    try 
    {
        // Uses a separate key enumerator, so the shared cursor used for sibling walks is left
        // untouched.
        using (Dictionary<uint, string>.KeyCollection.Enumerator enumerate = this.m_documents.Keys.GetEnumerator())
        {
          uint itemId = 0;
          string strValue = string.Empty;
          while(enumerate.MoveNext()) {
            itemId = enumerate.Current;
            strValue = this.m_documents[itemId];
            if (strValue.Equals(pszName))
            {
              pitemid = itemId;
              break;
            }
          }
        }
        
        // VSITEMID_NIL serves as the not-found marker because stored ids are handed out upward
        // from 1.
        if (pitemid == VSConstants.VSITEMID_NIL) {

            returnValue = VSConstants.E_FAIL;
            ParseCanonicalNameTrace.WriteInfo(0,
                                              string.Format(DebuggerResources.DebugProject_34, pszName)); 
        }

      }
      catch(Exception e) {
        ParseCanonicalNameTrace.WriteError(0, e.ToString(), 0);
        throw;
      }
      finally {
        ParseCanonicalNameTrace.WriteExit(0, returnValue);
      }

      return returnValue;
  }

  /// <summary>
  /// Always allows closing, and there is nothing to save.
  /// </summary>
  public int QueryClose(out int pfCanClose) {

    QueryCloseTrace.WriteEntry(DebuggerResources.DebugProject_27,
                               Db2vutlxTrace.Category.Db2, level, fileName, 0); 

    pfCanClose = 1;

    QueryCloseTrace.WriteExit(0, VSConstants.S_OK);
    return VSConstants.S_OK;
  }

  /// <summary>
  /// SetGuidProperty and SetProperty reject every write with E_NOTIMPL, so item properties can only
  /// be read.
  /// </summary>
  public int SetGuidProperty(uint itemid, int propid, ref Guid rguid) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_35, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    trace.WriteExit(0, VSConstants.E_NOTIMPL);
    return VSConstants.E_NOTIMPL;
  }

  public int SetProperty(uint itemid, int propid, object var) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_36, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    trace.WriteExit(0, VSConstants.E_NOTIMPL);
    return VSConstants.E_NOTIMPL;
  }

  public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_37, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    trace.WriteExit(0, VSConstants.E_NOTIMPL);
    return VSConstants.E_NOTIMPL;
  }

  /// <summary>
  /// Accepts any cookie, matching AdviseHierarchyEvents, which registered nothing.
  /// </summary>
  public int UnadviseHierarchyEvents(uint dwCookie) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_39, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    trace.WriteExit(0, VSConstants.S_OK);
    return VSConstants.S_OK;
  }

  public int Unused0() {
    return VSConstants.E_NOTIMPL;
  }

  public int Unused1() {
    return VSConstants.E_NOTIMPL;
  }

  public int Unused2() {
    return VSConstants.E_NOTIMPL;
  }

  public int Unused3() {
    return VSConstants.E_NOTIMPL;
  }

  public int Unused4() {
    return VSConstants.E_NOTIMPL;
  }

  #endregion Sample VsProject Methods Unimplemented

  #region Query Navigation Commands supported

  /// <summary>
  /// Every command, for any item and command group, is reported as not supported.
  /// </summary>
  public int ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut) {

    Db2vutlxMethodTrace trace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_45, 
                                                        Db2vutlxTrace.Category.Db2, 10,
                                                        fileName, 0);
    trace.WriteExit(0, (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED);
    return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
  }

  /// <summary>
  /// Reads prgCmds[0] for the trace, so the array must hold at least one entry even though the
  /// result is always E_NOTIMPL.
  /// </summary>
  public int QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText) {

    Db2vutlxMethodTrace dtrace = new Db2vutlxMethodTrace(DebuggerResources.DebugProject_46,
                                                         Db2vutlxTrace.Category.Db2, 10,
                                                         fileName, 0);

    dtrace.WriteInfo(0, pguidCmdGroup.ToString("G") 
                        + DebuggerResources.DebugProject_47
                        + prgCmds[0].cmdID);

    dtrace.WriteExit(0, VSConstants.E_NOTIMPL);
    return VSConstants.E_NOTIMPL;
  }

  #endregion Query Navigation Commands supported

  #endregion
  
  #region Helpers
  /// <summary>
  /// Positions the shared cursor on itemid and reports whether it got there. If the cursor already
  /// sits on itemid, nothing moves, so a forward NextSibling walk costs one step per call.
  /// Otherwise the enumerator is re-created and advanced from the first entry, so any jump costs a
  /// scan.
  /// </summary>
  private bool SeekToItem(uint itemid)
  {
    SeekToItemTrace.WriteEntry(DebuggerResources.DebugProject_03,
                               Db2vutlxTrace.Category.Db2, level, fileName, 0);

    bool bFound = false;

    try {

    bool bOk = true;

    if (this.m_documents_position.Current.Key != itemid) {

      this.m_documents_position = this.m_documents.GetEnumerator();
      bOk = this.m_documents_position.MoveNext();

      while (bOk && this.m_documents_position.Current.Key != itemid) {
        bOk = this.m_documents_position.MoveNext();
      }
    }

    // bFound is decided by the key the cursor ends on, not by bOk from the last MoveNext.
    bFound = (this.m_documents_position.Current.Key == itemid);
    }
    catch(Exception e) {
      SeekToItemTrace.WriteError(0, e.ToString(), 0);
      throw;
    }
  finally {

    SeekToItemTrace.WriteExit(0, bFound ? 1 : 0);
  }

    return bFound;
}
  #endregion Helpers
}

#pragma warning restore 0169, 0219, 0414
#pragma warning restore 0108

}
