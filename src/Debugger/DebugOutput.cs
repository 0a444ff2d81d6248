/*
 * Sends debug messages to every registered IDebugOutput sink. The sinks live in a static list
 * guarded by a lock on the DebugOutput type, and AddDebugOutput and RemoveDebugOutput take the
 * same lock, so registration cannot change while a broadcast runs. The resource, formatted and
 * separator overloads all funnel into OutputDebugString(String). Each public entry point records
 * enter and exit marks through its own MethodTrace.
 */
using System;
using System.Runtime.InteropServices;
using ds = System.Runtime.InteropServices;
using dt = System.Threading;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using MethodTrace = IBM.Data.Tools.db2vutlx.MethodTrace;
using IBM.Data.Common;

namespace IBM.Data.Tools.Debugger
{
	[ComVisible( false )]
	public class DebugOutput
	{
		public static void OutputDebugString( String message )
		{
			OutputDebugStringTrace.Record( fileName, traceDebugger, 2, fileName, 
				FileMarks.OutputDebugStringEnter );

			OutputDebugStringTrace.Text( FileMarks.OutputDebugStringMessage, message );

			lock( typeof( DebugOutput ) )
			{
				// Traces whether at least one sink is registered; with an empty list the message
				// is traced but reaches no sink.
				OutputDebugStringTrace.Record( mDebugOutputList.Count > 0, FileMarks.OutputDebugStringAssert0, fileName );

				// Sinks are called while the lock is held, so a slow sink delays registration
				// calls on other threads.
				foreach ( IDebugOutput debugOutput in mDebugOutputList )
				{
					// A COMException from one sink is swallowed so the remaining sinks still
					// receive the message.
					try //If the windoe is destroyed we sometimes get COMExceptionException
					{
						debugOutput.outputDebugString( message );
					}
					catch ( COMException )
					{
					}
				}
			}


			OutputDebugStringTrace.Record( FileMarks.OutputDebugStringExit, 0 );
		}

		public static void OutputDebugString( ResourceID resourceId )
		{
			OutputDebugString( resourceId.LoadString() );
		}

		public static void OutputFormattedDebugString( ResourceID resourceId, params object[] arguments )
		{
			// String.Format throws FormatException if the loaded text references more arguments
			// than were passed.
			OutputDebugString( String.Format( resourceId.LoadString(), arguments ) );
		}

		public static void OutputSeparatorDebugString()
		{
			OutputDebugString( new String( '-', 60 ) );
		}

		public static void AddDebugOutput( IDebugOutput output )
		{
			AddDebugOutputTrace.Record( fileName, traceDebugger, 2, fileName,
				FileMarks.AddDebugOutputEnter );

			// A null sink is ignored rather than stored.
			if ( output != null )
			{
				lock( typeof( DebugOutput ) )
				{
					// Duplicates are skipped, so a sink registered twice still receives each
					// message only once.
					if( !mDebugOutputList.Contains( output ) )
						mDebugOutputList.Add( output );
				}
			}

			AddDebugOutputTrace.Record( FileMarks.AddDebugOutputExit, 0 );
		}

		public static void RemoveDebugOutput( IDebugOutput output )
		{
			RemoveDebugOutputTrace.Record( fileName, traceDebugger, 2, fileName,
				FileMarks.RemoveDebugOutputEnter );

			// Removing null or an unregistered sink leaves the list unchanged.
			if ( output != null )
			{
				lock( typeof( DebugOutput ) )
				{
					if( mDebugOutputList.Contains( output ) )
						mDebugOutputList.Remove( output );
				}
			}

			RemoveDebugOutputTrace.Record( FileMarks.RemoveDebugOutputExit, 0 );
		}

		static DebugOutput()
		{
			OutputDebugStringTrace = new MethodTrace();
			AddDebugOutputTrace = new MethodTrace();
			RemoveDebugOutputTrace = new MethodTrace();

			mDebugOutputList = new System.Collections.ArrayList();
		}

		const MethodTrace.Area traceDebugger = (MethodTrace.Area) 9;
		/// <summary>
		/// Distinct integer marks passed to the traces to tell apart the points reached in this
		/// file.
		/// </summary>
		struct FileMarks
		{
			public const int OutputDebugStringEnter = 1;
			public const int OutputDebugStringExit = 2;
			public const int AddDebugOutputEnter = 3;
			public const int AddDebugOutputExit = 4;
			public const int RemoveDebugOutputEnter = 5;
			public const int RemoveDebugOutputExit = 6;
			public const int OutputDebugStringMessage = 7;
			public const int OutputDebugStringAssert0 = 8;
		}

		const string fileName = "DebugOutput.cs";
		static MethodTrace OutputDebugStringTrace;
		static MethodTrace AddDebugOutputTrace;
		static MethodTrace RemoveDebugOutputTrace;

		static System.Collections.IList mDebugOutputList;
	}
}
