#region Imports

using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

using IBM.Data.Tools.Debugger.Visualizers;
using IBM.Data.Tools.Debugger.Unified;
using IBM.Data.Tools.Debugger.Unified.Client;
using IBM.Data.Tools.Debugger;

using IBM.Data.Tools.db2psmd;
using IBM.Data.Tools.db2vutlx;

#endregion

namespace IBM.Data.Tools.Debugger.Unified.Client
{
	/// <summary>
	/// This class handles all viSQL debugger report.
	/// </summary>
	/// 
	[ComVisible(false)]
	public class ReportHandler : IDisposable 
  {
		#region Constants

		//tracing component
		private const DB2DebugTraceComponent traceDebugger = DB2DebugTraceComponent.Debugger;


		//tracing
		private const string fileName = "ReportHandlerUD.cs";

		#endregion 
		#region Private Fields
						
		// The source for all debug events.
		private IController controller;
		//FileStream to Visualizer VarValueSource File
		private FileStream fs;
		//byte array for lob. 
		private byte[] bLob = null; 
		//To store the current parameter name: required by Custom lob visualizer
		private string sParamName = null; 

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="controller">The Controller</param>
		/// 
    public ReportHandler(IController controller)
    {
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 13), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 13), 0);
// END Trace
			this.controller = controller;
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		}

		#endregion 
		#region Public Methods

		/// <summary>
		/// Notifies the user the reading of a whole debug session has 
		/// started.
		/// </summary> 
    public void initSession()
    {
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15), 0);
// END Trace
			if (controller != null)
				controller.atSessionStart();
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		}

		/// <summary>
		/// Notifies the user the reading of a whole debug session has 
		/// ended.
		/// </summary>
    public void endSession()
    {
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 7), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 7), 0);
// END Trace
			try
			{
				// must nullify (release this.controller), in a single threading
				// environment at least, because Visual Studio releases its own
				// reference, but does not notify us, apparently, as we'd 
				// preferred.
				if (controller != null)
					controller.atSessionEnd();
				controller = null;
			}
			finally
			{
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
			}
		}

		/// <summary>
		/// Indicates a new report is available.
		/// </summary>
		/// <param name="xmlString">The string containing the XML 
		/// report.</param>
		/// <param name="binData">The binary data associated with the
		/// report.</param>
		/// <param name="mConnection">The database connection handle</param>
		public void invoke(string xmlString, byte[] binData, IBM.Data.DB2.DB2Connection mConnection)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 3), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 3), 0);
// END Trace
		  try
		  {
        if (xmlString == null || xmlString.Length == 0)
          return;
				try
				{
		    //Please don't address defect on any other server
		    if(mConnection != null
					&& mConnection.ServerType.Equals(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 3))
					&& xmlString.IndexOf(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 3)) > -1)
		    {				
					 //0 -indexBegin index of "type" attribute
					 int indexBegin=xmlString.IndexOf(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 3)); 
					 int charCount = 1; 
					 /* m - count of char */
					 int indexEnd =indexBegin+14;
					 /*indexEnd is the starting index of the attribute value */ 
					 char cBuff = xmlString[indexEnd++]; 
					 //Increment the indexEnd and extract the character at that pId.
					 //cBuff = character in the attributed string.
					 while(cBuff!='"')
					 {
						 //loop as long you get double quote.
						 charCount++;
						 //keep on increment count of chars
						 cBuff = xmlString[indexEnd++]; 
						 //get the next character
					 }
					 //m_val	- value of the "type" attribbute
					 int count=0; 
					 String m_strBuff = xmlString.Substring(indexBegin+13,charCount);
					 count = System.Convert.ToInt32(m_strBuff); 
					 if(count>1) 
					 {
						 //if the attribute value is greater than 1.
						 //Remove the old atttibute	
						 xmlString = xmlString.Remove(indexBegin+13, charCount); 
						 //insert new atttibute
						 xmlString = xmlString.Insert(indexBegin+13, System.Convert.ToString(count+1)); 
					 }
				 }
				}
  				 catch{}
					//Refs 71227
					string sXmlString = XmlSanitizer.sanitizeXml(xmlString); 
