/*
 * Reads the system message-box font's name and point size, and Apply gives a control a new Font of
 * that family and size. Only these two properties are carried over, so the style is the default.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>The dialog font of the IDE, for the package's own windows.</summary>
    public static class DialogFont
    {
        public static void GetName(out string fontName)
        {
            fontName = SystemFonts.MessageBoxFont.Name;
        }

        public static void GetSize(out float fontSize)
        {
            fontSize = SystemFonts.MessageBoxFont.SizeInPoints;
        }

        public static void Apply(Control control)
        {
            string fontName;
            float fontSize;
            GetName(out fontName);
            GetSize(out fontSize);
            control.Font = new Font(fontName, fontSize);
        }
    }
}
