/*
 * Shows a binary value as a hex dump in the text visualizer window, reusing its layout and its
 * protected txtValue box.
 */
using System.Text;
using System.Windows.Forms;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    //the text window, showing a binary value as a hex dump
    public class frmBinaryVisualizer : frmTextVisualizer
    {
        ToolTip valueTextTip = new ToolTip();
        public frmBinaryVisualizer()
        {
            this.Name = "FrmBinaryVisualizer";
            this.Text = CNLS.loadString("Binary_Visualizer_Title");
        }

        //offset, hex and ASCII columns, 16 bytes a line
        public void setBinary(byte[] data, string filePath)
        {
            // Empty data skips the loop and leaves the box blank.
            StringBuilder dump = new StringBuilder(data.Length * 4 + 32);
            for (int i = 0; i < data.Length; i += 16)
            {
                // Each line starts with the byte offset in eight hex digits; for example, the
                // second line starts with 00000010.
                dump.Append(i.ToString("X8")).Append("  ");
                // The hex column always fills 16 slots and pads missing bytes with three spaces,
                // so a 20-byte value's second line shows 4 bytes and 12 pads, keeping the
                // character column aligned.
                for (int j = i; j < i + 16; j++)
                    dump.Append(j < data.Length ? data[j].ToString("X2") + " " : "   ");
                dump.Append(' ');
                for (int j = i; j < i + 16 && j < data.Length; j++)
                    dump.Append(data[j] >= 0x20 && data[j] < 0x7F ? (char)data[j] : '.');
                dump.Append("\r\n");
            }
            txtValue.Text = dump.ToString();
            this.valueTextTip.SetToolTip(this.txtValue, filePath);
        }
    }
}