// BEGIN Trace 
t.logMessage(0, sXmlString);
if (binData.Length > 0)
	t.logData(0, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 3), binData);
// END Trace
					XmlDocument reportXmlDoc = new XmlDocument();
					reportXmlDoc.XmlResolver = null;
					reportXmlDoc.LoadXml(sXmlString);

					invoke(reportXmlDoc, binData);
		}
		catch(Exception e)
		{
			t.logMessage(0, e.ToString(), Marshal.GetHRForException(e));
			throw;//Refs 69166
		}
		finally
		{
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		}
	  }

		/// <summary>
		/// Indicates a new report is available.
		/// </summary>
		/// <param name="reportXmlDoc">The XML document represunting 
		/// the report.</param>
		/// <param name="binData">The binary data associated with the
		/// report.</param>
		public void invoke(XmlDocument reportXmlDoc, byte[] binData)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0), 0);
// END Trace 
		  try
      {
			// iterate over nodes and invoke the appropriate handler
			XmlNodeList nodeList = reportXmlDoc.SelectNodes(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0));
			bool atLineCalled = false;
			bool atBreakPtCalled = false;
			bool atExceptionCalled = false;

			foreach (XmlNode n in nodeList)
			{
				string nodeName = n.Name;
				if (nodeName == null)
				{
					handleUnknown(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleFailure(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleAddRoutine(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleCallStack(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleTimedOut(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					atLineCalled = true;
					handleAtLine(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					atBreakPtCalled = true;
					handleAtBreakPt(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					atExceptionCalled = true;
					handleAtException(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleVarDefine(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					// a value node with five attributes carries visualizer data
					if (n.Attributes.Count == 5)
						handleVisualizer(binData, n);
					else
						handleVarValue(n, binData);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleVarVisibility(n);
				}
				else if (nodeName == IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 0))
				{
					handleOptions(n);
				}
				else
				{
					handleUnknown(n);
				}
			}

			// a line stop without a breakpoint or an exception is a break
			if (atLineCalled && !atBreakPtCalled && !atExceptionCalled)
			{
				handleAtBreak();
			}
  	   }
		 catch(Exception e)
		 {
		  t.logMessage(0, e.ToString(), Marshal.GetHRForException(e)); 
			throw;//Refs 69166
  		}
		 finally
		 {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		 }
		}

		#endregion 
		#region Handle Event Methods
		/// <summary>
		/// Handles a variable value node that carries data for the
		/// custom visualizer.
		/// </summary>
		/// <param name="binData">The binary data to be used by the handler.
		/// </param>
		/// <param name="n">The node being handled.</param>
		private void handleVisualizer(byte[] binData, XmlNode n)
		{
		int  blobLength = 0;
		MemoryStream memoryStream;
		//Begin Defect #344995
		XmlAttributeCollection route = n.Attributes;

    try
  	{
		XmlNode attributeName;
		string attributeValue = null;
		XmlNode attributeValue_Node = null;
		
  		if (sParamName == null)
		{
			//Get the paramName from the first attribute
			attributeName = route.Item(0);
			if (attributeName.Name.Equals(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 7)))
			{
				sParamName = attributeName.Value;
			}
			if (sParamName != null)
			{
				//save paramName.
				//Will be used by row visualizer to obtain the paramName.
				saveParamName(sParamName);
			}
		 }

		//Fetch the custom viewer attribute
		attributeValue=null;
		attributeValue_Node = route.Item(4);
		if(attributeValue_Node.Name.Equals(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 7)))
		{
			attributeValue = attributeValue_Node.Value;
		}

		if(attributeValue.Equals(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 7)))
		{
			//start a new LOB value
			bLob = binData;
		}
		//Write LOB ONLY if binData has some value
		else if(bLob!=null)
		{
			blobLength = bLob.Length + binData.Length;
			memoryStream = new MemoryStream(new byte[blobLength], 0, blobLength, true, true);
			memoryStream.Write(bLob, 0, bLob.Length);
			memoryStream.Write(binData, 0, binData.Length);
			bLob = memoryStream.GetBuffer();
		}
		else
		{
			//set the bLoB value first time
			bLob = binData;
		}

		if(attributeValue.Equals(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 7)))
		{
			//Creating a custom file to stream BLOB data
			openLOBFile();
			if (fs!=null)
			{
				//write to the custom binary file
				fs.Write(bLob, 0, bLob.Length);
			}
			//Done with the report processing
			sParamName = null;
			bLob=null;
		}
	   //End Defect #344995 writing the value to file.
  	  }
  	  finally
  	  {
	    if (fs!=null)
	    {
		  //close the FileStream
		  fs.Close();
		  fs.Dispose();
		  fs=null;
	    }
  	  }
	}

	///Begin Defect #344995
	/// <summary>
	/// Function saves value of the param name in a temporary file,
	/// that will later(viewer execution) be used to obtain
	/// param name for row visualizer
	/// </summary>
	private void saveParamName(string sParamName)
	{
		FileStream fs = null;
		string sDirName="", textFileName="";
		//get custom Directory Name
		sDirName	= Visualizers.DB2DebugCustomViewer.getImageSourceLocation();
		//get custom text File Name
		textFileName = Visualizers.DB2DebugCustomViewer.getParamNameSource();

		//Check if the directory exists
		if(!Directory.Exists(sDirName))
		{
		  Directory.CreateDirectory(sDirName);
		}
		//If the file exists, delete and create a new file or create one
		if(File.Exists(textFileName))
		{
			fs = File.Open(textFileName, FileMode.Create,FileAccess.Write);
		}
		else
		{
			fs = File.Create(textFileName);
		}
		//now write the paramName in the file
		if(fs != null)
		{
		  StreamWriter sw = new StreamWriter(fs);
		  sw.Write(sParamName);
		  sw.Close();
		  sw.Dispose();
		  sw=null;
		  fs.Close();
		  fs.Dispose();
		  fs = null;
		}
		//End Defect #344995
	}

	private void openLOBFile()
	{
		 string sDirName="", fileName="";
		 //get custom Directory Name
		 sDirName	= Visualizers.DB2DebugCustomViewer.getImageSourceLocation();
		 //get custom File Name
		 fileName = Visualizers.DB2DebugCustomViewer.getVarValueSource();
		 //Check if the directory exists
		if(!Directory.Exists(sDirName))
		{
		  //Create a new directory
		  Directory.CreateDirectory(sDirName);
		}
		//If the file exists, delete and create a new file or create one
		if(File.Exists(fileName))
		{
			fs = File.Open(fileName, FileMode.Create,FileAccess.Write);
		}
		else
		{
			fs = File.Create(fileName);
		}
	}

		/// <summary>
		/// Handles unknown nodes in the report XML document.
		/// </summary>
		/// <param name="n">The xml node being handled.
		/// </param>
		private void handleUnknown(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
// END Trace 
			// tracing only
			t.logMessage(0, string.Format(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16), n.Name), 0);
			t.logMessage(0, n.OuterXml);
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		}

		/// <summary>
		/// Handles the 'OPTIONS' node in the report.
		/// </summary>
		/// <param name="n">The 'OPTIONS' node.</param>
		private void handleOptions(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 13), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 13));
