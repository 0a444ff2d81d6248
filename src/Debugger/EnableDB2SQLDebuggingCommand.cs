/*
 * Adds or removes a DB2 SQL debugging flavor on the selected project from a menu command.
 * OnCommandStatus shows and enables the command only for a single selected project whose root type
 * GUID is in the flavorable list, and picks the add or remove caption from IsFlavored. OnClick
 * resolves the same selection and toggles the flavor: it rewrites the project's aggregate type
 * GUID list, records the state in a persisted project global, saves the project and asks its
 * parent hierarchy to reload it. The static constructor fills the shared GUID list, global name
 * and flavor GUID that every method reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace IBM.Data.Tools.Debugger
{
	internal class EnableDB2SQLDebuggingCommand : OleMenuCommand
	{
		/// <summary>
		/// ForceSave makes SaveSolutionElement write the project even when it is not seen as dirty,
		/// so the rewritten type GUID list reaches the file before the reload.
		/// </summary>
		private const uint SolutionSaveOptions = (uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_ForceSave;

		private static List<Guid> s_flavorableProjectTypes;
		/// <summary>
		/// Name of the project global that records whether the flavor is on; IsFlavored reads it
		/// before looking at the type GUID list.
		/// </summary>
		private static string s_subtypeEnabledProjectVariableName;
		private static Guid s_ourFlavorGuid;

		static EnableDB2SQLDebuggingCommand()
		{
			// These are the only project types that can be "flavored" with the DB2 SQL flavor.
			var guidVSDotNetDatabaseProject = new Guid("{c8a33e77-7cc1-4bc8-82aa-789ec45e0b42}");
			var guidDataProject = new Guid("{B52F9803-4B3F-4097-9FBC-8A42E6B65C4B}");

			s_subtypeEnabledProjectVariableName = "DB2SQLDebuggingEnabled";
			s_ourFlavorGuid = new Guid(DebuggerGuids.ProjectFactory);
			s_flavorableProjectTypes = new List<Guid>();

			s_flavorableProjectTypes.Add(guidVSDotNetDatabaseProject);
			s_flavorableProjectTypes.Add(guidDataProject);
		}

		/// <summary>
		/// OnClick is the invoke handler, an empty delegate the change handler, and OnCommandStatus
		/// the before-query-status handler, so visibility and caption are recomputed each time the
		/// shell queries the command.
		/// </summary>
		public EnableDB2SQLDebuggingCommand(CommandID id)
			: base(OnClick, delegate { }, OnCommandStatus, id)
		{
		}

		private static void OnCommandStatus(object sender, EventArgs args)
		{
			var command = sender as OleMenuCommand;

			if (command == null)
				return;

			// Start hidden and disabled so every early return below leaves the command invisible.
			command.Visible = false;
			command.Enabled = false;

			IVsHierarchy hierarchy = null;
		    var hierarchyPointer = IntPtr.Zero;
		    var selectionContainerPointer = IntPtr.Zero;

		    var monitorSelection = DebuggerPackage.s_Instance.GetService<IVsMonitorSelection>();
			
			if (monitorSelection == null)
				throw new InvalidOperationException();

			try
			{
				uint pitemid;
				IVsMultiItemSelect miss;

			    // The returned COM pointers are released in the finally block; a failing HRESULT
			    // throws, and the finally still runs.
			    ErrorHandler.ThrowOnFailure(monitorSelection.GetCurrentSelection(out hierarchyPointer, out pitemid, out miss,
			        out selectionContainerPointer));

				// Skips an empty selection, a missing hierarchy and a multi-item selection
				// (VSITEMID_SELECTION), so only one selected item is considered.
				if (pitemid == VSConstants.VSITEMID_NIL || hierarchyPointer == IntPtr.Zero || pitemid == VSConstants.VSITEMID_SELECTION)
					return;

				hierarchy = Marshal.GetObjectForIUnknown(hierarchyPointer) as IVsHierarchy;

				if (IsFlavorable(hierarchy) == false)
					return;

				command.Visible = true;
				command.Enabled = true;
				// The enable caption is the default; it is replaced by the remove caption when the
				// project already carries the flavor.
				command.Text = (string) ResourceIDs.EnableDB2SQLDebuggingCommandCaption;

				if (IsFlavored(hierarchy) == true)
				{
					command.Text = (string) ResourceIDs.RemoveDB2SQLDebuggingCommandCaption;
				}
			}
			finally
			{
				if (hierarchyPointer != IntPtr.Zero)
					Marshal.Release(hierarchyPointer);

				if (selectionContainerPointer != IntPtr.Zero)
					Marshal.Release(selectionContainerPointer);
			}
		}

		private static void OnClick(object sender, EventArgs args)
		{
			IVsHierarchy hierarchy = null;
		    var hierarchyPointer = IntPtr.Zero;
		    var selectionContainerPointer = IntPtr.Zero;

		    var monitorSelection = DebuggerPackage.s_Instance.GetService<IVsMonitorSelection>();

			if (monitorSelection == null)
				throw new InvalidOperationException();

			try
			{
				uint pitemid;
				IVsMultiItemSelect miss;

			    ErrorHandler.ThrowOnFailure(monitorSelection.GetCurrentSelection(out hierarchyPointer, out pitemid, out miss,
			        out selectionContainerPointer));

				// Same selection checks as OnCommandStatus, so a click on an empty or multi-item
				// selection does nothing.
				if (pitemid == VSConstants.VSITEMID_NIL || hierarchyPointer == IntPtr.Zero || pitemid == VSConstants.VSITEMID_SELECTION)
					return;

				hierarchy = Marshal.GetObjectForIUnknown(hierarchyPointer) as IVsHierarchy;
			    AddOrRemoveFlavorForProject(hierarchy);
			}
			finally
			{
				if (hierarchyPointer != IntPtr.Zero)
					Marshal.Release(hierarchyPointer);

				if (selectionContainerPointer != IntPtr.Zero)
					Marshal.Release(selectionContainerPointer);
			}
		}

		/// <summary>
		/// A flavored project is unflavored and an unflavored one flavored, always with the
		/// confirmation prompt because fSilent is false.
		/// </summary>
		private static void AddOrRemoveFlavorForProject(IVsHierarchy hierarchy)
		{
			if (IsFlavored(hierarchy))
				AddOrRemoveFlavorForProject(false, false, hierarchy);
			else
				AddOrRemoveFlavorForProject(false, true, hierarchy);
		}

		/// <summary>
		/// fAddFlavor only matters in silent mode, where it ends the call when the current state
		/// already matches; otherwise the direction comes from IsFlavored and the GUID list. Throws
		/// when a shell service is missing, the project is not aggregatable, or the user answers
		/// No.
		/// </summary>
		private static void AddOrRemoveFlavorForProject(bool fSilent, bool fAddFlavor, IVsHierarchy hierarchy)
		{
			if (!IsFlavorable(hierarchy))
				return;

			var vsShell = DebuggerPackage.s_Instance.GetService<IVsUIShell>();

			if (vsShell == null)
				throw new InvalidOperationException();

			var vsSolution = DebuggerPackage.s_Instance.GetService<IVsSolution>();

			if (vsSolution == null)
				throw new InvalidOperationException();

			var aggregatableProject = hierarchy as IVsAggregatableProjectCorrected;

			if (aggregatableProject == null)
				ErrorHandler.ThrowOnFailure(VSConstants.E_ABORT);

            var active = IsFlavored(hierarchy);

            if (fSilent && active == fAddFlavor)
            {
                return;
            }

		    ErrorHandler.ThrowOnFailure(aggregatableProject.GetAggregateProjectTypeGuids(out string typeGuids));

			// Uppercasing both sides lets IndexOf match regardless of GUID casing; the "B" format
			// includes braces, so each GUID is 38 characters.
			typeGuids = typeGuids.ToUpper(CultureInfo.InvariantCulture);
			var ourFlavorGuidString = s_ourFlavorGuid.ToString("B").ToUpper(CultureInfo.InvariantCulture);
			var indexOfFlavorGuid = typeGuids.IndexOf(ourFlavorGuidString);
			var flavored = false;

			// Flavor GUID absent: when not active it is inserted; when the global says active but
			// the GUID is gone, flavored stays false and the list is left unchanged, so the flavor
			// is recorded as off.
			if (indexOfFlavorGuid == -1)
			{
				if (!active)
				{
					flavored = true;

					var guidDataProjectString = "{B52F9803-4B3F-4097-9FBC-8A42E6B65C4B}";
					var indexOfDataProject = typeGuids.IndexOf(guidDataProjectString);

					if (indexOfDataProject == -1)
					{
						// No data project GUID: the flavor goes first, e.g. "{P}" becomes
						// "{F};{P}".
						typeGuids = ourFlavorGuidString + ';' + typeGuids;
					}
					else
					{
						// Points one past the data project GUID and its semicolon. The data GUID
						// and the flavor go to the front, then the rest of the list; for "{A};{D}"
						// (length 77, D at 39) the end is 78, not below 77, so the prefix "{A};"
						// is trimmed and the result is "{D};{F};{A}".
						var indexOfEndDataProjectString = indexOfDataProject + guidDataProjectString.Length + 1;

						typeGuids = indexOfEndDataProjectString < typeGuids.Length
							? guidDataProjectString + ';' + ourFlavorGuidString + ';' +
							  typeGuids.Substring(0, indexOfDataProject) + typeGuids.Substring(indexOfEndDataProjectString)
							: guidDataProjectString + ';' + ourFlavorGuidString + ';' +
							  typeGuids.Substring(0, indexOfDataProject).TrimEnd(';');
					}
				}
			}
			else if (!active)
			{
				// GUID already present but not active: the list is kept and only the global is set
				// to true.
				flavored = true;
			}
		    else
			{
			    // Flavor present and active: cut the GUID and its following semicolon, or when it
			    // is last, the semicolon before it; "{F};{P}" and "{P};{F}" both become "{P}".
			    var indexOfEndFlavorGuidString = indexOfFlavorGuid + ourFlavorGuidString.Length + 1;

			    typeGuids = indexOfEndFlavorGuidString < typeGuids.Length
			        ? typeGuids.Substring(0, indexOfFlavorGuid) + typeGuids.Substring(indexOfEndFlavorGuidString)
			        : typeGuids.Substring(0, indexOfFlavorGuid).TrimEnd(';');
			}

		    object pvar = null;

		    ErrorHandler.ThrowOnFailure(
		        hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int) __VSHPROPID.VSHPROPID_ExtObject, out pvar));

			var project = (Project) pvar;

			if (!fSilent)
			{
				var prompt = string.Format(flavored ? (string) ResourceIDs.AddFlavorPrompt : (string) ResourceIDs.RemoveFlavorPrompt, project.Name);
				var title = flavored
					? (string) ResourceIDs.AddFlavorTitle
					: (string) ResourceIDs.RemoveFlavorTitle;

				// Answering No throws a COM exception for OLE_E_PROMPTSAVECANCELLED before
				// anything is changed.
				if (!VsShellUtilities.PromptYesNo(prompt, title, OLEMSGICON.OLEMSGICON_WARNING, vsShell))
					throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
			}

			// IsFlavored reads this global ahead of the GUID list, so from here on it reports the
			// new state; VariablePersists makes the global saved with the project.
			project.Globals[s_subtypeEnabledProjectVariableName] = flavored ? "true" : "false";
			project.Globals.VariablePersists[s_subtypeEnabledProjectVariableName] = true;

			if (flavored && project != null)
			{
				var configuration = project.ConfigurationManager.ActiveConfiguration;
				// Turning the flavor on switches off SQL Server debugging in the active
				// configuration only.
				configuration.Properties.Item("EnableSQLServerDebugging").Value = false;
			}

		    ErrorHandler.ThrowOnFailure(aggregatableProject.SetAggregateProjectTypeGuids(typeGuids));

		    ErrorHandler.ThrowOnFailure(
		        hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int) __VSHPROPID.VSHPROPID_ParentHierarchy, out pvar));

			var persist = pvar as IVsPersistHierarchyItem2;

			ErrorHandler.ThrowOnFailure(
			    hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int) __VSHPROPID.VSHPROPID_ParentHierarchyItemid, out pvar));

			// The parent item id comes back boxed as int and is reinterpreted as uint, keeping its
			// bit pattern.
			var itemid = (uint) (int) pvar;

			// Saving comes before the reload so the reloaded project reads the new list; the
			// reload is skipped when the parent does not implement IVsPersistHierarchyItem2.
			vsSolution.SaveSolutionElement(SolutionSaveOptions, hierarchy, 0);
			persist?.ReloadItem(itemid, 0);
		}

		/// <summary>
		/// The persisted global wins when it exists: any value other than exactly "false" counts as
		/// flavored. Without it, the flavor GUID is looked for in the aggregate type list. Returns
		/// false when there is no automation Project or Globals.
		/// </summary>
		internal static bool IsFlavored(IVsHierarchy hierarchy)
		{
			var flavored = false;

		    object p = null;

			ErrorHandler.ThrowOnFailure(hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int) __VSHPROPID.VSHPROPID_ExtObject, out p));

			var project = p as Project;

			if (project == null || project.Globals == null)
				return false;

			if (project.Globals.VariableExists[s_subtypeEnabledProjectVariableName])
			{
				var projectIsFlavored = project.Globals[s_subtypeEnabledProjectVariableName] as string;

				if (String.Compare(projectIsFlavored, "false") == 0)
					flavored = false;
				else
					flavored = true;

				return flavored;
			}

			var vsHierarchy = hierarchy as IVsAggregatableProjectCorrected;

			if (vsHierarchy != null)
			{
			    ErrorHandler.ThrowOnFailure(vsHierarchy.GetAggregateProjectTypeGuids(out string typeGuids));

				typeGuids = typeGuids.ToUpper(CultureInfo.InvariantCulture);
				// ToString() gives the GUID without braces, so this substring search also matches
				// the braced form.
				var flavorGuidString = s_ourFlavorGuid.ToString().ToUpper(CultureInfo.InvariantCulture);
				var indexOfFlavorGuid = typeGuids.IndexOf(flavorGuidString);

				if (indexOfFlavorGuid != -1)
					flavored = true;
			}

			return flavored;
		}

		/// <summary>
		/// True only when the root type GUID is one of the two in s_flavorableProjectTypes; a
		/// failing HRESULT or any exception yields false.
		/// </summary>
		private static bool IsFlavorable(IVsHierarchy hierarchy)
		{
			var flavorable = false;

			try
			{
				var guidTypeGuid = Guid.Empty;
			    var hr = hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int) __VSHPROPID.VSHPROPID_TypeGuid, out guidTypeGuid);

				if (ErrorHandler.Succeeded(hr) && s_flavorableProjectTypes.Contains(guidTypeGuid))
					flavorable = true;
			}
			catch { }

			return flavorable;
		}
	}
}
