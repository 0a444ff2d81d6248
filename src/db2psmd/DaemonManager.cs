/*
 * Picks the daemon manager a debug session uses. The factory reads the platform name and version
 * from the debugging settings and returns a ZOS8DaemonManager only for ZOS at version ZOS81 or
 * ZOS91. In every other case it returns a NoDaemonManager, whose start and stop do nothing and
 * which always reports it can start. Payload is a separate holder that pairs an XML string with a
 * byte array.
 */
using System;
using System.Runtime.InteropServices;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Debugger;
using Microsoft.VisualStudio;
using IBM.Data.Tools.Common;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace IBM.Data.Tools.db2psmd
{
    [ComVisible(false)]    
	public class DaemonManagerFactory
	{
        private static db2vutlx.MethodTrace CreateDaemonManagerTrace = new db2vutlx.MethodTrace();
        private const db2vutlx.MethodTrace.Area traceDebugger = db2vutlx.MethodTrace.Area.DEBUGGER;
        private const string fileName = "DaemonManagerFactory.cs";

        /// <summary>
        /// The settings are dereferenced at once, so they must not be null. Every branch assigns a
        /// manager, so the result is never null.
        /// </summary>
        public static IDaemonManager CreateDaemonManager(DebuggingSettings debuggingSettings)
		{
            // The entry record uses WaitForEventTask's source and name, not this class's, and is
            // matched by the exit record before the return.
            CreateDaemonManagerTrace.Record(WaitForEventTask.source, traceDebugger, 4, WaitForEventTask.name, 0);
            IDaemonManager newDM = null;
            DbPlatformName dbPlatformName = 0;
            DbPlatformVersion dbPlatformVersion = 0;
            debuggingSettings.getPlatformNameAndVersion(out dbPlatformName, out dbPlatformVersion);
            if (dbPlatformName == DbPlatformName.ZOS)
            {
                if (dbPlatformVersion == DbPlatformVersion.ZOS81 || dbPlatformVersion == DbPlatformVersion.ZOS91)
                {
                    CreateDaemonManagerTrace.Text(0, WaitForEventTask.name);
                    newDM = new ZOS8DaemonManager(debuggingSettings);
                }
                else
                {
                    CreateDaemonManagerTrace.Text(0, WaitForEventTask.name);
                    newDM = new NoDaemonManager();
                }
            }
            else
            {
                CreateDaemonManagerTrace.Text(0, WaitForEventTask.name);
                newDM = new NoDaemonManager();
            }
            CreateDaemonManagerTrace.Record(0, 0);
            return newDM;
        }
	}


    [ComVisible(false)]    
    public class NoDaemonManager : IDaemonManager
    {
        public void start()
        {
        }

        public void stop()
        {
        }

        public bool canStart()
        {
            // Returning true lets callers go on to start() unconditionally where no daemon is
            // needed.
            return true;
        }
    }



    [ComVisible(false)]    
    public class Payload
    {
        private byte[] mBinData;
        private String mXmlString;

        public Payload()
        {
        }

        /// <summary>
        /// The array reference is stored as given with no copy, so later changes the caller makes
        /// to it show through binData.
        /// </summary>
        public Payload(String xmlString, byte[] binData)
        {
            mBinData = binData;
            mXmlString = xmlString;

        }

        public String xmlString 
        {
            get {return mXmlString;}
            set {mXmlString = value;}
        }

        public byte[] binData 
        {
            get {return mBinData;}
            set {mBinData = value;}
        }
    }
}