t.logMethodExit(0, 0);
// END Trace 
		}

		/// <summary>
		/// Handles the 'VAR_VALUE' node in the report.
		/// </summary>
		/// <param name="n">The 'VAR_VALUE' node.</param>
		/// <param name="binData">The binary data for the the 'VAR_VALUE'
		/// node.</param>
		private void handleVarValue(XmlNode n, byte[] binData)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17));
// END Trace 
		  try
		  {
			string name = getStringNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17));
			bool devExp = getIntNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), 0) == 1;
			int parentIndex = 0;
			int maxLength = -1;
			int byteCount = -1;
  		byte[] value = null;

// BEGIN Trace 
t.logDetail(0, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17) + name);
// END Trace
       
			// get the raw byte value
			if (!devExp)
			{
				parentIndex = getIntNodeValue
					(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), 0);
				maxLength = getIntNodeValue
					(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), -1);
				byteCount = getIntNodeValue
					(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), 0);
				int offset = getIntNodeValue
					(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), -1);
				if (n.Attributes.Count == 5 && byteCount > 516)
				{
					byteCount = 516;
				}
				value = new byte[byteCount];
				if (offset >= 0 && byteCount > 0)
				{
					Array.Copy(binData, offset, value, 0, byteCount);
				}
			}

			// forward the notification to the Controller
			try
			{
				if (controller != null)
				{
					controller.updateVariable(name, devExp, 
						maxLength, parentIndex, value);
				}
			}
			catch(Exception e)
			{
				t.logMessage(0, e.ToString(), Marshal.GetHRForException(e));
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'VAR_DEFINE' nodes in the report.
		/// </summary>
		/// <param name="n">The 'VAR_DEFINE' node.</param>
		private void handleVarDefine(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
// END Trace 
		  try
		  {
			string name = getStringNodeValue(n,IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
			bool addSelect = (getIntNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), 1) != 0);
			string shortName = getStringNodeValue(n,IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
			string type = getStringNodeValue(n,IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
			int parentIndex = getIntNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), -1);
			VariableType variableType = getEnumNodeValue<VariableType>
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
			int enumIndex = getIntNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), -1);
			int length = getIntNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), -1);

