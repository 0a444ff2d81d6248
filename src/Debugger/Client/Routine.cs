using System;
using System.Runtime.InteropServices;

using IBM.Data.Tools.db2psmd;
using IBM.Data.Tools.Common.VisualStudio.Util;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.Debugger.Client
{
	/// <summary> Implementation of the IRoutine interface.
	/// </summary>
	[ComVisible(false)]
	public class Routine : db2vdbg.IRoutine
	{
		private string m_RID;
		private string m_Name;
		private string m_Schema;
		private string m_Specific;
		private RoutineType m_RoutineType;
		private string m_SpecificSchema;
		private string m_Version;

		public Routine( string rid, string specific, string name, string schema, RoutineType type, string specificSchema, string version )
		{
			m_RID = rid;
			m_Name = name;
			m_Specific = specific;
			m_Schema = schema;

			m_RoutineType = type;
			m_SpecificSchema = specificSchema;
			m_Version = version;
		}

		#region IRoutine Members

		/// <summary>  Return the RID value of this Routine
		/// </summary>
		public string RID
		{
			get
			{
				return m_RID;
			}
		}

		/// <summary>  Return the Name of this Routine
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		/// <summary>  Return the Schema of this Routine
		/// </summary>
		public string Schema
		{
			get
			{
				return m_Schema;
			}
		}

		/// <summary>  Return the Specific Name of this Routine
		/// </summary>
		public string Specific
		{
			get
			{
				return m_Specific;
			}
		}

		public RoutineType RoutineType
		{
			get
			{
				return m_RoutineType;
			}
		}

		public string SpecificSchema
		{
			get
			{
				return m_SpecificSchema;
			}
		}

		public string Version
		{
			get
			{
				return m_Version;
			}
		}

		#endregion IRoutine Members
	}
}
