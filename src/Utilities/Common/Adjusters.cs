using System.Windows.Forms;
using IBM.Data.Tools.db2vcxml;
using Microsoft.VisualStudio.Shell;

namespace IBM.Data.Tools.Utilities.Common
{
    /// <summary>Gives a control the IDE's dialog font (db2vcxml.DialogFont).</summary>
    public static class ControlAdjuster
    {
        public static void Adjust(System.Windows.Forms.Control control) { DialogFont.Apply(control); }
    }

    public static class FormAdjuster
    {
        public static void Adjust(Form form) { DialogFont.Apply(form); }
    }

    /// <summary>Shows the help topic of an F1 keyword through the IDE's help service.</summary>
    public static class HelpDisplay
    {
        public static void ShowHelp(string keyword)
        {
            Microsoft.VisualStudio.VSHelp.Help help = Package.GetGlobalService(typeof(Microsoft.VisualStudio.VSHelp.Help)) as Microsoft.VisualStudio.VSHelp.Help;
            if (help != null)
                help.DisplayTopicFromF1Keyword(keyword);
        }
    }
}