// BEGIN Trace
t.logDetail(0, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8) +
	shortName + IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8) + name);
// END Trace
       
			// forward the notification to the Controller
			if (controller != null)
			{
				controller.defineVariable(name, shortName, type, parentIndex, 
					variableType, enumIndex, length, addSelect); 
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'AT_EXCEPTION' node in the report.
		/// </summary>
		/// <param name="n">The 'AT_EXCEPTION' node.</param>
		private void handleAtException(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 4), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 4));
// END Trace 
		  try
		  {
			HandlerType handlerType = getEnumNodeValue<HandlerType>
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 4));

			// forward the notification to the Controller
			if (controller != null)
			{
				controller.atException(handlerType); 
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'AT_BREAK_PT' node in the report.
		/// </summary>
		/// <param name="n">The 'AT_BREAK_PT' node.</param>
		private void handleAtBreakPt(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
// END Trace 
		  try
		  {
			int breakPointId = getIntNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), -1);

			// forward the notification to the Controller
			if (controller != null)
			{
				controller.atBreakpoint(breakPointId);
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'AT_LINE' node in the report.
		/// </summary>
		/// <param name="n">The 'AT_LINE' node.</param>
		private void handleAtLine(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15));
// END Trace 
		  try
		  {
			int lineNumber = getIntNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15), 0);

			// forward the notification to the Controller
			if (controller != null)
			{
				controller.atLine(lineNumber);
			}

			// handle the DIAG_VAR nodes
			XmlNodeList nodeList = n.SelectNodes
				(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15));
			foreach (XmlNode node in nodeList)
			{
				string name = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15));
				string query = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 15));

				// forward the notification to the Controller
				if (controller != null)
				{
					controller.addDiagnosticVariable(name, query); 
				}
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'TIMED_OUT' node in the report.
		/// </summary>
		/// <param name="n">The 'TIMED_OUT' node.</param>
		private void handleTimedOut(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17));
