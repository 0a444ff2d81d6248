/*
 * Waits for the Visual Studio debugger to enter the DBGMODE given at construction and then marks
 * the task completed. The constructor subscribes to debugger events through the package's
 * IVsDebugger service. OnModeChange ignores every other mode; on a match it unsubscribes with the
 * stored cookie and calls complete. run does no work, so only the event or a direct complete call
 * finishes the task.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IBM.Data.Tools.Debugger
{

	[ComVisible( false )]
	public class DebugModeChangeTask : Task, IVsDebuggerEvents, ILabelTask
	{
		public DebugModeChangeTask( ResourceID description, DBGMODE expectedMode ) : base( description )
		{
			m_expectedMode = expectedMode;

			IVsDebugger debugger = DebuggerPackage.s_Instance.TryGetService<IVsDebugger>();
			// When the service is unavailable no subscription is made, so only a direct complete
			// call can finish the task.
			if( debugger != null )
				debugger.AdviseDebuggerEvents( this, out m_cookie );
		}

		#region IVsDebuggerEvents Members

		int IVsDebuggerEvents.OnModeChange( DBGMODE dbgmodeNew )
		{
			if( dbgmodeNew == m_expectedMode )
			{
				// A failure to unsubscribe is swallowed so that complete still runs once the
				// expected mode arrives.
				try
				{
					IVsDebugger debugger = DebuggerPackage.s_Instance.TryGetService<IVsDebugger>();
					if( debugger != null )
						debugger.UnadviseDebuggerEvents( m_cookie );
				}
				catch( Exception )
				{
				}

				complete();  //if we are in the right mode go ahead and complete
			}

			return VSConstants.S_OK;
		}

		#endregion

		#region DebugModeChangeTask Members

		public void complete()
		{
			m_status = TaskStatus.Completed;
			OnCompleted( this, new EventArgs() );
		}

		/// <summary>
		/// The task waits on an external event, so it offers no cancellation.
		/// </summary>
		public override bool canCancel()
		{
			return false;
		}

		public override bool cancel()
		{
			return false;
		}

		protected override void run()
		{
			// Nothing to do
		}

		#endregion

		uint m_cookie;
		DBGMODE m_expectedMode;
	}
}
