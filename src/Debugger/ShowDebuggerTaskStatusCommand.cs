/*
 * Menu command that shows the debugger task status: OnClick calls the package singleton, and
 * OnCommandStatus makes the command visible, enabled and captioned each time the shell queries its
 * status.
 */
using System;
using System.ComponentModel.Design;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using CStruct = IBM.Data.Tools.db2utlx.CStruct;
using trace = IBM.Data.Tools.db2vutlx.DB2Trace;
using ES = IBM.Data.Tools.db2vutlx.ES;

namespace IBM.Data.Tools.Debugger
{
    internal class ShowDebuggerTaskStatusCommand : Microsoft.VisualStudio.Shell.OleMenuCommand
    {

        static ShowDebuggerTaskStatusCommand()
        {
        }


        // Provide implementations of the dummy functions to pass to the base class constructor
        private static void OnCommandStatus(object sender, EventArgs args)
        {
            OleMenuCommand cmd = sender as OleMenuCommand;

            if (cmd == null)
            {
                return;
            }

            // In development, we make this command visible regardless of context.
            cmd.Visible = true;
            // Enabled unconditionally; no state is checked to decide whether the command applies.
            cmd.Enabled = true;
            // Set the caption
            cmd.Text = ResourceIDs.ShowDebuggerTaskStatusCaption;
        }



        /// <summary>
        /// The base arguments are, in order, the invoke handler, an empty change handler and the
        /// before-query-status handler.
        /// </summary>
        public ShowDebuggerTaskStatusCommand(CommandID id)
            : base(new EventHandler(OnClick), delegate(Object sender, EventArgs args) { }, new EventHandler(OnCommandStatus), id )
        {
        }

        private static void OnClick(object sender, EventArgs args)
        {
            // DebuggerPackage.s_Instance must be set before the command is clicked.
            DebuggerPackage.s_Instance.ShowDebuggerTaskStatus();
        }
    }
}