// END Trace 
		  try
		  {
      // forward the notification to the Controller
			if (controller != null)
			{
				controller.SessionTimeout(); 
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the call stack node in the report.
		/// </summary>
		/// <param name="n">The call stack node.</param>
		private void handleCallStack(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));
// END Trace 
		  try
		  {
			string id1 = getStringNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));
			string id2 = getStringNodeValue
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));

			if (id2 == null)
			{
				id2 = (1).ToString();
			}
       
			// forward the notification to the Controller
			if (controller != null)
			{
				controller.clearCallStack(id1, id2); 
			}

			// handle the frame nodes
			XmlNodeList nodeList = n.SelectNodes
				(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));
			foreach (XmlNode node in nodeList)
			{
				string file = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));
				int lineNumber = getIntNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18), -1);
				int charPosition = getIntNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18), -1);

				// forward the notification to the Controller
				if (controller != null)
				{
					controller.addCallStackFrame(id1, id2, lineNumber, file, 
						charPosition); 
				}
			}

			// an empty call stack may mark the end of the session
			if (nodeList.Count == 0)
			{
				string status = getStringNodeValue(n, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));
				if (IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18).Equals(status))
				{
// BEGIN Trace
t.logDetail(0, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 18));
// END Trace
					if (controller != null)
					{
						controller.atSessionEnd();
					}
				}
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'ADD_ROUTINE' node in the report.
		/// </summary>
		/// <param name="n">The 'ADD_ROUTINE' node.</param>
		private void handleAddRoutine(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
// END Trace 
		  try
		  {
			RoutineType routineType = getEnumNodeValue<RoutineType>
				(n, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
			string schemaName = getStringNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
			string packageSchema = getStringNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
			string specificName = getStringNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
			string packageName = getStringNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
			string exeVersion = getStringNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
			string sourceStmt = getStringNodeValue(n, 
				IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 16));
       
			// forward the notification to the Controller
			if (controller != null )
				controller.addRoutine(schemaName, specificName, packageSchema,
					exeVersion, packageName, routineType, sourceStmt);
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'FAILURE' node in the report.
		/// </summary>
		/// <param name="n">The 'FAILURE' node.</param>
		private void handleFailure(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
// END Trace 
		 try
		 {
			 // handle the current routine node
			 XmlNodeList nodeList = 
				 n.SelectNodes(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
  			foreach (XmlNode node in nodeList)
			{
				string stmtNumber = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
				string passThru = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
				string uOffset = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
				string rollback = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
				string sqlMsg = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
				RoutineType rType = getEnumNodeValue<RoutineType>
					(node, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
				string uid = getStringNodeValue(node, 
					IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 8));
       
				// forward the notification to the Controller
				if (controller != null)
				{
					controller.failure(stmtNumber, passThru, uOffset, rollback, 
						sqlMsg, rType, uid); 
				}
			}
		 }
		 finally
		 {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		 }
		}

		/// <summary>
		/// Handles the 'VAR_VISIBILITY' node in the report.
		/// </summary>
		/// <param name="n">The 'VAR_VISIBILITY' node.</param>
		private void handleVarVisibility(XmlNode n)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 19), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 19), 0);
// END Trace 
		  try
		  {
			string name = getStringNodeValue(n,IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 19));
			bool hidden = 
				(getIntNodeValue(n,IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 19),0) != 0);
       
			// forward the notification to the Controller
			if (controller != null)
			{
				controller.updateVariableVisibility(name, hidden); 
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		/// <summary>
		/// Handles the 'AT_BREAK' node in the report.
		/// </summary>
		private void handleAtBreak()
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 4), traceDebugger, 4, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 4));
// END Trace 
		  try
		  {
			// forward the notification to the Controller	     
			if (controller != null)
			{
				controller.atBreak(); 
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
		}

		#endregion 
    #region Utility Methods

		/// <summary>
		/// Returns a node's value as an 'enum'.
		/// </summary>
		/// <param name="n">The xml node to extract the value from.
		/// </param>
		/// <param name="nodePath">The "path" for the node that is holdering 
		/// the enum value.</param>
		/// <returns>The node's value as an enum.</returns>
		private T getEnumNodeValue
			<T>(XmlNode n, string nodePath)
			where T: struct
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 9), traceDebugger, 5, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 9));
	T returnValue = new T();
