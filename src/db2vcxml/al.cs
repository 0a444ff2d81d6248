using System.Drawing;
using System.Windows.Forms;

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>The dialog font of the IDE, for the package's own windows.</summary>
    public static class al
    {
        public static void o(out string fontName)
        {
            fontName = SystemFonts.MessageBoxFont.Name;
        }

        public static void a(out float fontSize)
        {
            fontSize = SystemFonts.MessageBoxFont.SizeInPoints;
        }

        public static void a(Control control)
        {
            string fontName;
            float fontSize;
            o(out fontName);
            a(out fontSize);
            control.Font = new Font(fontName, fontSize);
        }
    }
}
