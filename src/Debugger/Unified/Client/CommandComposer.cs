#define TRACE_ENABLED
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace IBM.Data.Tools.Debugger.Unified.Client
{
    /// <summary>
    ///  Composes the XML commands and requests to send to the server
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CommandComposer : IDisposable
    {       
        private Encoding encoding = new UTF8Encoding() ;
        
        private const IBM.Data.Tools.db2vutlx.MethodTrace.Area traceDebugger = IBM.Data.Tools.db2vutlx.MethodTrace.Area.EXT_TD_CODES_CLIENT_DEBUGGER ;
        private const String fileName = "CommandComposerUD.cs";
        private XmlDocument commandXmlDoc; 
        private XmlDocument requestsXmlDoc;
        private MemoryStream binStream ;
        private Queue<Request> mRequestQueue;
        private RouterThread mThread;

        private long mFID = -1; 
        private string mRID ;
        private string mConnectionID ;

        public CommandComposer(RouterThread thread)
        {

#if TRACE_ENABLED
             IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E65771377CA514AE6527BB85538BB805", 0), traceDebugger, 4, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 0));
#endif
             mRequestQueue = new Queue<Request>(16);
             mThread = thread;

#if TRACE_ENABLED
             pdtTraceTool.Record(0,0); 
#endif
        }

        public CommandComposer(Queue<Request> commandQueue)
        {
#if TRACE_ENABLED
              IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4C5984250EC25990527BB85538BB805", 2), traceDebugger, 4, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 2), 0);
#endif
       
             mRequestQueue = commandQueue;

#if TRACE_ENABLED
             pdtTraceTool.Record(0,0); 
#endif
          
        }

        public Queue<Request> commandQueue
        {
            get
            {
#if TRACE_ENABLED
                IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5F4B9E59E51E88D65E53A33AA05EB0", 10), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 10));
#endif
                Queue<Request> _commandQueue = null;

#if TRACE_ENABLED
                pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4C5984250EC25990527BB85538BB805", 10)) ;
#endif
                lock (mRequestQueue)
                {
#if TRACE_ENABLED
                    pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4C5984250EC25990527BB85538BB805", 10)) ;
#endif
                    _commandQueue = mRequestQueue;
                }

#if TRACE_ENABLED
                pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5F4B9E59E51E88D65E53A33AA05EB0", 10)) ;
                pdtTraceTool.Record(0, (null != _commandQueue ? 1 : 0));
#endif

                return _commandQueue;
            }
        }

        /// <summary>
        /// Enqueue the current commandXmlDoc and requestsXmlDoc onto the queue
        /// </summary>
        private void enqueue()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E544C7F0A02A133A5AFAF095171D9A3", 3), traceDebugger, 4, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 3));     
#endif
            Request request;
            String requestString = null ;
            String commandString = null ;
            Byte[] binByte = null ;

            if (requestsXmlDoc != null && requestsXmlDoc.DocumentElement != null && requestsXmlDoc.DocumentElement.FirstChild != null)
            {
                UTF8StringWriter utfWriter = new UTF8StringWriter();
                requestsXmlDoc.Save(utfWriter); // Get the serialized request document
                requestString = utfWriter.ToString();
            }

            if (commandXmlDoc != null && commandXmlDoc.DocumentElement != null && commandXmlDoc.DocumentElement.FirstChild != null)
            {
                UTF8StringWriter utfWriter = new UTF8StringWriter();
                commandXmlDoc.PreserveWhitespace = true;
                commandXmlDoc.Save(utfWriter); // Get the serialized command document
                commandString = utfWriter.ToString();
            }

            if (binStream != null)
            {
                binStream.Close();
                binByte = binStream.ToArray();       
            }

            request = new Request(requestString, commandString, binByte, mRID, mFID, mConnectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0, requestString); 
            pdtTraceTool.Record(0, commandString); 

            if (binByte != null && binByte.Length > 0)
            {
                pdtTraceTool.Record(0,WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4C58BA51", 3),binByte); 
            }
#endif

            // only needs to be thread safe when enqueuing
#region ENCUE_THREAD_SAEF
#if TRACE_ENABLED
            pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5F4B9E59E51E88D65E53A33AA05EB0", 3)) ;
#endif
            lock (mRequestQueue)
            {           
#if TRACE_ENABLED
               pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5F4B9E59E51E88D65E53A33AA05EB0", 3)) ;
#endif
               mRequestQueue.Enqueue(request);
            }
#endregion

#if TRACE_ENABLED
            pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5F4B9E59E51E88D65E53A33AA05EB0", 3));
            pdtTraceTool.Record(0,0); 
#endif
        }

        /// <summary>
        /// Get the request for the router
        /// </summary>
        /// <returns>request for the router</returns>
        public Request dequeue()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E535DFEA388E95F11B458C4EFB7DECD", 10), traceDebugger, 8, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 10));
#endif
            Request request = null;

#if TRACE_ENABLED
            pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4C5984250EC25990527BB85538BB805", 10)) ;
#endif

            lock (mRequestQueue)
            {
#if TRACE_ENABLED
                pdtTraceTool.Text(0,WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E40FC796D41A9EB71A72CFA07D630A9", 10)); 
#endif

                if (mRequestQueue.Count > 0)
                {
                    request = mRequestQueue.Dequeue();
                }
            }

#if TRACE_ENABLED
            pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4C5984250EC25990527BB85538BB805", 10)) ;
            pdtTraceTool.Record(0, (null != request ? 1 : 0));
#endif
            return request;
        } 

        /// <summary>
        /// Called to start building a new command batch
        /// </summary>
        /// <comment>
        /// Starts a new command doc and request doc
        /// </comment>
        public void startCommandBatch()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E375731916389EBB153D8CF239F3121", 0), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 0));
#endif
            getCommandXmlDoc() ;
            getRequestsXmlDoc() ;
            binStream = new MemoryStream();
            mFID = -1 ;
            mRID = null;
            mConnectionID = null ;

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        /// <summary>
        ///  Gets the command Xml document, creates it if it doesn't already exist       
        /// </summary>
        /// <comment>
        ///    Xml Document of commands to the agent
        /// </comment>
        public XmlDocument getCommandXmlDoc()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E362D1A7C49FC4BE60F82CB2DFD9EAA", 9), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 9));
#endif
            if (commandXmlDoc == null)
            {
                commandXmlDoc = new XmlDocument();
                commandXmlDoc.CreateXmlDeclaration(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6C", 9), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6E4A6B0811F2618AE5105B95684245", 9), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6B5E160A", 9));
                commandXmlDoc.CreateDocumentType(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6B47710F06E8A9B30FC0C25673C07D", 9), null, null, null);
                XmlElement docElement = commandXmlDoc.CreateElement(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6047750F", 9));
                commandXmlDoc.AppendChild(docElement);
                XmlAttribute attr = commandXmlDoc.CreateAttribute(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6447730F", 9));
                attr.Value = WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E695A6407", 9);
                docElement.SetAttributeNode(attr);
            }

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != commandXmlDoc ? 1 : 0));
#endif
            return commandXmlDoc;
        }

        /// <summary>
        /// Get the Xml doc for requests
        /// </summary>
        public XmlDocument getRequestsXmlDoc()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E555E6192F3907DA744EC5B1082CF3E", 17), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 17));
#endif
            if (requestsXmlDoc == null)
            {
                requestsXmlDoc = new XmlDocument();
                requestsXmlDoc.CreateXmlDeclaration(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6C", 17), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6E4A6B0811F2618AE5105B95684245", 17), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6B5E160A", 17));
                requestsXmlDoc.CreateDocumentType(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6E4778020D18AEBC35D7", 17), null, null, null);
                XmlElement docElement = requestsXmlDoc.CreateElement(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6047750F", 17));
                requestsXmlDoc.AppendChild(docElement);
                XmlAttribute attr = requestsXmlDoc.CreateAttribute(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6447730F", 17));
                attr.Value = WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E695A6407", 17);
                docElement.SetAttributeNode(attr);
            }

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != requestsXmlDoc ? 1 : 0));
#endif

            return requestsXmlDoc;
        }

        /// <summary>
        /// Called to tell the command composer that the command batch is complete
        /// </summary>
        /// <comment>
        /// This method pushes the xml compiled by the commends to the requests queue.
        /// The current commands doc and requests doc are set to null to start a new command batch
        /// </comment>
        public void endCommandBatch()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E431C3A652D6DE4A75BE7AF4D415B23", 13), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 13));
#endif
            enqueue();
            requestsXmlDoc = null ;
            commandXmlDoc = null ;
            binStream = null ;
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        // Generate specific requests
       

      public void SetTrace(String clientID, String mode, String key)
      {

#if TRACE_ENABLED
        IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E185F27DB310256BDDC9C5C657D932A", 8), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 8));
#endif
       XmlElement clientElement = getClientRequestElement(clientID);

            XmlElement modeElement = getOrCreateElement(clientElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E75439D8B67A1E03E52", 8));
            getOrCreateAttribute(modeElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E40AB75A5B3F85F", 8), mode); 
            getOrCreateAttribute(clientElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E40AB75A5B3F85F", 8), key);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 

#endif
        }

        public void Terminate(string clientID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E1D5F2ACF0332F13A687BD525E402F9", 10), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 10))  ;
      
#endif
            XmlElement clientElement = getClientRequestElement(clientID);

            getOrCreateElement(clientElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7543790AB1", 10));
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void SetSessionTimeout(String clientID, long timeout)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E174E181B94A9B9B19C5CA8651C68462173502C242A0C", 12), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 12));
#endif
            XmlElement clientElement = getClientRequestElement(clientID);

            XmlElement timeoutElement = getOrCreateElement(clientElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E440C77", 12));
            getOrCreateAttribute(timeoutElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E40AB75A5B3F85F", 12), timeout.ToString());

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void SetMaxVarReportSize(String clientID, long size)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E034A81A066423A0C144ED774234F0D", 12), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 12));
#endif
            XmlElement clientElement = getClientRequestElement(clientID);

            XmlElement sizeElement = getOrCreateElement(clientElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7056BE53473813864504209FAB", 12));
            getOrCreateAttribute(sizeElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E40AB75A5B3F85F", 12), size.ToString());

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void Pause(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E771C3623E49BC58BCBD1B48F67A06C", 19), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 19));
#endif
            XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);

            createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E75587D761BB41E4E", 19));

            // Record the connectionID in our queue so that the sessions stay synchronized
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void StepInto(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E42BC44A2BD5FF83994FA573BD629AB", 8), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 8));
#endif
            XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);

            createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C371F47707720252B19", 8));

            // Record the connectionID in our queue so that the sessions stay synchronized
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void StepOut(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E034C883A9ED1F83B1E36C5829F2500", 4), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 4));
#endif
            XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);

            createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C371B4F776F", 4));

            // Record the connectionID in our queue so that the sessions stay synchronized
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }


        public void StepOver(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E771C6F27A33D9C8036A2F3797F6D92", 12), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 12));
#endif
          XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);

          createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C371E4A7076", 12));

          // Record the connectionID in our queue so that the sessions stay synchronized
          setConnectionID(connectionID);

#if TRACE_ENABLED
          pdtTraceTool.Record(0,0); 
#endif
        }

        public void StepReturn(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5B5D2BA11A0BB9A00CEF8D71F0C1B2", 2), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 2));
#endif
          XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);

          createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C371F4B777C91202E1C5CA150C060", 2));

            // Record the connectionID in our queue so that the sessions stay synchronized
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void Run(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E4D419CF991284E40F24ABD24D16A65", 14), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 14));
#endif
            XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);
            createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7225D48280C216E465B13604", 14));

            // Record the connectionID in our queue so that the sessions stay synchronized
            setConnectionID(connectionID);
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void RunToLine(String clientID, String connectionID, String rid, int line)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E72D5973A5EF2A9E24AD50C9B71C5A2", 16), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 16));
#endif
            XmlElement connectionElement = getConnectionRequestElement(clientID, connectionID);

            XmlElement runToLineElement = createElement(connectionElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E72335B8559B449F550E35D053564E7", 16));
            createAttribute(runToLineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E692D7BC49171194E4A9E5B5430E64C", 16), rid);
            createAttribute(runToLineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E6428", 16), line.ToString());

            // Record the connectionID in our queue so that the sessions stay synchronized
            setConnectionID(connectionID);
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void RemoveAllBreakpoints(String clientID, String rid)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5E22EEFC10C62882A3E09735B7A92E", 1), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 1));
#endif
            XmlElement routineElement = getRoutineRequestsElement(clientID, rid);
            createElement(routineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7254BC39CCBCE73BC7C7ADD083", 1));
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void AddLineBreakpoint(String clientID, String rid, long bid, int line, bool state, int hitCount, HitMode hitMode)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E7806C1751AAC2A0EC2D2A520F40C858425C6722C0E80", 15), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 15));
#endif
            XmlElement routineElement = getRoutineRequestsElement(clientID, rid);

            XmlElement breakpointElement = createElement(routineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C372C407C77AF53F91F33", 15));
            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C374A397C7E", 15), bid.ToString());
            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E6428", 15), line.ToString());
            if (state)
            {
                createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E6230774376FC8B1B63054A", 15), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E665C7F60", 15));
            }
            else
            {
                createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E6230774376FC8B1B63054A", 15), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E685C7D6C72", 15));
            }

            if(!hitMode.Equals(HitMode.Always))
            {
                createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7630736E713553014D6D6625", 15), hitCount.ToString());
                createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E75587D0178501A4474", 15), hitMode.ToString());
            }

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

      public void AddVariableBreakpoint(String clientID, String rid, long bid, String vid, String varName, String scope, bool state, int hitCount, HitMode hitMode)
      {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E51E06BCC542123ECFB58AEDA85964C8BBFFE2450723F94", 11), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 11));
#endif
            XmlElement routineElement = getRoutineRequestsElement(clientID, rid);

            XmlElement breakpointElement = createElement(routineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E5F47677EBA415C1F51", 11));
            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C374A397C7E", 11), bid.ToString());
            if (vid != null && vid.Length > 0) createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 11), vid);
            if (varName != null && varName.Length > 0) createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E61516A60", 11), varName);
            if (scope != null && scope.Length > 0) createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E400A7160", 11), scope);
            if (state)
            {
                createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E6230774376FC8B1B63054A", 11), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E665C7F60", 11));
            }
            else
            {
                createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E6230774376FC8B1B63054A", 11), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E685C7D6C72", 11));
            }
            
            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7630736E713553014D6D6625", 11), hitCount.ToString());
            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E75587D0178501A4474", 11), hitMode.ToString());

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void RemoveBreakpoint(String clientID, String rid, long bid)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E7E019118276CB6680DD6D281454A1E", 18), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 18));
#endif
            XmlElement routineElement = getRoutineRequestsElement(clientID, rid);

            XmlElement breakpointElement = createElement(routineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7E001B7940796A3347", 18));
            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E69586491", 18), bid.ToString());

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void EnableBreakpoint(String clientID, String rid, String bid)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E734F4E18075FE91E8FCC0B2E91E1078EEB4B015ABB309E", 4), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 4));
#endif
            XmlElement routineElement = getRoutineRequestsElement(clientID, rid);

            XmlElement breakpointElement = createElement(routineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7C56292B345FC11D2054CF3578", 4));

            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E69586491", 4), bid);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void DisableBreakpoint(String clientID, String rid, String bid)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E714B2C1D40062CA6424BB98BE72EBC8C2F6629176AD9F4", 13), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 13));
#endif
            XmlElement routineElement = getRoutineRequestsElement(clientID, rid);

            XmlElement breakpointElement = createElement(routineElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7C542E673F6EC402205EBC", 13));

            createAttribute(breakpointElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E69586491", 13), bid);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void SetTextVariableValue(String clientID, String connectionID, long fid, String rid, String vid, long size, bool isNull, String value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E71476682B9C9CFA618BE1E2AFCD50EAED9733CA1E1522E", 19), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 19));
#endif
            long boffset = binStream.Position ;
            int bcount = 0;
            if (!isNull)
            {
               Byte[] data = encoding.GetBytes(value);
               bcount = data.Length;
               binStream.Write(data, 0, bcount);
            }

            XmlElement variableElement = createElement(getCommandXmlDoc().DocumentElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6F5B40014F809BF323", 19));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 19), vid);                
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E694E0D66", 19), (isNull ? WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6F5B", 19) : WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E69430B", 19)));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E665C7960", 19), size.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E40", 19), boffset.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4F0E", 19), bcount.ToString());

            mRID = rid;
            mFID = fid ;
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void SetLargeTextVariableValue(String clientID, String connectionID, long fid, String rid, String vid, long offset, long size, bool isNull, String value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E1E6B1EF84432D7F37BC90C12FCC57E6BA4C7811EFAD203", 15), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 15));
#endif
            long boffset = binStream.Position;
            int bcount = 0;
            if (!isNull)
            {
               Byte[] data = encoding.GetBytes(value);
               bcount = data.Length;
               binStream.Write(data, 0, bcount);
            }

            XmlElement variableElement = createElement(getCommandXmlDoc().DocumentElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7B5B671F7286E21636F9A037", 15));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 15), vid);                
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E694E0D66", 15), (isNull ? WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7B5B", 15) : WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7B4D0D", 15)));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E665C7960", 15), size.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E575B6C6B749500302E", 15), offset.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E40", 15), boffset.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4F0E", 15), bcount.ToString());

            mRID = rid;
            mFID = fid;
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void GetLargeTextVariableValue(String clientID, String connectionID, long fid, String rid, String vid, long offset, long size, bool isNull, String value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E7F7412683EFE74F9BE106B7B591D6E1DBE4F71437E3016", 0), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 0));
#endif
            if (!isNull)
            {
               Byte[] data = encoding.GetBytes(value);
               int bcount = data.Length;
               binStream.Write(data, 0, bcount);
            }

            XmlElement variableElement = createElement(getCommandXmlDoc().DocumentElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E415B5C6B7E76C92F30B544", 0));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 0), vid);
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6F5B40014F809BF323", 0), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6D5B", 0));

            mRID = rid;
            mFID = fid;
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void SetBitVariableValue(String clientID, String connectionID, long fid, String rid, String vid, long size, bool isNull, Byte[] value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E1D0004166A83BB84C54F2FF720DF3E69AAB6BCC5F009A", 17), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 17));
#endif
            long boffset = binStream.Position;
            int bcount = 0;
            if (!isNull)
            {
                bcount = value.Length;
                binStream.Write(value, 0, bcount);
            }

            XmlElement variableElement = createElement(getCommandXmlDoc().DocumentElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E79460D006C", 17));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 17), vid);
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E694E0D66", 17), (isNull ? WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E790D686B60", 17) : WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E785C6F", 17)));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E665C7960", 17), size.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E40", 17), boffset.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4F0E", 17), bcount.ToString());

            mRID = rid;
            mFID = fid;
            setConnectionID(connectionID);
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void SetLargeBitVariableValue(String clientID, String connectionID, long fid, String rid, String vid, long offset, long size, bool isNull, Byte[] value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E35E0A21F85AD8176BCC87FAC64077B3D071A45AB0D061A", 0), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 0));
#endif
            long boffset = binStream.Position;
            int bcount = 0;
            if (!isNull)
            {
                bcount = value.Length;
                binStream.Write(value, 0, bcount);
            }

            XmlElement variableElement = createElement(getCommandXmlDoc().DocumentElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E5B5B660B68CF84EE302E6B8D", 0));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 0), vid);
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E694E0D66", 0), (isNull ? WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E5B5B66080956FF1B6249", 0):WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E4E5B670878C4122D7D", 0)));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E665C7960", 0), size.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E575B6C6B749500302E", 0), offset.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E40", 0), boffset.ToString());
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4F0E", 0), bcount.ToString());

            mRID = rid;
            mFID = fid;
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        public void GetLargeBitVariableValue(String clientID, String connectionID, long fid, String rid, String vid, long offset, long size, bool isNull, Byte[] value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E1579BBD118EFD928454817419A7A8365D709ACC891FF1F", 3), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 3));
#endif
            if (!isNull)
            {
               int bcount = value.Length;
               binStream.Write(value, 0, bcount);
            }

            XmlElement variableElement = createElement(getCommandXmlDoc().DocumentElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E455B7A377280093A57A0D066", 3));
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 3), vid);
            createAttribute(variableElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6F5B40014F809BF323", 3), WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6D5B", 3));

            mRID = rid;
            mFID = fid;
            setConnectionID(connectionID);

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

      XmlElement createElement(XmlElement parentElement, String name)
      {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6A0201676D737AFD71DE4ADC27810E", 12), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 12));
#endif
         XmlElement newElement = parentElement.OwnerDocument.CreateElement(name);
         parentElement.AppendChild(newElement);

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != newElement ? 1 : 0));
#endif

            return newElement;
        }

        XmlAttribute createAttribute(XmlElement parentElement, String name, String value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E6E5226795E5710CE69D50BC52019AB4870A252E92906B3", 3), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 3));
#endif
            XmlAttribute newAttribute = parentElement.OwnerDocument.CreateAttribute(name);
            newAttribute.Value = value;
            parentElement.SetAttributeNode(newAttribute);

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != newAttribute ? 1 : 0));
#endif
            return newAttribute;
        }

        /// <summary>
        /// Gets the routine requests for the given client and routine, creates
        /// them if they don't exist already
        /// </summary>
        XmlElement getRoutineRequestsElement(String clientID, String rid)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E5D13D1E0562B4B1C1DF20F9BE8A8E7", 4), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 4));
