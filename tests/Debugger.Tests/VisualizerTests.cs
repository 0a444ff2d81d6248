/*
 * Drives each custom viewer of DB2DebugCustomViewer the way the debugger does. DisplayValue with a
 * viewer id opens that viewer's window, which keeps growing a progress label while it waits for
 * the value. The test writes each value to a temporary file, passes it to the matching Show step
 * of DebugThreadViewer, and checks what the window shows. It then checks that closing the window
 * freezes the progress text. Variable implements only GetStringCharLength; every other
 * IDebugProperty3 member returns E_NOTIMPL.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.Tools.Debugger.Visualizers;
using Microsoft.VisualStudio.Debugger.Interop;
using Xunit;

namespace Debugger.Tests
{
    /// <summary>
    /// The test belongs to the Windows collection, so xUnit does not run it in parallel with other
    /// tests of that collection; it opens forms and changes
    /// Control.CheckForIllegalCrossThreadCalls.
    /// </summary>
    [Collection("Windows")]
    public class VisualizerTests
    {
        // The debugger's side: the variable the user opens a custom viewer on.
        class Variable : IDebugProperty3
        {
            readonly string value;
            public Variable(string value) { this.value = value; }
            /// <summary>
            /// Gives the length of the value passed in, 3 for "LOB"; the 0 returned is S_OK.
            /// </summary>
            public int GetStringCharLength(out uint pLen) { pLen = (uint)value.Length; return 0; }
            public int GetStringChars(uint buflen, ushort[] rgString, out uint pceltFetched) { pceltFetched = 0; return E_NOTIMPL; }
            public int CreateObjectID() { return E_NOTIMPL; }
            public int DestroyObjectID() { return E_NOTIMPL; }
            public int GetCustomViewerCount(out uint pcelt) { pcelt = 0; return E_NOTIMPL; }
            public int GetCustomViewerList(uint celtSkip, uint celtRequested, DEBUG_CUSTOM_VIEWER[] rgViewers, out uint pceltFetched) { pceltFetched = 0; return E_NOTIMPL; }
            public int SetValueAsStringWithError(string pszValue, uint dwRadix, uint dwTimeout, out string errorString) { errorString = null; return E_NOTIMPL; }
            public int GetPropertyInfo(enum_DEBUGPROP_INFO_FLAGS dwFields, uint dwRadix, uint dwTimeout, IDebugReference2[] rgpArgs, uint dwArgCount, DEBUG_PROPERTY_INFO[] pPropertyInfo) { return E_NOTIMPL; }
            public int SetValueAsString(string pszValue, uint dwRadix, uint dwTimeout) { return E_NOTIMPL; }
            public int SetValueAsReference(IDebugReference2[] rgpArgs, uint dwArgCount, IDebugReference2 pValue, uint dwTimeout) { return E_NOTIMPL; }
            public int EnumChildren(enum_DEBUGPROP_INFO_FLAGS dwFields, uint dwRadix, ref Guid guidFilter, enum_DBG_ATTRIB_FLAGS dwAttribFilter, string pszNameFilter, uint dwTimeout, out IEnumDebugPropertyInfo2 ppEnum) { ppEnum = null; return E_NOTIMPL; }
            public int GetParent(out IDebugProperty2 ppParent) { ppParent = null; return E_NOTIMPL; }
            public int GetDerivedMostProperty(out IDebugProperty2 ppDerivedMost) { ppDerivedMost = null; return E_NOTIMPL; }
            public int GetMemoryBytes(out IDebugMemoryBytes2 ppMemoryBytes) { ppMemoryBytes = null; return E_NOTIMPL; }
            public int GetMemoryContext(out IDebugMemoryContext2 ppMemory) { ppMemory = null; return E_NOTIMPL; }
            public int GetSize(out uint pdwSize) { pdwSize = 0; return E_NOTIMPL; }
            public int GetReference(out IDebugReference2 ppReference) { ppReference = null; return E_NOTIMPL; }
            public int GetExtendedInfo(ref Guid guidExtendedInfo, out object pExtendedInfo) { pExtendedInfo = null; return E_NOTIMPL; }
            /// <summary>
            /// E_NOTIMPL's HRESULT exceeds int.MaxValue, so unchecked reinterprets it as a negative
            /// int.
            /// </summary>
            const int E_NOTIMPL = unchecked((int)0x80004001);
        }

        // The value file as the unified report handler makes it (openLOBFile: File.Create, then the LOB bytes in one write).
        static string ValueFile(byte[] lob)
        {
            // Each value gets a fresh temporary file named by a GUID in N format, 32 hex digits.
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            FileStream fs = File.Create(fileName);
            fs.Write(lob, 0, lob.Length);
            // The file is closed before its name is returned, so the viewer can open it.
            fs.Close();
            return fileName;
        }

        /// <summary>
        /// Searches child controls at every depth and takes the first match; with no match,
        /// indexing the empty array throws.
        /// </summary>
        static Control Find(Form form, string name) { return form.Controls.Find(name, true)[0]; }

        /// <summary>
        /// Polls up to 100 times with 100 ms pauses, about 10 seconds, then asserts once more.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        // What the debugger does when the user picks a viewer: DisplayValue with the viewer id; the window opens and shows progress.
        static Form Open(DB2DebugCustomViewer viewer, uint id, Func<Form> form)
        {
            // No parent window and no host services are passed; 0 is S_OK.
            Assert.Equal(0, ((IDebugCustomViewer)viewer).DisplayValue(IntPtr.Zero, id, null, new Variable("LOB")));
            // form() is re-read on each poll, since the window may not exist yet; Progress:. shows
            // polling has begun.
            WaitFor(() => form() != null && form().Visible && Find(form(), "lblProgress").Text.StartsWith("Progress:."));
            return form();
        }

        // After the value: the progress label is reset; closing the window stops its polling; returns the progress text then.
        static string Close(Form form)
        {
            // TrimEnd removes however many dots are left, so only the reset word Progress must
            // remain.
            Assert.Equal("Progress", Find(form, "lblProgress").Text.TrimEnd('.'));
            // Close runs on the form's own thread through Invoke.
            form.Invoke(new MethodInvoker(form.Close));
            WaitFor(() => !form.Visible);
            // The trailing bar separates the entries once all six texts are joined.
            return Find(form, "lblProgress").Text + "|";
        }

        // The viewers' folder, value-file and name-file names are hidden (DB2DebugCustomViewer.cs:152-174), so the polling
        // never sees a file: the test hands the value file to the step the polling takes once it is there (ShowXxx).
        [Fact]
        public void EachViewerOpensItsWindowWaitsWithProgressShowsTheValueAndStopsWhenClosed()
        {
            MemoryStream png = new MemoryStream();
            // A blank 40 by 30 PNG, for checking the decoded image size.
            using (Bitmap bitmap = new Bitmap(40, 30)) bitmap.Save(png, ImageFormat.Png);
            // Non-ASCII letters in the text check that the file is read as UTF-8.
            byte[] text = Encoding.UTF8.GetBytes("first line\nzweite Zeile äö");
            byte[] xml = Encoding.UTF8.GetBytes("<a><b>1</b></a>");
            string closedProgress = "";
            // All six windows are kept so their labels can be read again after every one is
            // closed.
            Form[] forms = new Form[6];

            DB2DebugCustomViewer image = new DB2DebugCustomViewer();
            forms[0] = Open(image, 0, image.getImageVisualizer);
            new DebugThreadViewer(image).ShowImage(ValueFile(text));      // not an image: the info text instead
            Assert.True(Find(forms[0], "lblInfo").Visible);
            Assert.Null(image.getImageVisualizer().getPictureBox().Image);
            new DebugThreadViewer(image).ShowImage(ValueFile(png.ToArray()));
            // The decoded image keeps its 40 by 30 size, and the info text is hidden again.
            Assert.Equal(new Size(40, 30), image.getImageVisualizer().getPictureBox().Image.Size);
            Assert.False(Find(forms[0], "lblInfo").Visible);
            closedProgress += Close(forms[0]);

            DB2DebugCustomViewer binary = new DB2DebugCustomViewer();
            forms[1] = Open(binary, 1, binary.getBinaryVisualizer);
            // Bytes 41 00 FF 7A: the dump line starts with offset 00000000 and the hex bytes, and
            // ends with the character column A..z, where 0x41 is A, 0x7A is z and the two
            // unprintable bytes show as dots.
            new DebugThreadViewer(binary).ShowBinary(ValueFile(new byte[] { 0x41, 0x00, 0xFF, 0x7A }));
            Assert.StartsWith("00000000  41 00 FF 7A ", Find(forms[1], "txtValue").Text);
            Assert.EndsWith(" A..z\r\n", Find(forms[1], "txtValue").Text);
            closedProgress += Close(forms[1]);

            DB2DebugCustomViewer txt = new DB2DebugCustomViewer();
            forms[2] = Open(txt, 2, txt.getTextVisualizer);
            // Records the current progress text so that further growth can be detected.
            string progress = Find(forms[2], "lblProgress").Text;
            Control.CheckForIllegalCrossThreadCalls = true;     // as under a debugger: the polling shows its progress on the window's own thread
            // With the check on, setting the label from another thread would throw, so two more
            // dots appearing shows the updates run on the window's thread; the finally turns the
            // check off again.
            try { WaitFor(() => Find(forms[2], "lblProgress").Text.StartsWith(progress + "..")); }
            finally { Control.CheckForIllegalCrossThreadCalls = false; }
            new DebugThreadViewer(txt).ShowText(ValueFile(text));
            Assert.Equal("first line\nzweite Zeile äö", Find(forms[2], "txtValue").Text);
            closedProgress += Close(forms[2]);

            DB2DebugCustomViewer x = new DB2DebugCustomViewer();
            forms[3] = Open(x, 3, x.getXmlVisualizer);
            new DebugThreadViewer(x).ShowXml(ValueFile(xml));
            // The XML is reindented with two spaces and CRLF line breaks.
            Assert.Contains("<a>\r\n  <b>1</b>\r\n</a>", Find(forms[3], "txtValue").Text);
            closedProgress += Close(forms[3]);

            DB2DebugCustomViewer html = new DB2DebugCustomViewer();
            // The XML viewer again, this time with markup that is not well-formed XML: the text is
            // shown exactly as given.
            forms[4] = Open(html, 4, html.getXmlVisualizer);
            new DebugThreadViewer(html).ShowXml(ValueFile(Encoding.UTF8.GetBytes("<p>x<br></p>")));
            Assert.Equal("<p>x<br></p>", Find(forms[4], "txtValue").Text);
            closedProgress += Close(forms[4]);

            DB2DebugCustomViewer video = new DB2DebugCustomViewer();
            forms[5] = Open(video, 5, video.getVideoVisualizer);
            // Audio and video choices stay disabled until a value has arrived.
            Assert.False(Find(forms[5], "audioBox").Enabled || Find(forms[5], "videoBox").Enabled);
            new DebugThreadViewer(video).ShowMovie(ValueFile(new byte[] { 1, 2, 3 }));      // the value is there: a format may be chosen
            Assert.True(Find(forms[5], "audioBox").Enabled && Find(forms[5], "videoBox").Enabled);
            closedProgress += Close(forms[5]);

            // closing a window stops its polling thread: its progress stays as it was
            Thread.Sleep(2500);
            // Each label must read exactly as Close recorded it, in the same order and joined with
            // bars.
            string later = "";
            foreach (Form form in forms) later += Find(form, "lblProgress").Text + "|";
            Assert.Equal(closedProgress, later);
        }
    }
}
