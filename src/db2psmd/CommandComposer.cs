using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Collections;
using System.Threading;
using IBM.Data.Tools.Extension.Common;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.db2psmd {
    [
        ComVisible(true),
        Guid("8c082528-3371-49b4-8caf-93bc96030f77"),
        ClassInterface(ClassInterfaceType.None),
        ProgId("IBM.db2psmd.CommandComposer.2"),
        AutomationProxy(true)
    ]
    public class CommandComposer : IRouter {

        private const d.a traceDebugger = d.a.debuggerService;
        private const string fileName = "CommandComposer.cs";

        [ComVisible(false)]
        private struct FileMarks {
            public const int CommandComposerCtorEnter = 1;
            public const int CommandComposerCtorExit = 2;
            public const int EnqueueEnter = 3;
            public const int EnqueueEnqueueing = 4;
            public const int EnqueueLocking = 5;
            public const int EnqueueLocked = 6;
            public const int EnqueueUnlocked = 7;
            public const int EnqueueExit = 8;
            public const int DequeueEnter = 9;
            public const int DequeueLocking = 10;
            public const int DequeueLocked = 11;
            public const int DequeueUnlocked = 12;
            public const int ReadCommandXmlTemplateEnter = 13;
            public const int ReadCommandXmlTemplateXml = 14;
            public const int ReadCommandXmlTemplateExit = 15;
            public const int EnqueueXML = 16;
            public const int DequeueExit = 17;
            public const int StartCommandBatchEnter = 18;
            public const int StartCommandBatchExit = 19;
            public const int EndCommandBatchEnter = 20;
            public const int EndCommandBatchExit = 21;
            public const int AddToRootEnter = 22;
            public const int AddToRootExit = 23;
            public const int GetSessionTimeoutEnter = 24;
            public const int GetSessionTimeoutExit = 25;
            public const int SetSessionTimeoutEnter = 26;
            public const int SetSessionTimeoutExit = 27;
            public const int GetMaxVarReportSizeEnter = 28;
            public const int GetMaxVarReportSizeExit = 29;
            public const int SetMaxVarReportSizeEnter = 30;
            public const int SetMaxVarReportSizeExit = 31;
            public const int GetLogXMLEnter = 32;
            public const int GetLogXMLExit = 33;
            public const int RegisterRoutineEnter = 34;
            public const int RegisterRoutineExit = 35;
            public const int UnregisterRoutineEnter = 36;
            public const int UnregisterRoutineExit = 37;
            public const int GetRoutineIDEnter = 38;
            public const int GetRoutineIDExit = 39;
            public const int StartRunEnter = 40;
            public const int StartRunExit = 41;
            public const int EndRunEnter = 42;
            public const int EndRunExit = 43;
            public const int SetLargeBitVariableRangeEnter = 44;
            public const int SetLargeBitVariableRangeExit = 45;
            public const int SetLargeBitVariableValueEnter = 46;
            public const int SetLargeBitVariableValueExit = 47;
            public const int SetBitVariableValueEnter = 48;
            public const int SetBitVariableValueExit = 49;
            public const int SetLargeTextVariableValueEnter = 50;
            public const int SetLargeTextVariableValueExit = 51;
            public const int SetTextVariableValueEnter = 52;
            public const int SetTextVariableValueExit = 53;
            public const int RemoveBreakpointEnter = 54;
            public const int RemoveBreakpointExit = 55;
            public const int UpdateBreakpointEnter = 56;
            public const int UpdateBreakpointExit = 57;
            public const int AddVariableBreakpointEnter = 58;
            public const int AddVariableBreakpointExit = 59;
            public const int AddLineBreakpointEnter = 60;
            public const int AddLineBreakpointExit = 61;
            public const int StepBreakEnter = 62;
            public const int StepBreakExit = 63;
            public const int StepRunToLineEnter = 64;
            public const int StepRunToLineExit = 65;
            public const int StepRunEnter = 66;
            public const int StepRunExit = 67;
            public const int StepReturnEnter = 68;
            public const int StepReturnExit = 69;
            public const int StepOverEnter = 70;
            public const int StepOverExit = 71;
            public const int StepOutEnter = 72;
            public const int StepOutExit = 73;
            public const int StepIntoEnter = 74;
            public const int StepIntoExit = 75;
            public const int SetLogXMLEnter = 76;
            public const int SetLogXMLExit = 77;
            public const int CommandComposerCtor0Enter = 78;
            public const int CommandComposerCtor0Exit = 79;
            public const int GetCommandQueueEnter = 80;
            public const int GetCommandQueueLocking = 81;
            public const int GetCommandQueueLocked = 82;
            public const int GetCommandQueueUnlocked = 83;
            public const int GetCommandQueueExit = 84;
            public const int ShutdownEnter = 85;
            public const int ShutdownExit = 86;
            public const int SetLargeTextVariableRangeEnter = 87;
            public const int SetLargeTextVariableRangeExit = 88;
            public const int TerminateEnter = 89;
            public const int TerminateExit = 90;
            public const int EnqueueData0 = 91;
        }

        /// <summary>
        /// Writes in UTF-8
        /// </summary>
        private Encoding encoding = new UTF8Encoding();

        /// <summary>
        /// The XML template
        /// </summary>
        private XmlDocument commandXMLTemplate;

        /// <summary>
        /// The commands that are serialized and sent to peer(s)
        /// </summary>
        private XmlDocument commandXmlDoc;

        /// <summary>
        /// Current batch of commands
        /// </summary>
        private XmlNode rootNode;

        /// <summary>
        /// Extracts byte content of binStream in enqueue.
        /// </summary>
        private MemoryStream binStream;

        /// <summary>
        /// This is thread safe and used to share with routerThread.
        /// </summary>
        private Queue mCommandQueue;

        /// <summary>
        /// Maximum size of the variable report.
        /// </summary>
        private int mMaxVarReportSize;

        /// <summary>
        /// Session timeout (!0).
        /// </summary>
        private int mSessionTimeout;

        /// <summary>
        /// Current state of LogXML.
        /// </summary>
        private bool mLogXML;

        /// <summary>
        /// RouterThread that is sending the commands to the peers.
        /// </summary>
        private RouterThread mThread;

        private static d CommandComposerCtorTrace = new d();
        private static d CommandComposerCtor0Trace = new d();
        private static d CommandComposerCtor1Trace = new d();
        private static d GetCommandQueueTrace = new d();
        private static d EnqueueTrace = new d();
        private static d DequeueTrace = new d();
        private static d ReadCommandXmlTemplateTrace = new d();
        private static d ReadCommandXmlTemplate1Trace = new d();
        private static d StartCommandBatchTrace = new d();
        private static d EndCommandBatchTrace = new d();
        private static d AddToRootTrace = new d();
        private static d GetSessionTimeoutTrace = new d();
        private static d SetSessionTimeoutTrace = new d();
        private static d GetMaxVarReportSizeTrace = new d();
        private static d SetMaxVarReportSizeTrace = new d();
        private static d GetLogXMLTrace = new d();
        private static d SetLogXMLTrace = new d();
        private static d RegisterRoutineTrace = new d();
        private static d UnregisterRoutineTrace = new d();
        private static d StartRunTrace = new d();
        private static d EndRunTrace = new d();
        private static d StepIntoTrace = new d();
        private static d StepOutTrace = new d();
        private static d StepOverTrace = new d();
        private static d StepReturnTrace = new d();
        private static d StepRunTrace = new d();
        private static d StepRunToLineTrace = new d();
        private static d StepBreakTrace = new d();
        private static d AddLineBreakpointTrace = new d();
        private static d AddVariableBreakpointTrace = new d();
        private static d UpdateBreakpointTrace = new d();
        private static d RemoveBreakpointTrace = new d();
        private static d SetTextVariableValueTrace = new d();
        private static d SetLargeTextVariableValueTrace = new d();
        private static d SetBitVariableValueTrace = new d();
        private static d SetLargeBitVariableValueTrace = new d();
        private static d SetLargeBitVariableRangeTrace = new d();
        private static d ShutdownTrace = new d();
        private static d TerminateTrace = new d();
        private static d SetLargeTextVariableRangeTrace = new d();

        /// <summary>
        /// Ctor. The current directory (e.g., PSM\js) is the one assumed to
        /// contain the files asked for by the caller, unless fullpaths are
        ///  provided in commandXMLFileName.
        /// </summary>
        /// <param name="thread">RouterThread</param>
        /// <param name="commandXMLFileName">Can be YourCommands.xml.
        /// Can also be null.</param>
        public CommandComposer(RouterThread thread, string commandXMLFileName) {
            CommandComposerCtorTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.CommandComposerCtorEnter);
            mCommandQueue = new Queue(16);
            mThread = thread;
            if (null == commandXMLFileName) {
                commandXMLTemplate = readCommandXmlTemplate();
            }
            else commandXMLTemplate = readCommandXmlTemplate(commandXMLFileName);
            CommandComposerCtorTrace.a(2, 0);
        }

        /// <summary>
        /// Ctor overload. The path prefix gets computed internally.
        /// </summary>
        /// <param name="thread">RouterThread</param>
        public CommandComposer(RouterThread thread) {
            CommandComposerCtor1Trace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.CommandComposerCtorEnter);
            mCommandQueue = new Queue(16);
            mThread = thread;
            commandXMLTemplate = readCommandXmlTemplate();
            CommandComposerCtor1Trace.a(2, 0);
        }

        /// <summary>
        /// Ctor overload.
        /// </summary>
        /// <param name="commandQueue">Passed when RouterThread has been
        /// created and we can't do the creation in both places.</param>
        public CommandComposer(Queue commandQueue) {
            CommandComposerCtor0Trace.a(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.CommandComposerCtor0Enter);
            mCommandQueue = commandQueue;
            CommandComposerCtor0Trace.a(79, 0);
        }

        /// <summary>
        /// Thread safe property.
        /// </summary>
        public Queue commandQueue {
            get {
                GetCommandQueueTrace.a(
                    "CommandComposer", traceDebugger, 2, fileName, FileMarks.GetCommandQueueEnter);
                Queue cq = null;
                GetCommandQueueTrace.c(FileMarks.GetCommandQueueLocking, fileName);
                lock (mCommandQueue) {
                    GetCommandQueueTrace.c(FileMarks.GetCommandQueueLocked, fileName);
                    cq = mCommandQueue;
                }
                GetCommandQueueTrace.c(FileMarks.GetCommandQueueUnlocked, fileName);
                GetCommandQueueTrace.a(FileMarks.GetCommandQueueExit, null != cq ? 1 : 0);
                return cq;
            }
        }
    
        /// <summary>
        /// Appends the batch of commands that has been serialized into an Xml Document,
        /// together with the stream of variable data, to the command queue.
        /// </summary>
        private void enqueue() {
            EnqueueTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.EnqueueEnter);
            UTF8StringWriter utf8Sw = new UTF8StringWriter();
            commandXmlDoc.Save(utf8Sw);
            string enqueuedString = utf8Sw.ToString();
            binStream.Close();
            byte[] enqueuedArray = binStream.ToArray();
            Payload payload = new Payload(enqueuedString, enqueuedArray);
            EnqueueTrace.a(16, enqueuedString);
            if (enqueuedArray.Length > 0) {
                EnqueueTrace.a(FileMarks.EnqueueData0, fileName, enqueuedArray);
            }
            EnqueueTrace.c(FileMarks.EnqueueLocking, fileName);
            lock (mCommandQueue) {
                EnqueueTrace.c(FileMarks.EnqueueLocked, fileName);
                mCommandQueue.Enqueue(payload);
            }
            EnqueueTrace.c(FileMarks.EnqueueUnlocked, fileName);
            EnqueueTrace.a(FileMarks.EnqueueExit, 0);
        }
    
        /// <summary>
        /// We need to have another thread active on the dequeue end.  Since asynchronous input
        /// needs special consideration, the configuration here is to have a separate thread
        /// peel off the enqueue end.
        /// If the command queue is empty, null is returned.
        /// </summary>
        /// <returns>A Payload, or null</returns>
        public Payload dequeue() {
            DequeueTrace.a(
                "CommandComposer", traceDebugger, 8, fileName, FileMarks.DequeueEnter);
            Payload payload = null;
            DequeueTrace.c(FileMarks.DequeueLocking, fileName);
            lock(mCommandQueue) {
                DequeueTrace.c(FileMarks.DequeueLocked, fileName);
                if(mCommandQueue.Count > 0)
                  payload =
                    (Payload)mCommandQueue.Dequeue();
            }
            DequeueTrace.c(FileMarks.DequeueUnlocked, fileName);
            DequeueTrace.a(FileMarks.DequeueExit, null != payload ? 1 : 0);
            return payload;
        }

        /// <summary>
        /// Reads in an XML command template and returns a loaded XmlDocument.
        /// </summary>
        /// <returns>Xml document as read from the tools location.</returns> 
        private XmlDocument readCommandXmlTemplate() {
            XmlDocument commandXmlTemplate = null;
            ReadCommandXmlTemplateTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.ReadCommandXmlTemplateEnter);
            try {
                string commandsTemplateFile = null;
                try {
                    commandsTemplateFile = ExtensionUtil.ToolsLocation + "Debugger\\YourCommands.xml";
                } 
                catch (Exception e) {
                    ReadCommandXmlTemplateTrace.a(
                        0, e.ToString(), 0);
                }
                commandXmlTemplate = readCommandXmlTemplate(commandsTemplateFile);
            }
            finally {
                ReadCommandXmlTemplateTrace.a(
                    FileMarks.ReadCommandXmlTemplateExit, null != commandXmlTemplate ? 1 : 0);
            }
            return commandXmlTemplate;
        }

        /// <summary>
        /// Reads in an XML command template and returns a loaded XmlDocument.
        /// </summary>
        /// <param name="commandsTemplateFile">Name of file of tepmlates to read in</param>
        /// <returns>Xml document as read from named file.</returns> 
        private XmlDocument readCommandXmlTemplate(string commandsTemplateFile) {
            XmlDocument commandXmlTemplate = null;
            ReadCommandXmlTemplate1Trace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.ReadCommandXmlTemplateEnter);
            try {
                try {
                    StreamReader sr = File.OpenText(commandsTemplateFile);
                    commandXmlTemplate = new XmlDocument();
                    commandXmlTemplate.XmlResolver = null;
                    commandXmlTemplate.PreserveWhitespace = true;
                    string cmd = sr.ReadToEnd();
                    sr.Close();
                    ReadCommandXmlTemplate1Trace.a(
                        FileMarks.ReadCommandXmlTemplateXml, cmd);
                    commandXmlTemplate.LoadXml(cmd);
                }
                catch (Exception e) {
                    ReadCommandXmlTemplate1Trace.a(
                        0, e.ToString(), 0);
                    throw;
                }
            }
            finally {
                ReadCommandXmlTemplate1Trace.a(
                    FileMarks.ReadCommandXmlTemplateExit, null != commandXmlTemplate ? 1 : 0);
            }
            return commandXmlTemplate;
        }
    
        /// <summary>
        /// Strings together commands.
        /// </summary>
        public void startCommandBatch() {
            StartCommandBatchTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StartCommandBatchEnter);
            commandXmlDoc = new XmlDocument();
            binStream = new MemoryStream();
            rootNode = commandXmlDoc.AppendChild(commandXmlDoc.CreateElement("commands"));
            StartCommandBatchTrace.a(19, 0);
        }

        /// <summary>
        /// Params are appended to the RouterThread's command queue.
        /// </summary>
        public void endCommandBatch() {
            EndCommandBatchTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.EndCommandBatchEnter);
            enqueue();
            EndCommandBatchTrace.a(21, 0);
        }

        /// <summary>
        /// Enters a node in the streaming document after the root
        /// as determined by the string parameter.
        /// </summary>
        /// <param name="commandElement">Name of element in well-known commands file</param>
        private XmlNode addToRoot(string commandElement) {
            AddToRootTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.AddToRootEnter);
            XmlNode cmdNode = commandXMLTemplate.SelectSingleNode("/commands/" + commandElement);
            cmdNode = cmdNode.CloneNode(true);
            AddToRootTrace.a(23, 0);
            return rootNode.AppendChild(commandXmlDoc.ImportNode(cmdNode, true));
        }

        /// <summary>
        /// Property for session timeout.
        /// </summary>
        public int SessionTimeout {
            get {
                GetSessionTimeoutTrace.a(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.GetSessionTimeoutEnter);
                GetSessionTimeoutTrace.a(25, mSessionTimeout);
                return (mSessionTimeout);
            }
            set {
                SetSessionTimeoutTrace.a(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetSessionTimeoutEnter);
                mSessionTimeout = value;
                XmlNode timeoutNode = addToRoot("sessionTimeout");
                timeoutNode.InnerText = value.ToString();
                SetSessionTimeoutTrace.a(27, value);
            }
        }
    
        /// <summary>
        /// Property for max report size.
        /// </summary>
        public int MaxVarReportSize {
            get {
                GetMaxVarReportSizeTrace.a(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.GetMaxVarReportSizeEnter);
                GetMaxVarReportSizeTrace.a(29, mMaxVarReportSize);
                return (mMaxVarReportSize);
            }
            set {
                SetMaxVarReportSizeTrace.a(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetMaxVarReportSizeEnter);
                mMaxVarReportSize = value;
                XmlNode reportSizeNode = addToRoot("maxVarReportSize");
                reportSizeNode.InnerText = value.ToString();
                SetMaxVarReportSizeTrace.a(31, value);
            }
        }
    
        /// <summary>
        /// Property for log xml.
        /// </summary>
        public bool LogXML {
            get {
                GetLogXMLTrace.a(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.GetLogXMLEnter);
                GetLogXMLTrace.a(33, mLogXML ? 1 : 0 );
                return (mLogXML);
            }
            set {
                SetLogXMLTrace.a(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLogXMLEnter);
                mLogXML = value;
                XmlNode logXMLNode = addToRoot("logXML");
                logXMLNode.InnerText = ( value ? "true" : "false" );
                SetLogXMLTrace.a(77, (value ? 1 : 0));
            }
        }
    
        public void registerRoutine(string RID, string Schema, string Name, string Specific, RoutineType Type) {
            RegisterRoutineTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.RegisterRoutineEnter);
            XmlNode regNode = addToRoot("registerRoutine");
            regNode.SelectSingleNode("@rid").InnerText = RID;
            regNode.SelectSingleNode("@schema").Value = Schema;
            regNode.SelectSingleNode("@name").Value = Name;
            regNode.SelectSingleNode("@specific").Value = Specific;
            regNode.SelectSingleNode("@type").Value = Type.ToString();
            RegisterRoutineTrace.a(35, 0);
        }
    
        public void registerVariable(string RID, int Line, string Name, int VID) {
            XmlNode regVarNode = addToRoot("registerVariable");
            regVarNode.SelectSingleNode("@vid").InnerText = VID.ToString();
            regVarNode.SelectSingleNode("@rid").Value = RID;
            regVarNode.SelectSingleNode("@line").Value = Line.ToString();
            regVarNode.SelectSingleNode("@name").Value = Name;
        }
    
        public void unregisterRoutine(string RID) {
            UnregisterRoutineTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.UnregisterRoutineEnter);
            XmlNode unregNode = addToRoot("unregisterRoutine");
            unregNode.SelectSingleNode("@rid").Value = RID;
            UnregisterRoutineTrace.a(37, 0);
        }
    
        /// <summary>
        /// Unused
        /// </summary>
        public void unused() {
        }
    
        public void startRun() {
            StartRunTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StartRunEnter);
            addToRoot("startRun");
            StartRunTrace.a(41, 0);
        }
    
        public void endRun() {
            EndRunTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.EndRunEnter);
            addToRoot("endRun");
            EndRunTrace.a(43, 0);
        }
    
        public void stepInto() {
            StepIntoTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepIntoEnter);
            addToRoot("stepInto");
            StepIntoTrace.a(75, 0);
        }
    
        public void stepOut() {
            StepOutTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepOutEnter);
            addToRoot("stepOut");
            StepOutTrace.a(73, 0);
        }
    
        public void stepOver() {
            StepOverTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepOverEnter);
            addToRoot("stepOver");
            StepOverTrace.a(71, 0);
        }
    
        public void stepReturn() {
            StepReturnTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepReturnEnter);
            addToRoot("stepReturn");
            StepReturnTrace.a(69, 0);
        }
    
        public void stepRun() {
            StepRunTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepRunEnter);
            addToRoot("stepRun");
            StepRunTrace.a(67, 0);
        }
    
        public void stepRunToLine(string RID, int line) {
            StepRunToLineTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepRunToLineEnter);
            XmlNode rtlNode = addToRoot("stepRunToLine");
            rtlNode.InnerText = line.ToString();
            StepRunToLineTrace.a(65, 0);
        }
    
        public void stepBreak() {
            StepBreakTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepBreakEnter);
            addToRoot("stepBreak");
            StepBreakTrace.a(63, 0);
        }
    
        public void addLineBreakPoint(string RID, int BID, bool IsEnabled, int Line, int Nth, PassCountMode Mode) {
            AddLineBreakpointTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.AddLineBreakpointEnter);
            XmlNode addNode = addToRoot("addLineBreakpoint");
            addNode.SelectSingleNode("@rid").Value = RID;
            addNode.SelectSingleNode("@line").Value = Line.ToString();
            addNode.SelectSingleNode("@enabled").Value = (IsEnabled ? "true" : "false");
            addNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            AddLineBreakpointTrace.a(61, 0);
        }
    
        public void addVariableBreakPoint(string RID, int BID, bool IsEnabled, int VID, int Nth, PassCountMode Mode) {
            AddVariableBreakpointTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.AddVariableBreakpointEnter);
            XmlNode addNode = addToRoot("addVariableBreakpoint");
            addNode.SelectSingleNode("@rid").Value = RID;
            addNode.SelectSingleNode("@vid").Value = VID.ToString();
            addNode.SelectSingleNode("@enabled").Value = (IsEnabled ? "true" : "false");
            addNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            AddVariableBreakpointTrace.a(59, 0);
        }
    
        public void updateBreakpoint(string RID, int BID, bool IsEnabled, int Nth, PassCountMode Mode) {
            UpdateBreakpointTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.UpdateBreakpointEnter);
            XmlNode updateNode = null;
            if (IsEnabled) {
                updateNode = addToRoot("updateBreakpoint");
            }
            else {
                updateNode = addToRoot("deleteBreakpoint");
            }
            updateNode.SelectSingleNode("@rid").Value = RID;
            updateNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            UpdateBreakpointTrace.a(57, 0);
        }
    
        public void removeBreakpoint(string RID, int BID) {
            RemoveBreakpointTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.RemoveBreakpointEnter);
            XmlNode removeNode = addToRoot("removeBreakpoint");
            removeNode.SelectSingleNode("@rid").Value = RID;
            removeNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            RemoveBreakpointTrace.a(55, 0);
        }
    
        public void setTextVariableValue(int FID, string RID, int VID, string Value, bool IsNull) {
            SetTextVariableValueTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetTextVariableValueEnter);
            if (!IsNull) {
                byte[] valueBytes = encoding.GetBytes(Value);
                int byteLength = valueBytes.Length;
                XmlNode setTextNode = addToRoot("setTextVariableValue");
                setTextNode.SelectSingleNode("@rid").Value = RID;
                setTextNode.SelectSingleNode("@vid").Value = VID.ToString();
                setTextNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                setTextNode.SelectSingleNode("@byteLength").Value = byteLength.ToString();
                setTextNode.SelectSingleNode("@charOffset").Value = Value.Length.ToString();
                binStream.Write(valueBytes, 0, byteLength);
            }
            else {
                XmlNode setTextNull = addToRoot("setTextVariableValue");
                setTextNull.SelectSingleNode("@rid").Value = RID;
                setTextNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetTextVariableValueTrace.a(53, 0);
        }
    
        public void setLargeTextVariableValue(int FID, string RID, int VID, string Value, int Offset, bool IsNull) {
            SetLargeTextVariableValueTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLargeTextVariableValueEnter);
            if (!IsNull) {
                byte[] valueBytes = encoding.GetBytes(Value);
                int byteLength = valueBytes.Length;
                XmlNode setTextNode = addToRoot("setLargeTextVariableValue");
                setTextNode.SelectSingleNode("@rid").Value = RID;
                setTextNode.SelectSingleNode("@vid").Value = VID.ToString();
                setTextNode.SelectSingleNode("@offset").Value = Offset.ToString();
                setTextNode.SelectSingleNode("@length").Value = Value.Length.ToString();
                setTextNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                setTextNode.SelectSingleNode("@byteLength").Value = byteLength.ToString();
                binStream.Write(valueBytes, 0, byteLength);
            }
            else {
                XmlNode setTextNull = addToRoot("setTextVariableValue");
                setTextNull.SelectSingleNode("@rid").Value = RID;
                setTextNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetLargeTextVariableValueTrace.a(51, 0);
        }
      
        public void setBitVariableValue(int FID, string RID, int VID, byte[] Value, bool IsNull) {
            SetBitVariableValueTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetBitVariableValueEnter);
            if (!IsNull) {
                XmlNode setBitNode = addToRoot("setBitVariableValue");
                setBitNode.SelectSingleNode("@rid").Value = RID;
                setBitNode.SelectSingleNode("@vid").Value = VID.ToString();
                setBitNode.SelectSingleNode("@byteLength").Value = Value.Length.ToString();
                setBitNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                binStream.Write(Value, 0, Value.Length);
            }
            else {
                XmlNode setBitNull = addToRoot("setBitVariableValue");
                setBitNull.SelectSingleNode("@rid").Value = RID;
                setBitNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetBitVariableValueTrace.a(49, 0);
        }
      
        public void setLargeBitVariableValue(int FID, string RID, int VID, byte[] Value, int Offset, int Size, bool IsNull) {
            SetLargeBitVariableValueTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLargeBitVariableValueEnter);
            if (!IsNull) {
                XmlNode setBitNode = addToRoot("setLargeBitVariableValue");
                setBitNode.SelectSingleNode("@rid").Value = RID;
                setBitNode.SelectSingleNode("@vid").Value = VID.ToString();
                setBitNode.SelectSingleNode("@offset").Value = Offset.ToString();
                setBitNode.SelectSingleNode("@byteLength").Value = Value.Length.ToString();
                setBitNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                binStream.Write(Value, 0, Value.Length);
            }
            else {
                XmlNode setBitNull = addToRoot("setBitVariableValue");
                setBitNull.SelectSingleNode("@rid").Value = RID;
                setBitNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetLargeBitVariableValueTrace.a(47, 0);
        }
      
        public void setLargeBitVariableRange(int FID, string RID, int VID, int Offset, int Size) {
            SetLargeBitVariableRangeTrace.a(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLargeBitVariableRangeEnter);
            XmlNode setBitNode = addToRoot("setLargeBitVariableValue");
            setBitNode.SelectSingleNode("@rid").Value = RID;
            setBitNode.SelectSingleNode("@vid").Value = VID.ToString();
            setBitNode.SelectSingleNode("@offset").Value = Offset.ToString();
            setBitNode.SelectSingleNode("@byteLength").Value = Size.ToString();
            SetLargeBitVariableRangeTrace.a(45, 0);
        }
    
        /// <summary>
        /// Stops the router thread, if there is one.
        /// </summary>
        /// <param name="force">If set to true, the thread is aborted
        /// on the spot instead of being shut down.</param>
        public void shutdown(bool force) {
            ShutdownTrace.a(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.ShutdownEnter);
            if (null != mThread) {
                if (force) {
                    mThread.abort();
                }
                else {
                    mThread.shutdown();
                }
            }
            ShutdownTrace.a(86, 0);
        }
    
        public void setLargeTextVariableRange(int FID, string RID, int VID, int Offset, int Size) {
            SetLargeTextVariableRangeTrace.a(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.SetLargeTextVariableRangeEnter);
            XmlNode setTextNode = addToRoot("setLargeTextVariableValue");
            setTextNode.SelectSingleNode("@rid").Value = RID;
            setTextNode.SelectSingleNode("@vid").Value = VID.ToString();
            setTextNode.SelectSingleNode("@offset").Value = Offset.ToString();
            setTextNode.SelectSingleNode("@length").Value = Size.ToString();
            SetLargeTextVariableRangeTrace.a(88, 0);
        }
    
        public void terminate() {
            TerminateTrace.a(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.TerminateEnter);
            addToRoot("terminate");
            TerminateTrace.a(90, 0);
        }
    }
}