#endif
            XmlElement docElement = null;
            String xpath = String.Format(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6D5B0A7F203F2948306ECC53231ECC534F3E19EA180E0A26424902DBF94FE34E1170D94142FB6C2E08CDE364D4251EF3B56C74E5EA", 4), clientID, rid);
            XmlNode node = requestsXmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                docElement = (XmlElement)node;
            }
            else
            {
                docElement = requestsXmlDoc.CreateElement(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6047650A7973", 4));
                requestsXmlDoc.DocumentElement.AppendChild(docElement);
                createAttribute(docElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6844630F7C", 4), clientID);
                createAttribute(docElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E4E0D085C", 4), rid);
            }
#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != docElement ? 1 : 0));
#endif
            return docElement;
        }

        XmlElement getConnectionRequestElement(String clientID, String connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E72577A35A81A9443BAFB417A40032F", 16), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 16));
#endif
            XmlElement docElement = null;
            String xpath = String.Format(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6D5B0A7F203F2948306ECC53231ECC534F3E19EA180E0A2642490697C373690EB34D2D7A62852722688EAC8A1EA46F0B21C5C7D4234EFF171D6E75D7", 16), clientID, connectionID);
            XmlNode node = requestsXmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
               docElement = (XmlElement)node;
            }
            else
            {
                docElement = requestsXmlDoc.CreateElement(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6047650A7973", 16));
                requestsXmlDoc.DocumentElement.AppendChild(docElement);
                createAttribute(docElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6844630F7C", 16), clientID);
                createAttribute(docElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7844681E5411B627603CF3", 16), connectionID);
            }

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != docElement ? 1 : 0));
#endif
            return docElement;
        }

        XmlElement getClientRequestElement(String clientID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E7549333B2FE8B3BFEFDF0DA2FD88BBEDCD310B94D2E8A0", 4), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 4));
#endif
            XmlElement requestElement = null;
            String xpath = String.Format(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7C557C4683FB9E1DF05F46B58DBA0F5058B1A50860AAE2B11C98B8F827B098B730C035B6", 4), clientID);
            XmlNode node = requestsXmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                requestElement = (XmlElement)node;
            }
            else
            {
                requestElement = requestsXmlDoc.CreateElement(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6047650A7973", 4));
                requestsXmlDoc.DocumentElement.AppendChild(requestElement);
                createAttribute(requestElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6844630F7C", 4), clientID);
            }
#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != requestElement ? 1 : 0));
#endif
            return requestElement;
        }

        XmlElement getInitializeClientElement(String clientID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E14C02B0229C6226D52BC2688FE9BA2", 10), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 10));
#endif
            XmlElement requestElement = null;
            String xpath = String.Format(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E7C557C4683FB9E1DF05F46B58DBA0F5058B1A50860AAE2B11C98B8F827B098B730C035B6", 10), clientID);
            XmlNode node = requestsXmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                requestElement = (XmlElement)node;
            }
            else
            {
                requestElement = requestsXmlDoc.CreateElement(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6047650A7973", 10));
                requestsXmlDoc.DocumentElement.AppendChild(requestElement);
                createAttribute(requestElement, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E6844630F7C", 10), clientID);
            }
#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != requestElement ? 1 : 0));
#endif
            return requestElement;
        }

        XmlAttribute getOrCreateAttribute(XmlElement parentElement, String name, string value)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E756E382148F65B393B90C59785AFE72FEFC0243D008213", 3), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 3));
#endif
            XmlAttribute attribute = null;
            attribute = parentElement.GetAttributeNode(name);
            if (attribute == null)
            {
                attribute = parentElement.OwnerDocument.CreateAttribute(name);
                parentElement.SetAttributeNode(attribute);
                attribute.Value = value;
            }
            else
            {
                attribute.Value = value;
            }

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != attribute ? 1 : 0));
#endif
            return attribute;
        }


        private XmlElement getOrCreateElement(XmlElement parentElement, String name)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E440E260128F83298DCF188A296368A", 14), traceDebugger, 5, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 14));
#endif
            XmlNode node=null;
            node = parentElement.SelectSingleNode(name);
            if (node == null)
            {
                node = parentElement.OwnerDocument.CreateElement(name);
                parentElement.AppendChild(node);
            }

#if TRACE_ENABLED
            pdtTraceTool.Record(0, (null != node ? 1 : 0));
#endif
            return (XmlElement)node;
        }


        public void shutdown()
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E775B3759A2D1CA53928A6BE025422B", 8), traceDebugger, 2, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 8));
#endif
            if (mThread != null)
            {
                mThread.shutdown();
            }
#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        private void setConnectionID(string connectionID)
        {
#if TRACE_ENABLED
            IBM.Data.Tools.db2vutlx.TraceTool pdtTraceTool = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E51E50E8DC2CE8E4CEFAD368AE1C5909425F540457787CC", 11), traceDebugger, 4, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E7C3E76DD8720CF4DB7D3E", 11));
            pdtTraceTool.Text(0, WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E441B57693E084E533CCC52C4216438", 11) + connectionID);
#endif
            mConnectionID = connectionID;

#if TRACE_ENABLED
            pdtTraceTool.Record(0,0); 
#endif
        }

        internal bool isEmpty()
        {
            if (mRequestQueue == null)
            {
                return true;
            }
            lock(mRequestQueue)
            {
                return mRequestQueue.Count == 0;
            }
        }

        /// <summary>
        /// Called when this objec is disposed
        /// </summary>
        void IDisposable.Dispose()
        {
            if (mThread != null)
            {
                ((IDisposable)mThread).Dispose();
                mThread = null;
            }
        }



       [System.Runtime.InteropServices.ComVisible(false)]
       public struct HitMode
        {
           public static HitMode Equal = new HitMode(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E60580B", 2)) ;
           public static HitMode EqualOrGreater=new HitMode(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E570E795D7842", 2));
           public static HitMode EqualOrLess= new HitMode(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E70796529745C636C", 2));
           public static HitMode Multiple= new HitMode(WaitForEventTask.b("655BCC36C8247529B7DA1317EB0E570E79610D5610204A", 2));
           public static HitMode Always = new HitMode("");

           private HitMode(string code)
            {
                this.code = code;
            }

           string code;

           public override string ToString()
           {
               return code;
           }
        }
           
    }

}
