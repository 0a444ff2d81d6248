/*
 * Turns XML debugger reports into calls on an IController. The string overload of invoke sanitizes
 * the text, loads it into an XmlDocument with external resolution turned off, and passes it with
 * the accompanying byte buffer to the XmlDocument overload. That overload walks each child of the
 * Report root and dispatches on its element name. Update reports fan out to handleDefine,
 * handleUpdate, handleNull and handleVisibility in that order, and handleUpdate cuts variable
 * values out of the byte buffer using offset and length attributes. The controller reference is
 * the shared state: initSession and endSession bracket its use, and after endSession or an
 * OutputReport it is null, so every later callback is skipped.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System.Text;

using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.db2psmd
{
  /// <summary>
  /// Keeps no parsing state between calls except the controller reference; each invoke works only
  /// on its own document and buffer.
  /// </summary>
  [ComVisible(false)]
  public class ReportHandler
  {
    #region Variables

    /// <summary>
    /// Component tag passed to every trace enter call in this class.
    /// </summary>
    const Tracer.Component traceDebugger = Tracer.Component.DB2PSMD_TRACE;
    const string fileName = "ReportHandler.cs";

    /// <summary>
    /// Receiver of all callbacks; every use is guarded by a null check because endSession clears it
    /// and the constructor stores whatever is passed.
    /// </summary>
    private IController controller;
    /// <summary>
    /// Default UTF8Encoding, used to decode text variable bytes; it substitutes replacement
    /// characters for invalid byte sequences rather than throwing.
    /// </summary>
    System.Text.Encoding encoding = new System.Text.UTF8Encoding();

    #endregion

    /// <summary>
    /// Each method has its own static Tracer, so these tracers are shared by all instances of this
    /// class.
    /// </summary>
    private static Tracer ReportHandlerCtorTrace = new Tracer(); 

    /// <summary>
    /// Trace point identifiers; the numeric literals passed to enter and exit in the methods below
    /// are these values, for example exit(2, 0) in the constructor is ReportHandlerCtorExit.
    /// </summary>
    [ComVisible(false)]
    private struct FileMarks {
      public const int ReportHandlerCtorEnter = 1;
      public const int ReportHandlerCtorExit = 2;
      public const int InitSessionEnter = 3;
      public const int InitSessionExit = 4;
      public const int InvokeEnter = 5;
      public const int InvokeXml = 6;
      public const int InvokeExit = 7;
      public const int Invoke0Enter = 8;
      public const int Invoke0Exit = 9;
      public const int GetSessionIsActiveEnter = 10;
      public const int GetSessionIsActiveExit = 11;
      public const int HandleDefineEnter = 12;
      public const int HandleDefineExit = 13;
      public const int GetIntNodeValueEnter = 14;
      public const int GetIntNodeValueFormat = 15;
      public const int GetIntNodeValueNull = 16;
      public const int GetIntNodeValueOverflow = 17;
      public const int GetIntNodeValueExit = 18;
      public const int HandleUpdateEnter = 19;
      public const int HandleUpdateExit = 20;
      public const int HandleVisibilityEnter = 21;
      public const int HandleVisibilityExit = 22;
      public const int HandleUpdateLargeBitVarValueMessage0 = 23;
      public const int HandleNullEnter = 24;
      public const int HandleNullExit = 25;
      public const int HandleUpdateWarn0 = 26;
      public const int HandleUpdateWarn1 = 27;
      public const int HandleUpdateWarn2 = 28;
      public const int HandleUpdateWarn3 = 29;
      public const int EndSessionEnter = 30;
      public const int EndSessionExit = 31;
      public const int InvokeData0 = 32;
      public const int InvokeText0 = 33;
      public const int InvokeText1 = 34;
      public const int SanitizeXmlEnter = 35;
      public const int SanitizeXmlExit = 36;
      public const int SanitizeXmlText0 = 37;
      public const int Invoke0Text0 = 38;
      public const int Invoke0Text1 = 39;
    }

    private static Tracer InitSessionTrace = new Tracer();

    public static Tracer EndSessionTrace = new Tracer();

    private static Tracer InvokeTrace = new Tracer();

    private static Tracer Invoke0Trace = new Tracer();

    private static Tracer HandleDefineTrace = new Tracer();

    private static Tracer GetIntNodeValueTrace = new Tracer();

    private static Tracer HandleUpdateTrace = new Tracer();

    private static Tracer HandleNullTrace = new Tracer();

    private static Tracer HandleVisibilityTrace = new Tracer();

    /// <summary>
    /// Only stores the controller; it does not notify it, which is left to initSession.
    /// </summary>
    public ReportHandler(IController controller) {
      ReportHandlerCtorTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 1);
      this.controller = controller;
      ReportHandlerCtorTrace.exit(2, 0);
    } //ctor


    /// <summary>
    /// Forwards session start to the controller; with a null controller only the traces run.
    /// </summary>
    public void initSession() {
      InitSessionTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 3);
      if (controller != null) {
        controller.atSessionStart();
      } //if
      InitSessionTrace.exit(4, 0);
    } //initSession

    /// <summary>
    /// Notifies the controller and then drops the reference, so any later report or a second
    /// endSession call reaches no controller.
    /// </summary>
    public void endSession() {
      EndSessionTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 30);
      if (controller != null) {
        controller.atSessionEnd();
      }
      controller = null;
      EndSessionTrace.exit(31, 0);
    } //endSession

    /// <summary>
    /// Entry point for raw report text; a null or empty string is ignored and only the entry and
    /// exit traces are written.
    /// </summary>
    public void invoke(string xmlString, byte[] binData) {
      string reportText;
      XmlDocument reportXmlDoc;

      InvokeTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 5);
      try {
        if (xmlString != null && xmlString.Length > 0) {
          // Sanitizing runs before parsing so LoadXml sees the cleaned text, and the trace records
          // the cleaned text rather than the raw input.
          reportText = XmlSanitizer.sanitizeXml(xmlString);
          InvokeTrace.data(FileMarks.InvokeXml, reportText);
          if (binData.Length > 0) { InvokeTrace.data(32, Marks.placeHolder, binData); }
          reportXmlDoc = new XmlDocument();
          // A null resolver keeps LoadXml from fetching external DTDs or entities referenced by
          // the report.
          reportXmlDoc.XmlResolver = null;
          reportXmlDoc.LoadXml(reportText);
          invoke(reportXmlDoc, binData);
        }
      }
      catch (Exception e) {
        // Any failure, from sanitizing, parsing or dispatch, is traced with its message and stack
        // and rethrown to the caller, so the exit trace is not written on that path.
        InvokeTrace.catching(FileMarks.InvokeText0, e.Message);
        InvokeTrace.catching(FileMarks.InvokeText1, e.StackTrace);
        throw (e);
      }
      InvokeTrace.exit(7, 0);
    } //invoke


    /// <summary>
    /// Processes the report elements one by one in document order; the string locals persist across
    /// iterations, so a field that one case does not set keeps the value from an earlier report.
    /// </summary>
    public void invoke(XmlDocument reportXmlDoc, byte[] binData) {
      RoutineType routineType;
      XmlNodeList xmlNodeList, xmlNodeList2;
      string levelNumber, SPFullName, Type, line, hourMicrosec, indicator, SPOwner, SPName, SPSpecName;
      string iid, sqlMessage, address;

      Invoke0Trace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 8);
      try {
        // Only direct children of the Report root are dispatched; deeper elements are read by the
        // individual cases.
        xmlNodeList = reportXmlDoc.SelectNodes("/Report/*");

        SPFullName = null;

        levelNumber = Marks.placeHolder;
        SPOwner = null;
        SPName = null;
        SPSpecName = null;
        Type = null;
        line = null;
        hourMicrosec = null;
        indicator = null;

        // A missing attribute makes SelectSingleNode return null so the Value access throws, and a
        // non-numeric value makes int.Parse throw; either ends the loop, so reports after the
        // failing one in the same document are not delivered.
        foreach (XmlNode report in xmlNodeList) {
          switch (report.Name) {
            case "BreakReport":
              // The line number is the element text, while the routine name, time and indicator
              // come from attributes.
              line = report.InnerText;
              SPFullName = report.SelectSingleNode("./@sFullName").Value;
              hourMicrosec = report.SelectSingleNode("./@sHourMicrosec").Value;
              indicator = report.SelectSingleNode("./@sIndicatorULongValue").Value;

              if (controller != null) {
                controller.atBreak(int.Parse(levelNumber), SPFullName, int.Parse(line), int.Parse(indicator), hourMicrosec);
              }
              break;

            case "BreakpointReport":
              line = report.InnerText;
              SPFullName = report.SelectSingleNode("./@sFullName").Value;
              // Breakpoint reports carry an address attribute in addition to the fields of a break
              // report.
              address = report.SelectSingleNode("./@sAddress").Value;
              hourMicrosec = report.SelectSingleNode("./@sHourMicrosec").Value;
              indicator = report.SelectSingleNode("./@sIndicatorULongValue").Value;

              if (controller != null) {
                controller.atBreakpoint(int.Parse(levelNumber), SPFullName, int.Parse(address), int.Parse(line), int.Parse(indicator), hourMicrosec);
              }
              break;

            case "CallStackReport":
              if (controller != null) {
                // The stack is cleared before frames are added, so each report replaces the
                // previous stack instead of appending to it; frames are added in the document
                // order of the Level elements.
                controller.clearCallStack();
              }
              xmlNodeList2 = report.SelectNodes("./Level");
              foreach (XmlNode reportLevel in xmlNodeList2) {
                line = reportLevel.SelectSingleNode("./@LineLong").Value;
                SPFullName = reportLevel.InnerText;
                if (controller != null) {
                  controller.addCallStackFrame(int.Parse(levelNumber), SPFullName, int.Parse(line));
                }
              }
              break;

            case "DefinitionReport":
              xmlNodeList2 = report.SelectNodes("./Row");
              foreach (XmlNode n in xmlNodeList2) {
                Type = n.SelectSingleNode("./SPTYPE").InnerText;
                // Enum.Parse is case sensitive here and throws for a name that is not a
                // RoutineType member, which aborts the rest of the document.
                routineType = (RoutineType)Enum.Parse(typeof(RoutineType), Type);
                iid = n.SelectSingleNode("./IROUTINEID").InnerText;
                SPOwner = n.SelectSingleNode("./SPOWNER").InnerText;
                SPName = n.SelectSingleNode("./SPNAME").InnerText;
                SPSpecName = n.SelectSingleNode("./SPSPECNAME").InnerText;
                if (controller != null) {
                  controller.addRoutine(iid, SPName, SPOwner, SPSpecName, routineType);
                }
              }
              break;

            // Error reports are consumed without any callback.
            case "ErrorReport":
              break;

            case "ExceptionReport":
              line = report.InnerText;
              SPFullName = report.SelectSingleNode("./@sFullName").Value;
              // The SQL message attribute is passed through as the last argument of atException.
              sqlMessage = report.SelectSingleNode("./@sIBMMessageValue").Value;
              hourMicrosec = report.SelectSingleNode("./@sHourMicrosec").Value;
              indicator = report.SelectSingleNode("./@sIndicatorULongValue").Value;

              if (controller != null) {
                controller.atException(int.Parse(levelNumber), SPFullName, int.Parse(line), int.Parse(indicator), hourMicrosec, sqlMessage);
              }
              break;

            case "OutputReport":
              // Ends the session from inside the loop; since the controller becomes null, the
              // remaining reports in this document are still parsed but trigger no callbacks.
              this.endSession();
              break;

            case "RoutineReport":
              if (controller != null) {
                // A routine report is turned into a session timeout notification.
                controller.SessionTimeout();
              }
              break;

            case "UpdateReport":
              // All four handlers receive the same element and routine name, and each selects the
              // Variable children itself: definitions are sent first, then values from binData,
              // then null state, then visibility.
              SPFullName = report.SelectSingleNode("./@sFullName").Value;
              this.handleDefine(report, SPFullName);
              this.handleUpdate(report, SPFullName, binData);
              this.handleNull(report, SPFullName);
              this.handleVisibility(report, SPFullName);
              break;

            case "WarnReport":
              line = report.InnerText;
              SPFullName = report.SelectSingleNode("./@sFullName").Value;
              hourMicrosec = report.SelectSingleNode("./@sHourMicrosec").Value;
              indicator = report.SelectSingleNode("./@sIndicatorULongValue").Value;

              if (controller != null) {
                controller.atLine(int.Parse(levelNumber), SPFullName, int.Parse(line), int.Parse(indicator), hourMicrosec);
              }
              break;

            // Element names not listed above are ignored.
            default:
              break;
          } // select
        } // foreach
      } // try
      catch (Exception e) {
        Invoke0Trace.catching(FileMarks.Invoke0Text0, e.Message);
        Invoke0Trace.catching(FileMarks.Invoke0Text1, e.StackTrace);
        throw (e);
      }
      Invoke0Trace.exit(9, 0);
    } //invoke        

    /// <summary>
    /// Sends one define call per Variable child, choosing the controller method from the element
    /// name; an element with any other name is read but defines nothing.
    /// </summary>
    private void handleDefine(XmlNode n, string rid) {
      HandleDefineTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 12);

      XmlNodeList xmlNodeList;
      XmlNode typeAttribute, valueAttribute;

      int varScale, varSegSize, varSegments, varBytes;
      string varName, varRowId, varType, value;

      xmlNodeList = null;

      xmlNodeList = n.SelectNodes("./Variable");
      foreach (XmlNode var in xmlNodeList) {
        // Every field is reset for each variable so a value from the previous element cannot leak
        // into this one.
        varScale = -1;
        varSegSize = -1;
        varSegments = -1;
        varBytes = -1;
        varRowId = Marks.placeHolder;
        varType = null;
        value = null;
        varName = null;

        value = var.SelectSingleNode(Marks.placeHolder).Value;
        varScale = int.Parse(value);
        value = var.SelectSingleNode(Marks.placeHolder).Value;
        varBytes = int.Parse(value);
        varName = var.SelectSingleNode(Marks.placeHolder).Value;
        // The type attribute is optional; when it is absent varType stays null.
        typeAttribute = var.SelectSingleNode(Marks.placeHolder);
        if (typeAttribute != null) {
          varType = typeAttribute.Value;
        }
        value = var.SelectSingleNode(Marks.placeHolder).Value;
        varSegments = int.Parse(value);
        // varSegSize is set only when ValueOK is present and otherwise stays -1; only the
        // TextVariable call receives it.
        valueAttribute = var.SelectSingleNode("./@ValueOK");
        if (valueAttribute != null) {
          value = valueAttribute.Value;
          varSegSize = int.Parse(value);
        }
        value = var.SelectSingleNode("./@VarType").Value;
        // VarType must name a VariableType member, otherwise Enum.Parse throws out of this method
        // into the catch in invoke.
        VariableType vType = (VariableType)Enum.Parse(typeof(VariableType), value);
        switch (var.Name) {
          case "BitVariable":
            if (controller != null) {
              controller.defineBitVariable(int.Parse(varRowId), rid, varBytes, varName, varType, varScale, vType, varSegments);
            }
            break;

          case "TextVariable":
            if (controller != null) {
              controller.defineTextVariable(int.Parse(varRowId), rid, varBytes, varName, varType, varScale, vType, varSegments, varSegSize);
            }
            break;

          case "LargeBitVariable":
            if (controller != null) {
              controller.defineLargeBitVariable(int.Parse(varRowId), rid, varBytes, varName, varType, varScale, vType, varSegments);
            }
            break;

          case "LargeTextVariable":
            if (controller != null) {
              controller.defineLargeTextVariable(int.Parse(varRowId), rid, varBytes, varName, varType, varScale, vType, varSegments);
            }
            break;
        } // select
      } // foreach
      HandleDefineTrace.exit(13, 0);
    } //handleDefine

    /// <summary>
    /// Reads an integer from the node selected by query, returning defaultValue when the node is
    /// absent or its value is not a valid int; for example "abc" or "99999999999" yields
    /// defaultValue after the format or overflow trace. Exceptions of other types, such as those
    /// from an invalid query, are not caught.
    /// </summary>
    private static int getIntNodeValue(XmlNode node, string query, int defaultValue) {
      GetIntNodeValueTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 14);
      int value = defaultValue;
      try {
        XmlNode attr;
        attr = node.SelectSingleNode(query);
        // value is assigned only after a successful parse, so a failed parse leaves defaultValue
        // in place.
        if (attr != null)
          value = int.Parse(attr.Value);
      }
      catch (FormatException e) {
        GetIntNodeValueTrace.data(FileMarks.GetIntNodeValueFormat, e.Message, 0);
      }
      catch (ArgumentNullException e) {
        GetIntNodeValueTrace.data(FileMarks.GetIntNodeValueNull, e.Message, 0);
      }
      catch (OverflowException e) {
        GetIntNodeValueTrace.data(FileMarks.GetIntNodeValueOverflow, e.Message, 0);
      }

      GetIntNodeValueTrace.exit(18, value);
      return value;
    }

    /// <summary>
    /// True when data holds the whole slice from offset to offset + length. Comparing offset with
    /// data.Length - length avoids the overflow that offset + length could produce; with a 10-byte
    /// buffer, offset 6 and length 4 pass (6 &lt;= 6) while length 5 fails (6 &lt;= 5 is false). A
    /// -1 default from getIntNodeValue always fails.
    /// </summary>
    private static bool isInRange(byte[] data, int offset, int length) {
      return data != null && offset >= 0 && length >= 0 && offset <= data.Length - length;
    }

    /// <summary>
    /// Sends each Variable child's current value to the controller, slicing it from binData by the
    /// element's offset and length attributes; a variable whose slice is out of range is traced and
    /// skipped while the loop goes on.
    /// </summary>
    private void handleUpdate(XmlNode n, string rid, byte[] binData) {
      HandleUpdateTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 19);

      int varRowId = -1;
      // The same state value 1 is passed with every update.
      int state = 1;

      XmlNodeList xmlNodeList;

      int offset = -1, bytes = -1;
      string value = null;

      byte[] varBinValue = null;
      int lobOffset = -1, lobBytes = -1, scale = -1, segSize = -1;

      xmlNodeList = n.SelectNodes("./Variable");
      foreach (XmlNode var in xmlNodeList) {
        // Read through getIntNodeValue, so a missing or bad row id becomes -1 instead of throwing.
        varRowId = getIntNodeValue(var, Marks.placeHolder, -1);
        switch (var.Name) {
          case "BitVariable":
            offset = getIntNodeValue(var, "./@Offset", -1);
            bytes = getIntNodeValue(var, "./@Bytes", -1);

            if (!isInRange(binData, offset, bytes)) {
              string traceMessage = string.Format("Skipping updateBitVariable(): offset={0}, bytes={1}", offset, bytes);
              HandleUpdateTrace.point(false, FileMarks.HandleUpdateWarn1, traceMessage);
            }
            else {
              // The slice is copied into a fresh array, so the controller receives exactly bytes
              // bytes in an array separate from the shared buffer.
              varBinValue = new byte[bytes];
              Array.Copy(binData, offset, varBinValue, 0, bytes);

              if (controller != null) {
                controller.updateBitVariable(state, rid, varRowId, varBinValue, bytes);
              }
            }
            break;

          case "TextVariable":
            offset = getIntNodeValue(var, "./@Offset", -1);
            bytes = getIntNodeValue(var, "./@Bytes", -1);
            scale = getIntNodeValue(var, "./@Scale", -1);

            value = null;
            // The explicit -1 tests matter mainly for scale, since a -1 offset or length already
            // fails isInRange; a text variable with no Scale attribute is therefore skipped.
            if (offset == -1 || bytes == -1 || scale == -1 || !isInRange(binData, offset, bytes)) {
              string traceMessage = string.Format(Strings.updateTextVariableWarning, offset, bytes, scale);
              HandleUpdateTrace.point(false, FileMarks.HandleUpdateWarn0, traceMessage);
            }
            else {
              // Decodes exactly the bytes-long slice as UTF-8; a zero length gives an empty
              // string.
              value = encoding.GetString(binData, offset, bytes);

              if (controller != null) {
                controller.updateTextVariable(state, rid, varRowId, value);
              }
            }
            break;

          case "LargeBitVariable":
            // Large binary variables use their own LSBs offset and length attributes rather than
            // Offset and Bytes.
            lobOffset = getIntNodeValue(var, "./@LSBsOffsetULong", -1);
            lobBytes = getIntNodeValue(var, "./@LSBsLengthULong", -1);
            segSize = getIntNodeValue(var, "./@WholeSegmentsSizeULong", -1);

            string s1 = string.Format("Calling updateLargeBitVariable(): lobOffSet={0}, lobBytes={1}, binData.Length={2}, segSize={3}", new object[] { lobOffset, lobBytes, binData.Length, segSize });
            // The inputs are traced before the range check, so skipped calls are also recorded.
            HandleUpdateTrace.catching(FileMarks.HandleUpdateLargeBitVarValueMessage0, s1);

            if (!isInRange(binData, lobOffset, lobBytes)) {
              string traceMessage = string.Format("Skipping updateLargeBitVariable(): lobOffSet={0}, lobBytes={1}", lobOffset, lobBytes);
              HandleUpdateTrace.point(false, FileMarks.HandleUpdateWarn3, traceMessage);
            }
            else {
              varBinValue = new byte[lobBytes];
              Array.Copy(binData, lobOffset, varBinValue, 0, lobBytes);
              if (controller != null) {
                // segSize is passed unchecked and is -1 when WholeSegmentsSizeULong is absent.
                controller.updateLargeBitVariable(state, rid, varRowId, segSize, lobBytes, varBinValue);
              }
            }
            break;

          case "LargeTextVariable":
            offset = getIntNodeValue(var, "./@Offset", -1);
            bytes = getIntNodeValue(var, "./@Bytes", -1);
            scale = getIntNodeValue(var, "./@Scale", -1);
            // WholeSegmentsSize is not part of the skip test, so a missing value is passed on as
            // -1.
            segSize = getIntNodeValue(var, "./@WholeSegmentsSize", -1);

            value = null;
            if (offset == -1 || bytes == -1 || scale == -1 || !isInRange(binData, offset, bytes)) {
              string traceMessage = string.Format(Strings.updateTextVariableWarning, offset, bytes, scale);
              HandleUpdateTrace.point(false, FileMarks.HandleUpdateWarn2, traceMessage);
            }
            else {
              value = encoding.GetString(binData, offset, bytes);

              if (controller != null) {
                controller.updateLargeTextVariable(state, rid, varRowId, segSize, scale, value);
              }
            }

            break;
        }
      }
      HandleUpdateTrace.exit(20, 0);
    } //handleUpdate

    /// <summary>
    /// Calls updateVariableToNull once for every Variable child of the report, with no condition on
    /// the element's content; a missing or invalid VarRowId is sent as -1.
    /// </summary>
    private void handleNull(XmlNode n, string rid) {
      XmlNodeList xmlNodeList;

      HandleNullTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 24);
      xmlNodeList = n.SelectNodes("./Variable");

      foreach (XmlNode var in xmlNodeList) {
        int _varRowId = getIntNodeValue(var, "./@VarRowId", -1);
        int state = 1;
        if (controller != null) {
          controller.updateVariableToNull(state, rid, _varRowId);
        }
      } //foreach
      HandleNullTrace.exit(25, 0);
    } //handleNull


    /// <summary>
    /// Sends a visibility flag for each Variable child, taken from its text: 0 means hidden and any
    /// other integer, such as 1 or 2, means visible.
    /// </summary>
    private void handleVisibility(XmlNode n, string rid) {
      HandleVisibilityTrace.enter(Marks.placeHolder, traceDebugger, 4, Marks.placeHolder, 21);

      XmlNodeList xmlNodeList;

      int varRowId;
      bool visible;
      int state;

      xmlNodeList = n.SelectNodes("./Variable");
      foreach (XmlNode var in xmlNodeList) {
        if (var != null) {
          // Unlike handleNull, this uses int.Parse directly, so a missing VarRowId or non-numeric
          // text throws out to the catch in invoke and stops the remaining variables.
          varRowId = int.Parse(var.SelectSingleNode("./@VarRowId").Value);
          visible = (int.Parse(var.InnerText) == 0 ? false : true);

          state = 1;
          if (controller != null) {
            controller.updateVariableVisibility(state, rid, varRowId, visible);
          } //if
        } //if
      } //foreach
      HandleVisibilityTrace.exit(22, 0);
    } //handleVisibility
  } //class
} // namespace 