// END Trace 
		  try
		  {
			string value = getStringNodeValue(n, nodePath);

			// return the 'enammed' enum value
			if (value != null)
			{
				returnValue = (T) Enum.Parse(typeof(T), value);
			}
		  }
		  finally
		  {
// BEGIN Trace 
t.logMethodExit(0, 0);
// END Trace
		  }
			return returnValue;
		}

		/// <summary>
		/// Returns a node's value as a string.
		/// </summary>
		/// <param name="node">The xml node to extract the value from.
		/// </param>
		/// <param name="query">The "path" for the node that is holdering 
		/// the value.</param>
		/// <returns>The node's value as an string.</returns>
		private static string getStringNodeValue(XmlNode node, string query)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 2), traceDebugger, 5, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 2));
string returnValue = null;
// END Trace 
  		try
  		{
		  returnValue = getStringNodeValue(node, query, null);
  		}
  		finally
  		{
// BEGIN Trace 
t.logMethodExit(0, returnValue != null ? 1 : 0);
// END Trace
		}
		// return the value
		return returnValue;
		}
		
		/// <summary>
		/// Returns a node's value as a string.
		/// </summary>
		/// <param name="node">The xml node to extract the value from.
		/// </param>
		/// <param name="query">The "path" for the node that is holdering 
		/// the value.</param>
		/// <param name="defaultValue">The default to return if the node's value
		/// could not be obtained.</param>
		/// <returns>The node's value as an string, if it could be obtained, 
		/// otherwise the default.</returns>
		private static string getStringNodeValue(XmlNode node, string query, 
			string defaultValue)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 5), traceDebugger, 5, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 5));
string returnValue = null;
// END Trace 
			try
			{
				returnValue = defaultValue;
				XmlNode n = node.SelectSingleNode(query);
				if (n != null)
				{
					returnValue = n.Value;
				}
			}
			finally
			{
// BEGIN Trace 
t.logMethodExit(0, returnValue != null ? 1 : 0);
// END Trace 
			}
			// return the value
			return returnValue;
		}

		/// <summary>
		/// Returns a node's value as an integer.
		/// </summary>
		/// <param name="node">The xml node to extract the value from.
		/// </param>
		/// <param name="query">The "path" for the node that is holdering 
		/// the value.</param>
		/// <param name="defaultValue">The default to return if the node's value
		/// could not be obtained.</param>
		/// <returns>The node's value as an integer, if it could be obtained, 
		/// otherwise the default.</returns>
		private static int getIntNodeValue(XmlNode node, string query, 
			int defaultValue)
		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), traceDebugger, 5, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 17), 0);
	int returnValue = defaultValue;
  		try
  		{
		  XmlNode n = node.SelectSingleNode(query);
		  if (n != null)
		  {
			if (!Int32.TryParse(n.Value, out returnValue))
			{
			  returnValue = defaultValue;
			}
		  }
  		}
  		finally
  		{
// BEGIN Trace 
t.logMethodExit(0, returnValue);
// END Trace
		}
		// return the value
		return returnValue;
		}

		#endregion 
  		#region IDisposable Members

		void IDisposable.Dispose()
 		{
// BEGIN Trace 
DB2Trace t = new DB2Trace(IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 11), traceDebugger, 5, IBM.Data.Tools.Debugger.ExceptionFormatter.Message("", 11));
t.logMethodExit(0, 0);
// END Trace 
		}
	  #endregion 
	}
}
