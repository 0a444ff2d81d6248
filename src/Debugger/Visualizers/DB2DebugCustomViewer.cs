/*
 * Shows a debugged value in one of several visualizer forms, chosen by the viewer id the debugger
 * passes in. Each display call first prepares a working folder under the application data location
 * and deletes the value files left there from a previous run. It then creates the matching form,
 * keeps it in a field and starts a new thread running a DebugThreadViewer method for that kind of
 * value. That thread gets this instance, whose getters return the form just stored, and the static
 * path helpers give the folder and file locations.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    /// <summary>
    /// Custom viewer that shows large object values in a dedicated visualizer window.
    /// </summary>
    [Guid("4b9166fa-4a7f-41f7-822e-f8e87dce0a16")]
    [ComVisible(true)]
    public class DB2DebugCustomViewer : IDebugCustomViewer
    {
        /// <summary>
        /// Each field holds the latest form of its kind and is replaced on every matching display
        /// call; it stays null until that call first creates it.
        /// </summary>
        private frmImageVisualizer      imageVisualizer;
        private frmBinaryVisualizer     binaryVisualizer;
        private frmTextVisualizer       textVisualizer;
        private frmXMLVisualizer        xmlVisualizer;
        private frmVideoAudioVisualizer videoVisualizer;

        /// <summary>
        /// COM creates this class through its Guid, so a public parameterless constructor is
        /// needed.
        /// </summary>
        public DB2DebugCustomViewer()
        {
        }

        /// <summary>
        /// Shows the visualizer that belongs to the requested viewer id.
        /// </summary>
        public int DisplayValue(IntPtr hwnd, uint dwID, object pHostServices, IDebugProperty3 pDebugProperty)
        {
            try
            {
                // Runs before any form is created, so a new viewer never finds value files from an
                // earlier display.
                cleanVisEnv();

                // Ids 0 to 5 map to image, binary, text, XML, HTML and video or audio; any other
                // id does nothing and still returns S_OK. Ids 3 and 4 share the XML form and
                // differ only in the isXML and isHTML flags.
                if (dwID == 0)
                    DispalyImageVisualizer(hwnd, dwID, pHostServices, pDebugProperty);
                else if (dwID == 1)
                    DispalyBinaryVisualizer(hwnd, dwID, pHostServices, pDebugProperty);
                else if (dwID == 2)
                    DispalyTextVisualizer(hwnd, dwID, pHostServices, pDebugProperty);
                else if (dwID == 3)
                    DispalyXMLVisualizer(hwnd, dwID, pHostServices, pDebugProperty, true, false);
                else if (dwID == 4)
                    DispalyXMLVisualizer(hwnd, dwID, pHostServices, pDebugProperty, false, true);
                else if (dwID == 5)
                    DispalyMovieVisualizer(hwnd, dwID, pHostServices, pDebugProperty);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the folder setup, ends up here; the debugger
                // still gets S_OK.
                MessageBox.Show(ex.Message, WaitForEventTask.b("", 7), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Makes sure the visualizer folder exists and removes old value files.
        /// </summary>
        private void cleanVisEnv()
        {
            // If getImageSourceLocation returns null, Directory.Exists is false and
            // CreateDirectory throws ArgumentNullException, which DisplayValue catches and shows.
            if (!Directory.Exists(getImageSourceLocation()))
                Directory.CreateDirectory(getImageSourceLocation());

            if (File.Exists(getVarValueSource()))
                File.Delete(getVarValueSource());

            if (File.Exists(getParamNameSource()))
                File.Delete(getParamNameSource());

            // Pauses the calling thread for one second after the deletes, before a viewer thread
            // is started.
            Thread.Sleep(1000);
        }

        private void DispalyImageVisualizer(IntPtr hwnd, uint dwID, object pHostServices, IDebugProperty3 pDebugProperty)
        {
            uint length;
            // The returned HRESULT is not checked; only the character count is used.
            pDebugProperty.GetStringCharLength(out length);
            // Length is unsigned, so this returns only on zero characters: no form is created, the
            // field keeps its old form and no thread starts.
            if (length <= 0)
                return;

            imageVisualizer = new frmImageVisualizer();
            DebugThreadViewer viewer = new DebugThreadViewer(this);
            // The value is loaded on a separate thread, so DisplayValue returns to the debugger
            // without waiting for it.
            Thread thread = new Thread(new ThreadStart(viewer.getImageValue));
            thread.Start();
        }

        private void DispalyBinaryVisualizer(IntPtr hwnd, uint dwID, object pHostServices, IDebugProperty3 pDebugProperty)
        {
            uint length;
            pDebugProperty.GetStringCharLength(out length);
            if (length <= 0)
                return;

            binaryVisualizer = new frmBinaryVisualizer();
            DebugThreadViewer viewer = new DebugThreadViewer(this);
            Thread thread = new Thread(new ThreadStart(viewer.getBinaryValue));
            thread.Start();
        }

        private void DispalyTextVisualizer(IntPtr hwnd, uint dwID, object pHostServices, IDebugProperty3 pDebugProperty)
        {
            uint length;
            pDebugProperty.GetStringCharLength(out length);
            if (length <= 0)
                return;

            textVisualizer = new frmTextVisualizer();
            DebugThreadViewer viewer = new DebugThreadViewer(this);
            Thread thread = new Thread(new ThreadStart(viewer.getTextValue));
            thread.Start();
        }

        private void DispalyXMLVisualizer(IntPtr hwnd, uint dwID, object pHostServices, IDebugProperty3 pDebugProperty, bool isXML, bool isHTML)
        {
            uint length;
            pDebugProperty.GetStringCharLength(out length);
            if (length <= 0)
                return;

            // The two flags come from DisplayValue: true and false for id 3, false and true for id
            // 4.
            xmlVisualizer = new frmXMLVisualizer(isXML, isHTML);
            DebugThreadViewer viewer = new DebugThreadViewer(this);
            Thread thread = new Thread(new ThreadStart(viewer.getXmlValue));
            thread.Start();
        }

        private void DispalyMovieVisualizer(IntPtr hwnd, uint dwID, object pHostServices, IDebugProperty3 pDebugProperty)
        {
            uint length;
            pDebugProperty.GetStringCharLength(out length);
            if (length <= 0)
                return;

            videoVisualizer = new frmVideoAudioVisualizer();
            DebugThreadViewer viewer = new DebugThreadViewer(this);
            Thread thread = new Thread(new ThreadStart(viewer.getVideoAudioValue));
            thread.Start();
        }

        /// <summary>
        /// Returns the folder the visualizers read their data from, creating it when needed.
        /// </summary>
        public static string getImageSourceLocation()
        {
            // A null or empty result makes this method return null without creating anything.
            string location = IBM.Data.Tools.db2vcxml.FileUtil.getAppDataLocation();
            if (location == null || location.Length == 0)
                return null;

            if (!Directory.Exists(location))
                Directory.CreateDirectory(location);

            // The same suffix is appended three times, and each level is created if missing, so
            // the whole chain of folders exists before the path is returned.
            location += WaitForEventTask.b("", 13);
            if (!Directory.Exists(location))
                Directory.CreateDirectory(location);

            location += WaitForEventTask.b("", 13);
            if (!Directory.Exists(location))
                Directory.CreateDirectory(location);

            location += WaitForEventTask.b("", 13);
            if (!Directory.Exists(location))
                Directory.CreateDirectory(location);

            return location;
        }

        /// <summary>
        /// Each call rebuilds the path through getImageSourceLocation and so also recreates any
        /// missing folders. When that returns null, C# concatenation treats null as empty and the
        /// result is just the suffix.
        /// </summary>
        public static string getVarValueSource()
        {
            return getImageSourceLocation() + WaitForEventTask.b("", 7);
        }

        public static string getParamNameSource()
        {
            return getImageSourceLocation() + WaitForEventTask.b("", 19);
        }

        /// <summary>
        /// Convert a string to a byte array.
        /// </summary>
        /// <returns></returns>
        private byte[] getByteArrayFromString(string src)
        {
            // UnicodeEncoding with default settings is UTF-16 little endian, and GetBytes adds no
            // byte order mark, so "AB" gives 4 bytes.
            UnicodeEncoding enc = new UnicodeEncoding();
            return enc.GetBytes(src);
        }

        /// <summary>
        /// Returns null until an image display with a non-empty value has run.
        /// </summary>
        public frmImageVisualizer getImageVisualizer()
        {
            return imageVisualizer;
        }

        public frmBinaryVisualizer getBinaryVisualizer()
        {
            return binaryVisualizer;
        }

        public frmTextVisualizer getTextVisualizer()
        {
            return textVisualizer;
        }

        public frmXMLVisualizer getXmlVisualizer()
        {
            return xmlVisualizer;
        }

        public frmVideoAudioVisualizer getVideoVisualizer()
        {
            return videoVisualizer;
        }
    }
}
