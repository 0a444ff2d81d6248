using System;
using System.Runtime.InteropServices;
using ds = System.Runtime.InteropServices;
using dt = System.Threading;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using dtd = IBM.Data.Tools.db2vutlx.d;
using IBM.Data.Common;

namespace IBM.Data.Tools.Debugger
{
	[ComVisible( false )]
	public class DebugOutput
	{
		public static void OutputDebugString( String message )
		{
			OutputDebugStringTrace.a( fileName, traceDebugger, 2, fileName, 
				FileMarks.OutputDebugStringEnter );

			OutputDebugStringTrace.c( FileMarks.OutputDebugStringMessage, message );

			lock( typeof( DebugOutput ) )
			{
				OutputDebugStringTrace.a( mDebugOutputList.Count > 0, FileMarks.OutputDebugStringAssert0, fileName );

				foreach ( IDebugOutput debugOutput in mDebugOutputList )
				{
					try //If the windoe is destroyed we sometimes get COMExceptionException
					{
						debugOutput.outputDebugString( message );
					}
					catch ( COMException )
					{
					}
				}
			}


			OutputDebugStringTrace.a( FileMarks.OutputDebugStringExit, 0 );
		}

		public static void OutputDebugString( ResourceID resourceId )
		{
			OutputDebugString( resourceId.LoadString() );
		}

		public static void OutputFormattedDebugString( ResourceID resourceId, params object[] arguments )
		{
			OutputDebugString( String.Format( resourceId.LoadString(), arguments ) );
		}

		public static void OutputSeparatorDebugString()
		{
			OutputDebugString( new String( '-', 60 ) );
		}

		public static void AddDebugOutput( IDebugOutput output )
		{
			AddDebugOutputTrace.a( fileName, traceDebugger, 2, fileName,
				FileMarks.AddDebugOutputEnter );

			if ( output != null )
			{
				lock( typeof( DebugOutput ) )
				{
					if( !mDebugOutputList.Contains( output ) )
						mDebugOutputList.Add( output );
				}
			}

			AddDebugOutputTrace.a( FileMarks.AddDebugOutputExit, 0 );
		}

		public static void RemoveDebugOutput( IDebugOutput output )
		{
			RemoveDebugOutputTrace.a( fileName, traceDebugger, 2, fileName,
				FileMarks.RemoveDebugOutputEnter );

			if ( output != null )
			{
				lock( typeof( DebugOutput ) )
				{
					if( mDebugOutputList.Contains( output ) )
						mDebugOutputList.Remove( output );
				}
			}

			RemoveDebugOutputTrace.a( FileMarks.RemoveDebugOutputExit, 0 );
		}

		static DebugOutput()
		{
			OutputDebugStringTrace = new dtd();
			AddDebugOutputTrace = new dtd();
			RemoveDebugOutputTrace = new dtd();

			mDebugOutputList = new System.Collections.ArrayList();
		}

		const dtd.a traceDebugger = (dtd.a) 9;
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
		static dtd OutputDebugStringTrace;
		static dtd AddDebugOutputTrace;
		static dtd RemoveDebugOutputTrace;

		static System.Collections.IList mDebugOutputList;
	}
}
