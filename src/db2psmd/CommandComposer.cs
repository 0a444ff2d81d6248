/*
 * Builds batches of debugger commands as XML and queues them, with any variable data, for a router
 * thread to send. Each command element is copied by name from a template document and appended
 * under a "commands" root, and then its attributes, which the template must already define, are
 * filled in. The template is, by default, Debugger\YourCommands.xml under the tools location. Text
 * and binary variable values are written as raw bytes into a memory stream kept for each batch,
 * and the XML records each value's byteOffset and byteLength within that stream. Callers must call
 * startCommandBatch, then any command methods or property setters, then endCommandBatch, which
 * packs the XML text and byte array into a Payload and puts it on a queue that enqueue and dequeue
 * share under one lock.
 */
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
    /// <summary>
    /// Exposed to COM under a fixed Guid and ProgId, and changing either changes the identity COM
    /// clients create it by. ClassInterfaceType.None means no class interface is generated, so COM
    /// callers reach the object only through the interfaces it implements, here IRouter.
    /// </summary>
    [
        ComVisible(true),
        Guid("8c082528-3371-49b4-8caf-93bc96030f77"),
        ClassInterface(ClassInterfaceType.None),
        ProgId("IBM.db2psmd.CommandComposer.2"),
        AutomationProxy(true)
    ]
    public class CommandComposer : IRouter {

        /// <summary>
        /// Trace area and source name passed on the entering Record call of every traced method
        /// below.
        /// </summary>
        private const MethodTrace.Area traceDebugger = MethodTrace.Area.debuggerService;
        private const string fileName = "CommandComposer.cs";

        /// <summary>
        /// Numbered trace points, mostly an enter and exit pair per method plus lock and data
        /// marks. Many methods pass the exit number as a literal rather than by name: for example,
        /// Record(19, 0) in startCommandBatch is StartCommandBatchExit. Renumbering a mark
        /// therefore means updating those literals too.
        /// </summary>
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

        /// <summary>
        /// One static trace object per traced method, shared by every instance. The two-argument
        /// constructor records through CommandComposerCtorTrace, the thread-only constructor
        /// through CommandComposerCtor1Trace and the queue constructor through
        /// CommandComposerCtor0Trace, and each readCommandXmlTemplate overload has its own object.
        /// </summary>
        private static MethodTrace CommandComposerCtorTrace = new MethodTrace();
        private static MethodTrace CommandComposerCtor0Trace = new MethodTrace();
        private static MethodTrace CommandComposerCtor1Trace = new MethodTrace();
        private static MethodTrace GetCommandQueueTrace = new MethodTrace();
        private static MethodTrace EnqueueTrace = new MethodTrace();
        private static MethodTrace DequeueTrace = new MethodTrace();
        private static MethodTrace ReadCommandXmlTemplateTrace = new MethodTrace();
        private static MethodTrace ReadCommandXmlTemplate1Trace = new MethodTrace();
        private static MethodTrace StartCommandBatchTrace = new MethodTrace();
        private static MethodTrace EndCommandBatchTrace = new MethodTrace();
        private static MethodTrace AddToRootTrace = new MethodTrace();
        private static MethodTrace GetSessionTimeoutTrace = new MethodTrace();
        private static MethodTrace SetSessionTimeoutTrace = new MethodTrace();
        private static MethodTrace GetMaxVarReportSizeTrace = new MethodTrace();
        private static MethodTrace SetMaxVarReportSizeTrace = new MethodTrace();
        private static MethodTrace GetLogXMLTrace = new MethodTrace();
        private static MethodTrace SetLogXMLTrace = new MethodTrace();
        private static MethodTrace RegisterRoutineTrace = new MethodTrace();
        private static MethodTrace UnregisterRoutineTrace = new MethodTrace();
        private static MethodTrace StartRunTrace = new MethodTrace();
        private static MethodTrace EndRunTrace = new MethodTrace();
        private static MethodTrace StepIntoTrace = new MethodTrace();
        private static MethodTrace StepOutTrace = new MethodTrace();
        private static MethodTrace StepOverTrace = new MethodTrace();
        private static MethodTrace StepReturnTrace = new MethodTrace();
        private static MethodTrace StepRunTrace = new MethodTrace();
        private static MethodTrace StepRunToLineTrace = new MethodTrace();
        private static MethodTrace StepBreakTrace = new MethodTrace();
        private static MethodTrace AddLineBreakpointTrace = new MethodTrace();
        private static MethodTrace AddVariableBreakpointTrace = new MethodTrace();
        private static MethodTrace UpdateBreakpointTrace = new MethodTrace();
        private static MethodTrace RemoveBreakpointTrace = new MethodTrace();
        private static MethodTrace SetTextVariableValueTrace = new MethodTrace();
        private static MethodTrace SetLargeTextVariableValueTrace = new MethodTrace();
        private static MethodTrace SetBitVariableValueTrace = new MethodTrace();
        private static MethodTrace SetLargeBitVariableValueTrace = new MethodTrace();
        private static MethodTrace SetLargeBitVariableRangeTrace = new MethodTrace();
        private static MethodTrace ShutdownTrace = new MethodTrace();
        private static MethodTrace TerminateTrace = new MethodTrace();
        private static MethodTrace SetLargeTextVariableRangeTrace = new MethodTrace();

        /// <summary>
        /// Ctor. The current directory (e.g., PSM\js) is the one assumed to
        /// contain the files asked for by the caller, unless fullpaths are
        ///  provided in commandXMLFileName.
        /// </summary>
        /// <param name="thread">RouterThread</param>
        /// <param name="commandXMLFileName">Can be YourCommands.xml.
        /// Can also be null.</param>
        public CommandComposer(RouterThread thread, string commandXMLFileName) {
            CommandComposerCtorTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.CommandComposerCtorEnter);
            // Initial capacity of 16, and the Queue grows past that as needed. This instance
            // creates and owns the queue, and other code reaches it through the commandQueue
            // property.
            mCommandQueue = new Queue(16);
            mThread = thread;
            // A null name falls back to the default template under the tools location, and a
            // relative name is opened against the process's current directory. Either way, a
            // missing or malformed file throws out of the constructor, because
            // readCommandXmlTemplate rethrows.
            if (null == commandXMLFileName) {
                commandXMLTemplate = readCommandXmlTemplate();
            }
            else commandXMLTemplate = readCommandXmlTemplate(commandXMLFileName);
            // 2 is FileMarks.CommandComposerCtorExit.
            CommandComposerCtorTrace.Record(2, 0);
        }

        /// <summary>
        /// Ctor overload. The path prefix gets computed internally.
        /// </summary>
        /// <param name="thread">RouterThread</param>
        public CommandComposer(RouterThread thread) {
            // Behaves like the two-argument constructor given a null file name: it creates its own
            // queue, stores the thread and loads the default template.
            CommandComposerCtor1Trace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.CommandComposerCtorEnter);
            mCommandQueue = new Queue(16);
            mThread = thread;
            commandXMLTemplate = readCommandXmlTemplate();
            CommandComposerCtor1Trace.Record(2, 0);
        }

        /// <summary>
        /// Ctor overload.
        /// </summary>
        /// <param name="commandQueue">Passed when RouterThread has been
        /// created and we can't do the creation in both places.</param>
        public CommandComposer(Queue commandQueue) {
            // Only the queue is set; no template, thread or batch is created. An instance built
            // this way can serve dequeue and commandQueue, and shutdown does nothing on it. Any
            // command method, though, reaches addToRoot with a null template and throws.
            CommandComposerCtor0Trace.Record(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.CommandComposerCtor0Enter);
            mCommandQueue = commandQueue;
            // 79 is FileMarks.CommandComposerCtor0Exit, a mark separate from the one the other two
            // constructors use.
            CommandComposerCtor0Trace.Record(79, 0);
        }

        /// <summary>
        /// Thread safe property.
        /// </summary>
        public Queue commandQueue {
            get {
                GetCommandQueueTrace.Record(
                    "CommandComposer", traceDebugger, 2, fileName, FileMarks.GetCommandQueueEnter);
                // Returns the very object that enqueue and dequeue lock on. Code that shares the
                // queue must lock on this same object for its access to exclude theirs, since a
                // plain Queue is not synchronized.
                Queue cq = null;
                GetCommandQueueTrace.Text(FileMarks.GetCommandQueueLocking, fileName);
                lock (mCommandQueue) {
                    GetCommandQueueTrace.Text(FileMarks.GetCommandQueueLocked, fileName);
                    cq = mCommandQueue;
                }
                GetCommandQueueTrace.Text(FileMarks.GetCommandQueueUnlocked, fileName);
                // Records 1 when a queue exists and 0 otherwise.
                GetCommandQueueTrace.Record(FileMarks.GetCommandQueueExit, null != cq ? 1 : 0);
                return cq;
            }
        }
    
        /// <summary>
        /// Appends the batch of commands that has been serialized into an Xml Document,
        /// together with the stream of variable data, to the command queue.
        /// </summary>
        private void enqueue() {
            EnqueueTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.EnqueueEnter);
            // The XML is serialized to text first. The byteOffset attributes written by the
            // set...Value methods point into the byte array taken from binStream just below.
            UTF8StringWriter utf8Sw = new UTF8StringWriter();
            commandXmlDoc.Save(utf8Sw);
            string enqueuedString = utf8Sw.ToString();
            // MemoryStream.ToArray still returns the contents after Close, so closing first loses
            // nothing. From here on the stream is closed, so a value write in the same batch would
            // throw ObjectDisposedException until startCommandBatch makes a new stream.
            binStream.Close();
            byte[] enqueuedArray = binStream.ToArray();
            // The payload pairs the XML text with the bytes. For example, a batch holding one text
            // value "ab" yields XML with byteOffset="0" and byteLength="2", plus a two-byte array.
            Payload payload = new Payload(enqueuedString, enqueuedArray);
            // 16 is FileMarks.EnqueueXML; the whole XML text goes into the trace.
            EnqueueTrace.Record(16, enqueuedString);
            // The byte array is dumped to the trace only when the batch wrote any variable data.
            if (enqueuedArray.Length > 0) {
                EnqueueTrace.Record(FileMarks.EnqueueData0, fileName, enqueuedArray);
            }
            EnqueueTrace.Text(FileMarks.EnqueueLocking, fileName);
            // Locking on the queue itself, the same monitor dequeue and commandQueue use, keeps a
            // consumer on another thread from touching the Queue while it is being modified.
            lock (mCommandQueue) {
                EnqueueTrace.Text(FileMarks.EnqueueLocked, fileName);
                mCommandQueue.Enqueue(payload);
            }
            EnqueueTrace.Text(FileMarks.EnqueueUnlocked, fileName);
            EnqueueTrace.Record(FileMarks.EnqueueExit, 0);
        }
    
        /// <summary>
        /// We need to have another thread active on the dequeue end.  Since asynchronous input
        /// needs special consideration, the configuration here is to have a separate thread
        /// peel off the enqueue end.
        /// If the command queue is empty, null is returned.
        /// </summary>
        /// <returns>A Payload, or null</returns>
        public Payload dequeue() {
            DequeueTrace.Record(
                "CommandComposer", traceDebugger, 8, fileName, FileMarks.DequeueEnter);
            // Does not block: it returns null at once on an empty queue instead of waiting for a
            // payload.
            Payload payload = null;
            DequeueTrace.Text(FileMarks.DequeueLocking, fileName);
            lock(mCommandQueue) {
                DequeueTrace.Text(FileMarks.DequeueLocked, fileName);
                // Count is checked inside the lock, so no other thread can empty the queue between
                // the check and Dequeue, which would throw InvalidOperationException on an empty
                // Queue. The cast expects every item to be a Payload, as enqueue supplies; any
                // other item would throw InvalidCastException.
                if(mCommandQueue.Count > 0)
                  payload =
                    (Payload)mCommandQueue.Dequeue();
            }
            DequeueTrace.Text(FileMarks.DequeueUnlocked, fileName);
            // Records 1 if a payload was taken and 0 if the queue was empty.
            DequeueTrace.Record(FileMarks.DequeueExit, null != payload ? 1 : 0);
            return payload;
        }

        /// <summary>
        /// Reads in an XML command template and returns a loaded XmlDocument.
        /// </summary>
        /// <returns>Xml document as read from the tools location.</returns> 
        private XmlDocument readCommandXmlTemplate() {
            XmlDocument commandXmlTemplate = null;
            ReadCommandXmlTemplateTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.ReadCommandXmlTemplateEnter);
            try {
                string commandsTemplateFile = null;
                try {
                    // The tools location is joined by plain concatenation, so it has to end with a
                    // path separator for this path to be right. If reading it throws, the
                    // exception is traced and the path stays null.
                    commandsTemplateFile = ExtensionUtil.ToolsLocation + "Debugger\\YourCommands.xml";
                } 
                catch (Exception e) {
                    ReadCommandXmlTemplateTrace.Record(
                        0, e.ToString(), 0);
                }
                // Given a null path, the overload's File.OpenText throws ArgumentNullException,
                // which is traced there and rethrown, so a failure to find the tools location
                // still surfaces to the constructor.
                commandXmlTemplate = readCommandXmlTemplate(commandsTemplateFile);
            }
            finally {
                // Runs whether the load returned or threw, recording 1 if a document object was
                // created and 0 if not.
                ReadCommandXmlTemplateTrace.Record(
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
            ReadCommandXmlTemplate1Trace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.ReadCommandXmlTemplateEnter);
            try {
                try {
                    // File.OpenText opens the file as UTF-8 text, and a relative name resolves
                    // against the current directory. The whole file is read into a string before
                    // parsing.
                    StreamReader sr = File.OpenText(commandsTemplateFile);
                    commandXmlTemplate = new XmlDocument();
                    // With no XmlResolver, LoadXml does not fetch external DTDs or entities that
                    // the template refers to.
                    commandXmlTemplate.XmlResolver = null;
                    // Whitespace nodes are kept, so elements cloned from the template carry their
                    // original spacing into every batch.
                    commandXmlTemplate.PreserveWhitespace = true;
                    string cmd = sr.ReadToEnd();
                    sr.Close();
                    ReadCommandXmlTemplate1Trace.Record(
                        FileMarks.ReadCommandXmlTemplateXml, cmd);
                    commandXmlTemplate.LoadXml(cmd);
                }
                catch (Exception e) {
                    // Any failure, such as a missing file, a null name or malformed XML, is traced
                    // and rethrown unchanged; no empty template is substituted.
                    ReadCommandXmlTemplate1Trace.Record(
                        0, e.ToString(), 0);
                    throw;
                }
            }
            finally {
                // Exit mark recorded on both the success and the failure path.
                ReadCommandXmlTemplate1Trace.Record(
                    FileMarks.ReadCommandXmlTemplateExit, null != commandXmlTemplate ? 1 : 0);
            }
            return commandXmlTemplate;
        }
    
        /// <summary>
        /// Strings together commands.
        /// </summary>
        public void startCommandBatch() {
            StartCommandBatchTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StartCommandBatchEnter);
            // Each batch gets a fresh document and stream, so a batch begun and not ended is
            // dropped without being queued. Byte offsets in the new batch start again at 0.
            commandXmlDoc = new XmlDocument();
            binStream = new MemoryStream();
            // The root is named commands, the same name addToRoot's XPath expects at the top of
            // the template. As a result, command elements sit under a like-named root in both
            // documents.
            rootNode = commandXmlDoc.AppendChild(commandXmlDoc.CreateElement("commands"));
            StartCommandBatchTrace.Record(19, 0);
        }

        /// <summary>
        /// Params are appended to the RouterThread's command queue.
        /// </summary>
        public void endCommandBatch() {
            EndCommandBatchTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.EndCommandBatchEnter);
            // Queues the current document as it stands. Nothing is reset here, so calling this
            // twice without a new startCommandBatch queues the same XML and bytes a second time.
            enqueue();
            EndCommandBatchTrace.Record(21, 0);
        }

        /// <summary>
        /// Enters a node in the streaming document after the root
        /// as determined by the string parameter.
        /// </summary>
        /// <param name="commandElement">Name of element in well-known commands file</param>
        private XmlNode addToRoot(string commandElement) {
            AddToRootTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.AddToRootEnter);
            // Selects the first child of the template's commands root that has this name. A name
            // the template lacks yields null, and CloneNode then throws NullReferenceException, so
            // every command name used below must exist in the template file.
            XmlNode cmdNode = commandXMLTemplate.SelectSingleNode("/commands/" + commandElement);
            cmdNode = cmdNode.CloneNode(true);
            // 23 is FileMarks.AddToRootExit, recorded just before the append rather than after it.
            AddToRootTrace.Record(23, 0);
            // ImportNode makes a deep copy owned by commandXmlDoc; appending a node owned by the
            // template document directly would throw ArgumentException. The appended node is
            // returned so callers can fill in its attributes. Those attributes must already exist
            // on the template element, since callers set them through SelectSingleNode("@...")
            // with no null check.
            return rootNode.AppendChild(commandXmlDoc.ImportNode(cmdNode, true));
        }

        /// <summary>
        /// Property for session timeout.
        /// </summary>
        public int SessionTimeout {
            get {
                GetSessionTimeoutTrace.Record(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.GetSessionTimeoutEnter);
                // Returns the last value set through this property, which is 0 until the first
                // set; it is not read back from any peer.
                GetSessionTimeoutTrace.Record(25, mSessionTimeout);
                return (mSessionTimeout);
            }
            set {
                SetSessionTimeoutTrace.Record(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetSessionTimeoutEnter);
                // Each set appends a sessionTimeout element to the open batch, so
                // startCommandBatch must have been called first. Setting it twice in one batch
                // sends two elements, in that order.
                mSessionTimeout = value;
                XmlNode timeoutNode = addToRoot("sessionTimeout");
                // Sent as decimal text: a value of 30 makes the element's text "30", replacing any
                // content the template element had.
                timeoutNode.InnerText = value.ToString();
                SetSessionTimeoutTrace.Record(27, value);
            }
        }
    
        /// <summary>
        /// Property for max report size.
        /// </summary>
        public int MaxVarReportSize {
            get {
                GetMaxVarReportSizeTrace.Record(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.GetMaxVarReportSizeEnter);
                // Returns the cached value, 0 until set; nothing is fetched from a peer.
                GetMaxVarReportSizeTrace.Record(29, mMaxVarReportSize);
                return (mMaxVarReportSize);
            }
            set {
                SetMaxVarReportSizeTrace.Record(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetMaxVarReportSizeEnter);
                // Like SessionTimeout, each set both caches the value and appends a
                // maxVarReportSize element to the open batch.
                mMaxVarReportSize = value;
                XmlNode reportSizeNode = addToRoot("maxVarReportSize");
                // Decimal text: 4096 becomes the element text "4096", replacing the template
                // element's content.
                reportSizeNode.InnerText = value.ToString();
                SetMaxVarReportSizeTrace.Record(31, value);
            }
        }
    
        /// <summary>
        /// Property for log xml.
        /// </summary>
        public bool LogXML {
            get {
                GetLogXMLTrace.Record(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.GetLogXMLEnter);
                // Traced as 1 or 0 because the recorder is given an integer.
                GetLogXMLTrace.Record(33, mLogXML ? 1 : 0 );
                return (mLogXML);
            }
            set {
                SetLogXMLTrace.Record(
                    "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLogXMLEnter);
                // Caches the flag and appends a logXML element, so a batch has to be open.
                mLogXML = value;
                XmlNode logXMLNode = addToRoot("logXML");
                // Sent as lowercase "true" or "false" text rather than bool.ToString, which would
                // give "True" or "False".
                logXMLNode.InnerText = ( value ? "true" : "false" );
                // 77 is FileMarks.SetLogXMLExit.
                SetLogXMLTrace.Record(77, (value ? 1 : 0));
            }
        }
    
        /// <summary>
        /// Appends a registerRoutine element describing one routine, whose template element must
        /// carry rid, schema, name, specific and type attributes. Type is sent as the enum's
        /// ToString, which is its member name, or its number for a value with no named member.
        /// </summary>
        public void registerRoutine(string RID, string Schema, string Name, string Specific, RoutineType Type) {
            RegisterRoutineTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.RegisterRoutineEnter);
            XmlNode regNode = addToRoot("registerRoutine");
            regNode.SelectSingleNode("@rid").InnerText = RID;
            regNode.SelectSingleNode("@schema").Value = Schema;
            regNode.SelectSingleNode("@name").Value = Name;
            regNode.SelectSingleNode("@specific").Value = Specific;
            regNode.SelectSingleNode("@type").Value = Type.ToString();
            RegisterRoutineTrace.Record(35, 0);
        }
    
        /// <summary>
        /// Appends a registerVariable element that ties variable VID, declared at Line, to routine
        /// RID, with numbers sent as decimal text. Unlike its neighbours, this method records no
        /// trace.
        /// </summary>
        public void registerVariable(string RID, int Line, string Name, int VID) {
            XmlNode regVarNode = addToRoot("registerVariable");
            regVarNode.SelectSingleNode("@vid").InnerText = VID.ToString();
            regVarNode.SelectSingleNode("@rid").Value = RID;
            regVarNode.SelectSingleNode("@line").Value = Line.ToString();
            regVarNode.SelectSingleNode("@name").Value = Name;
        }
    
        /// <summary>
        /// Appends an unregisterRoutine element that carries only the routine id.
        /// </summary>
        public void unregisterRoutine(string RID) {
            UnregisterRoutineTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.UnregisterRoutineEnter);
            XmlNode unregNode = addToRoot("unregisterRoutine");
            unregNode.SelectSingleNode("@rid").Value = RID;
            UnregisterRoutineTrace.Record(37, 0);
        }
    
        /// <summary>
        /// Unused
        /// </summary>
        public void unused() {
        }
    
        /// <summary>
        /// Appends a startRun element copied from the template as is. Like every command here, it
        /// is only sent when endCommandBatch queues the batch.
        /// </summary>
        public void startRun() {
            StartRunTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StartRunEnter);
            addToRoot("startRun");
            StartRunTrace.Record(41, 0);
        }
    
        /// <summary>
        /// Parameterless endRun element, following the same pattern as startRun; 43 below is
        /// EndRunExit.
        /// </summary>
        public void endRun() {
            EndRunTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.EndRunEnter);
            addToRoot("endRun");
            EndRunTrace.Record(43, 0);
        }
    
        /// <summary>
        /// Parameterless stepInto element; 75 below is StepIntoExit.
        /// </summary>
        public void stepInto() {
            StepIntoTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepIntoEnter);
            addToRoot("stepInto");
            StepIntoTrace.Record(75, 0);
        }
    
        /// <summary>
        /// Parameterless stepOut element; 73 below is StepOutExit.
        /// </summary>
        public void stepOut() {
            StepOutTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepOutEnter);
            addToRoot("stepOut");
            StepOutTrace.Record(73, 0);
        }
    
        /// <summary>
        /// Parameterless stepOver element; 71 below is StepOverExit.
        /// </summary>
        public void stepOver() {
            StepOverTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepOverEnter);
            addToRoot("stepOver");
            StepOverTrace.Record(71, 0);
        }
    
        /// <summary>
        /// Parameterless stepReturn element; 69 below is StepReturnExit.
        /// </summary>
        public void stepReturn() {
            StepReturnTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepReturnEnter);
            addToRoot("stepReturn");
            StepReturnTrace.Record(69, 0);
        }
    
        /// <summary>
        /// Parameterless stepRun element; 67 below is StepRunExit.
        /// </summary>
        public void stepRun() {
            StepRunTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepRunEnter);
            addToRoot("stepRun");
            StepRunTrace.Record(67, 0);
        }
    
        public void stepRunToLine(string RID, int line) {
            StepRunToLineTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepRunToLineEnter);
            XmlNode rtlNode = addToRoot("stepRunToLine");
            rtlNode.InnerText = line.ToString();
            StepRunToLineTrace.Record(65, 0);
        }
    
        /// <summary>
        /// Parameterless stepBreak element; 63 below is StepBreakExit.
        /// </summary>
        public void stepBreak() {
            StepBreakTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.StepBreakEnter);
            addToRoot("stepBreak");
            StepBreakTrace.Record(63, 0);
        }
    
        /// <summary>
        /// Appends an addLineBreakpoint element giving the routine, the line, the enabled flag as
        /// "true" or "false", and breakpoint id BID in decimal. The template's element must define
        /// each of those four attributes.
        /// </summary>
        public void addLineBreakPoint(string RID, int BID, bool IsEnabled, int Line, int Nth, PassCountMode Mode) {
            AddLineBreakpointTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.AddLineBreakpointEnter);
            XmlNode addNode = addToRoot("addLineBreakpoint");
            addNode.SelectSingleNode("@rid").Value = RID;
            addNode.SelectSingleNode("@line").Value = Line.ToString();
            addNode.SelectSingleNode("@enabled").Value = (IsEnabled ? "true" : "false");
            addNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            AddLineBreakpointTrace.Record(61, 0);
        }
    
        /// <summary>
        /// Variable counterpart of addLineBreakPoint: the variable id VID takes the place of the
        /// line attribute, and the other attributes are filled the same way.
        /// </summary>
        public void addVariableBreakPoint(string RID, int BID, bool IsEnabled, int VID, int Nth, PassCountMode Mode) {
            AddVariableBreakpointTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.AddVariableBreakpointEnter);
            XmlNode addNode = addToRoot("addVariableBreakpoint");
            addNode.SelectSingleNode("@rid").Value = RID;
            addNode.SelectSingleNode("@vid").Value = VID.ToString();
            addNode.SelectSingleNode("@enabled").Value = (IsEnabled ? "true" : "false");
            addNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            AddVariableBreakpointTrace.Record(59, 0);
        }
    
        public void updateBreakpoint(string RID, int BID, bool IsEnabled, int Nth, PassCountMode Mode) {
            UpdateBreakpointTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.UpdateBreakpointEnter);
            XmlNode updateNode = null;
            // The enabled flag picks the element: true sends updateBreakpoint and false sends
            // deleteBreakpoint, and both then get the same rid and bid. For example, IsEnabled
            // false with BID 7 yields a deleteBreakpoint element with bid="7".
            if (IsEnabled) {
                updateNode = addToRoot("updateBreakpoint");
            }
            else {
                updateNode = addToRoot("deleteBreakpoint");
            }
            updateNode.SelectSingleNode("@rid").Value = RID;
            updateNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            UpdateBreakpointTrace.Record(57, 0);
        }
    
        /// <summary>
        /// Appends a removeBreakpoint element identifying the breakpoint by routine id and
        /// breakpoint id.
        /// </summary>
        public void removeBreakpoint(string RID, int BID) {
            RemoveBreakpointTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.RemoveBreakpointEnter);
            XmlNode removeNode = addToRoot("removeBreakpoint");
            removeNode.SelectSingleNode("@rid").Value = RID;
            removeNode.SelectSingleNode("@bid").InnerText = BID.ToString();
            RemoveBreakpointTrace.Record(55, 0);
        }
    
        public void setTextVariableValue(int FID, string RID, int VID, string Value, bool IsNull) {
            SetTextVariableValueTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetTextVariableValueEnter);
            // A non-null value is UTF-8 encoded into binStream, and the element records where its
            // bytes lie. If IsNull is false and Value is null, Encoding.GetBytes throws
            // ArgumentNullException.
            if (!IsNull) {
                byte[] valueBytes = encoding.GetBytes(Value);
                int byteLength = valueBytes.Length;
                XmlNode setTextNode = addToRoot("setTextVariableValue");
                setTextNode.SelectSingleNode("@rid").Value = RID;
                setTextNode.SelectSingleNode("@vid").Value = VID.ToString();
                // The position is read before the write below, so the offset points at the start
                // of this value's bytes. With "héllo" as the first value of a batch, byteOffset is
                // 0 and byteLength is 6, because é takes two bytes; the next value then starts at
                // 6.
                setTextNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                setTextNode.SelectSingleNode("@byteLength").Value = byteLength.ToString();
                // This attribute gets the character count, not a byte count: the "héllo" example
                // above gives 5 here against 6 in byteLength.
                setTextNode.SelectSingleNode("@charOffset").Value = Value.Length.ToString();
                // Writes exactly the encoded bytes, which advances the stream position to the next
                // value's byteOffset.
                binStream.Write(valueBytes, 0, byteLength);
            }
            else {
                // A null value writes no bytes, and only rid and vid are set, so the other
                // attributes keep the template element's values.
                XmlNode setTextNull = addToRoot("setTextVariableValue");
                setTextNull.SelectSingleNode("@rid").Value = RID;
                setTextNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetTextVariableValueTrace.Record(53, 0);
        }
    
        public void setLargeTextVariableValue(int FID, string RID, int VID, string Value, int Offset, bool IsNull) {
            SetLargeTextVariableValueTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLargeTextVariableValueEnter);
            // Same scheme as setTextVariableValue, with the caller's Offset added and the
            // character count put in length. Bytes go to binStream at the position recorded in
            // byteOffset.
            if (!IsNull) {
                byte[] valueBytes = encoding.GetBytes(Value);
                int byteLength = valueBytes.Length;
                XmlNode setTextNode = addToRoot("setLargeTextVariableValue");
                setTextNode.SelectSingleNode("@rid").Value = RID;
                setTextNode.SelectSingleNode("@vid").Value = VID.ToString();
                setTextNode.SelectSingleNode("@offset").Value = Offset.ToString();
                setTextNode.SelectSingleNode("@length").Value = Value.Length.ToString();
                // The offset is taken before the write, as in setTextVariableValue, so it marks
                // where this value's bytes begin.
                setTextNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                setTextNode.SelectSingleNode("@byteLength").Value = byteLength.ToString();
                binStream.Write(valueBytes, 0, byteLength);
            }
            else {
                // A null value is sent with the plain setTextVariableValue element, the one
                // setTextVariableValue uses, carrying only rid and vid, so Offset is not sent in
                // that case.
                XmlNode setTextNull = addToRoot("setTextVariableValue");
                setTextNull.SelectSingleNode("@rid").Value = RID;
                setTextNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetLargeTextVariableValueTrace.Record(51, 0);
        }
      
        public void setBitVariableValue(int FID, string RID, int VID, byte[] Value, bool IsNull) {
            SetBitVariableValueTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetBitVariableValueEnter);
            // Binary values go into binStream unencoded, with byteLength set to the array length
            // and byteOffset to the stream position before the write. After a 6-byte text value, a
            // 3-byte value gets byteOffset 6 and byteLength 3, and the next value starts at 9. A
            // null Value with IsNull false throws NullReferenceException at Value.Length.
            if (!IsNull) {
                XmlNode setBitNode = addToRoot("setBitVariableValue");
                setBitNode.SelectSingleNode("@rid").Value = RID;
                setBitNode.SelectSingleNode("@vid").Value = VID.ToString();
                setBitNode.SelectSingleNode("@byteLength").Value = Value.Length.ToString();
                setBitNode.SelectSingleNode("@byteOffset").Value = binStream.Position.ToString();
                binStream.Write(Value, 0, Value.Length);
            }
            else {
                // A null value writes no bytes and sets only rid and vid.
                XmlNode setBitNull = addToRoot("setBitVariableValue");
                setBitNull.SelectSingleNode("@rid").Value = RID;
                setBitNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetBitVariableValueTrace.Record(49, 0);
        }
      
        public void setLargeBitVariableValue(int FID, string RID, int VID, byte[] Value, int Offset, int Size, bool IsNull) {
            SetLargeBitVariableValueTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLargeBitVariableValueEnter);
            // Same scheme as setBitVariableValue, with the caller's Offset added to the
            // setLargeBitVariableValue element.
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
                // A null value is sent with the plain setBitVariableValue element, carrying only
                // rid and vid.
                XmlNode setBitNull = addToRoot("setBitVariableValue");
                setBitNull.SelectSingleNode("@rid").Value = RID;
                setBitNull.SelectSingleNode("@vid").Value = VID.ToString();
            }
            SetLargeBitVariableValueTrace.Record(47, 0);
        }
      
        public void setLargeBitVariableRange(int FID, string RID, int VID, int Offset, int Size) {
            SetLargeBitVariableRangeTrace.Record(
                "CommandComposer", traceDebugger, 4, fileName, FileMarks.SetLargeBitVariableRangeEnter);
            // Sends a setLargeBitVariableValue element that describes a range but carries no data.
            // byteLength is Size and nothing is written to binStream, so byteOffset keeps whatever
            // value the template element holds.
            XmlNode setBitNode = addToRoot("setLargeBitVariableValue");
            setBitNode.SelectSingleNode("@rid").Value = RID;
            setBitNode.SelectSingleNode("@vid").Value = VID.ToString();
            setBitNode.SelectSingleNode("@offset").Value = Offset.ToString();
            setBitNode.SelectSingleNode("@byteLength").Value = Size.ToString();
            SetLargeBitVariableRangeTrace.Record(45, 0);
        }
    
        /// <summary>
        /// Stops the router thread, if there is one.
        /// </summary>
        /// <param name="force">If set to true, the thread is aborted
        /// on the spot instead of being shut down.</param>
        public void shutdown(bool force) {
            ShutdownTrace.Record(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.ShutdownEnter);
            // An instance built from a Queue has no thread, so it does nothing here. force calls
            // abort on the thread; otherwise the thread's own shutdown runs. The command queue is
            // not touched either way.
            if (null != mThread) {
                if (force) {
                    mThread.abort();
                }
                else {
                    mThread.shutdown();
                }
            }
            ShutdownTrace.Record(86, 0);
        }
    
        public void setLargeTextVariableRange(int FID, string RID, int VID, int Offset, int Size) {
            SetLargeTextVariableRangeTrace.Record(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.SetLargeTextVariableRangeEnter);
            // Text counterpart of setLargeBitVariableRange: length is Size and no bytes are
            // written. byteOffset and byteLength therefore keep the template element's values.
            XmlNode setTextNode = addToRoot("setLargeTextVariableValue");
            setTextNode.SelectSingleNode("@rid").Value = RID;
            setTextNode.SelectSingleNode("@vid").Value = VID.ToString();
            setTextNode.SelectSingleNode("@offset").Value = Offset.ToString();
            setTextNode.SelectSingleNode("@length").Value = Size.ToString();
            SetLargeTextVariableRangeTrace.Record(88, 0);
        }
    
        public void terminate() {
            TerminateTrace.Record(
                "CommandComposer", traceDebugger, 2, fileName, FileMarks.TerminateEnter);
            // Only appends a terminate element to the open batch, which goes out once
            // endCommandBatch queues it. It does not stop the router thread; shutdown does that.
            addToRoot("terminate");
            TerminateTrace.Record(90, 0);
        }
    }
}
