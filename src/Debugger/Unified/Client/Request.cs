using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger.Unified.Client
{
    /// <summary>One batch for the server: the requests document, and the commands document with its binary data.</summary>
    [ComVisible(false)]
    public class Request
    {
        public Request(string requestXml, string commandXml, byte[] binData, string rid, long fid, string connectionID)
        {
            this.requestXml = requestXml;
            command = new Payload(commandXml, binData);
            RID = rid;
            stackFrameID = fid;
            this.connectionID = connectionID;
        }

        public string requestXml { get; private set; }
        public Payload command { get; private set; }
        public string RID { get; private set; }
        public long stackFrameID { get; private set; }
        public string connectionID { get; private set; }
    }
}
