/*
 * Holds the profile tree being edited and connects it to the document framework, file dialogs,
 * printing and change events. On form load it opens a file named on the command line or starts a
 * new one, and OnNewDoc then goes through CurrentSeedChanged. CurrentSeedChanged attaches the
 * current seed's controller, fills in missing lists, shifts, hat bands and axis bands, numbers the
 * controls and broadcasts NewProfileData. Change handlers keep dirty state, fallbacks and indexes
 * up to date. Before a save, seed data is marked for saving and the profile is named after the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

using SaiDoc;
using RalroRo;
using BraveRia;
using BraveRia.Schema.SD;
using Zalvazo.Interfaces;
using Zalvazo.ViewData;


namespace ProfileEditor 
{
	[CLSCompliant (false)]
	public class ProfileDocEventArgs : System.EventArgs
	{
		private Profile pProfile;
		private Controller cController;

		public ProfileDocEventArgs(Profile profile, Controller controller)
		{
			pProfile = profile;
			cController = controller;
		}

		public Profile Profile
		{
			get { return pProfile; }
		}

		public Controller Controller
		{
			get { return cController; }
		}
	}

	[CLSCompliant (false)]
	public class ProfileDoc : IDocFileOpsParams, IFileDialogSettings
	{
		/// <summary>
		/// Container whose Root is the edited tree; CurrentProfile yields null when Root is not a
		/// Profile.
		/// </summary>
		private Pr0file m_profile;
		/// <summary>
		/// Set only by CurrentSeedChanged when a seed is given; ShiftList, indexing and printing
		/// read it, so a seed must have been applied first.
		/// </summary>
		private Controller m_curController;
		private Doc m_doc;

		/// <summary>
		/// Starting folder for the file dialogs; begins as the profile folder and becomes the
		/// folder of the file picked in each open or save dialog.
		/// </summary>
		private string m_lastFolder;

		/// <summary>
		/// Taken from the events object in the constructor and broadcast each time a seed is
		/// applied.
		/// </summary>
		Zalvazo.Interfaces.INotify<Zalvazo.CustomArgs.NewProfileDataArgs> NewProfileData;

		public Profile CurrentProfile 
		{
			get { return m_profile.Root as Profile; }
		}

		public Controller CurrentController 
		{
			get { return m_curController; }
		}

		public ShiftList ShiftList
		{
			get
			{
				// Searches the whole controller subtree and yields null if no ShiftList is found.
				return CurrentController.FindChildRecursive(ShiftList.StaticTag) as ShiftList;
			}
		}

		public CommandList CommandList
		{
			get
			{
				return CurrentProfile.FindChildRecursive(CommandList.StaticTag) as CommandList;
			}
		}

		public void SetDirty()
		{
			m_doc.Dirty();
		}

		public bool IsDirty
		{
			get { return m_doc.IsDirty; }
		}


		private Zalvazo.OutputWindow.DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput();

		public ProfileDoc (Zalvazo.Interfaces.IProfileEvents events)
		{
			m_profile = new Pr0file ();
			m_doc = new Doc (m_profile);

			m_lastFolder = SDFolders.Folders.Profile;
			// Creates the profile folder if it is absent, so the first dialog opens in a folder
			// that exists.
			Directory.CreateDirectory(m_lastFolder);

            NewProfileData = events.NewProfileData;
		}

        /// <summary>
        /// responds to data change events triggered when a control data changes (something done by the user)
        /// sets a flag so a save prompt will appear if the editor closes more down the line.
        /// will do nothing unless something substantial will need to be saved (res, data, etc)
        /// </summary>
        /// <param name="args">Generic data class sent with the event. This is is a generic object, so data can be
        /// sent and received through it. It is the responsibility of the two ends to know what the args object
        /// will contain</param>
		public void DataChangeHandler(Zalvazo.CustomArgs.ControlDataChangeArgs args)
		{
			object data = args.Data;
			// Dirty by default: data that is not a Base node, including null, always marks the
			// document dirty.
			bool bCurDocDirty = true;
			if (m_profile != null)
			{
				Base node = data as Base;
				if (node != null)
				{
					// For a node, UpSaveFlag decides whether the change counts as one that needs
					// saving.
					bCurDocDirty = node.UpSaveFlag(true);
				}
			}

			if (bCurDocDirty)
				m_doc.Dirty ();

			// Fallbacks are refreshed on every change, whether or not the document became dirty.
			SDDataManipulation.UpdateFallbacks(ShiftList);
		}

		public void ShiftStateAddedHandler(Zalvazo.CustomArgs.ShiftStateAddedArgs args)
		{
            // Passing true forces a full re-index even though controls were already indexed.
            UpdateTemplateIndexes(true);
            AddMissingAxisBands(m_curController);
        }
		public void ShiftStateDeletedHandler(Zalvazo.CustomArgs.ShiftStateDeletedArgs args)
		{
			SDDataManipulation.UpdateFallbacks(ShiftList);
		}

		public void CurrentSeedChanged(Zalvazo.CustomArgs.SeedChangedArgs args)
		{
			Zalvazo.DeviceSeeds.Seed seed = args.Seed;

			// Closes any open in-place editor before the controller it edits is replaced.
			NorvaDor.InplaceEditManager.Instance.Close(true);

			// With no root nothing happens; with a null seed only the editor is closed.
			if (m_profile.Root != null)
			{
				if (seed == null)
				{
					return;
				}

				Profile prof = AsProfile (m_profile.Root);
				m_curController = seed.AddTo (prof);

				// Fills in the lists, shifts and bands that indexing and fallbacks read, so it
				// must come before them.
				AddMissingNodes (prof, m_curController);

				// Looks only among the root's direct children, unlike the recursive CommandList
				// property.
				CommandListEditor.Instance.CommandList = m_profile.Root.FindChild (CommandList.StaticTag) as CommandList;

                // False: numbering is skipped if the control list already has indexed controls.
                UpdateTemplateIndexes(false);
				Zalvazo.ViewData.SDDataManipulation.UpdateFallbacks (ShiftList);

                AddMissingAxisBands(m_curController);

				NewProfileData.Broadcast(new Zalvazo.CustomArgs.NewProfileDataArgs(CurrentProfile, CurrentController));
			}
		}

        /// <summary>
        /// Walks the ControlList's top-level NodeControl templates in order and, for each, hands
        /// every shift's control at the same position to AssignIndexesAndTemplates. Numbers run
        /// depth-first over each template's subtree. Example: template A with two children and then
        /// template B gives A 0, its children 1 and 2, and B 3.
        /// </summary>
        private void UpdateTemplateIndexes(bool ShiftAdded)
        {
            ControlList controlList = CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;
            ShiftList shiftList = ShiftList;

            if (controlList == null)
            {
                PR("No control list for this device");
                return;
            }

            // Already indexed and no shift added: keep the existing numbering.
            if (controlList.Controls.Count > 0 && !ShiftAdded)
            {
                PR("UpdateTemplateIndexes: Indexing has already been done");
                return;
            }

            NodeControl prog, child;
            Shift shift;
            int index = 0, next_index = 0;

			// Because of the levels, expecially with application into level 3, and the incremental
			// shifting of these values, remove all NodeControls in each shift's controls...prevents
			// additional nodes in levels that shouldn't have any.
			// NodeControls assigned in other levels isn't an issue since some may share the same index
			if (ShiftAdded)
			{
				// Only shifts are cleared; the shared ControlList.Controls keeps its templates,
				// and the Contains check below skips re-adding them.
				foreach (Base ib in shiftList)
				{
					shift = ib as Shift;
					if (shift != null)
					{
						shift.Controls.Clear ();
					}
				}
			}
			
            for (int j = 0; j < controlList.NChildren; j++)
            {
                prog = controlList.GetChild(j) as NodeControl;

                if (prog != null)
                {
					foreach (Base bShift in shiftList)
					{
						shift = bShift as Shift;

						if (shift != null)
						{
							child = shift.GetChildControl(j);
							next_index = AssignIndexesAndTemplates(controlList, shift, prog, child, index);
						}
					}

					// Each shift starts from the same index, so matching positions share numbers;
					// the next template continues from the value returned for the last shift
					// visited.
					index = next_index;
				}
            }
        }

        /// <summary>
        /// Links Control to its Template, inserts it into the shift's Controls at Index and records
        /// the template in ControlList.Controls once only. It then recurses over the template's
        /// children, paired by position with the control's children, and returns the index after
        /// the subtree. A null Control returns Index unchanged and skips the subtree.
        /// </summary>
        private int AssignIndexesAndTemplates(ControlList ControlList, Shift Shift, NodeControl Template, NodeControl Control, int Index)
        {
            if (Control != null)
            {
                Control.Template = Template;

                Shift.Controls.Insert(Index, Control);

                if (!(ControlList.Controls.Contains(Template)))
                {
					PR ("NodeControl - " + Index + ") 0x" + Template.Hid.ToString ("x") + " : "
						+ Template.Name + " - " + Template.ToString ());

                    Template.Index = Index;
                    ControlList.Controls.Insert(Index, Template);
                }

                Index++;

                if (Template.HasChildren)
                {
                    for (int i = 0; i < Template.NChildren; i++)
                    {
                        NodeControl prog = Template.GetChild(i) as NodeControl;
                        NodeControl child = Control.GetChild(i) as NodeControl;

                        if (prog != null)
                            Index = AssignIndexesAndTemplates(ControlList, Shift, prog, child, Index);
                    }
                }
            }

            return Index;
        }

		/// <summary>
		/// Scans command-line arguments after the program name. The first one that names an
		/// existing file, with an optional case-insensitive "-f" prefix, is used; for example
		/// "-fgame.pr0" becomes "game.pr0". Later arguments are ignored once a file is found.
		/// </summary>
		public void OnLoadForm (object sender, System.EventArgs e)
		{
			string file = null;

			for (int n=1; n < Environment.GetCommandLineArgs().Length; n++)
			{
				String arg = Environment.GetCommandLineArgs()[n];

				if (String.IsNullOrEmpty (file))
				{
					if (arg.StartsWith ("-f", StringComparison.OrdinalIgnoreCase))
						file = arg.Remove (0, 2);
					else
						file = arg;

					// A missing file resets the choice to null so that the next argument is tried.
					if ((file != null) && !File.Exists(file))
						file = null;
				}
			}

			if (!String.IsNullOrEmpty (file) && File.Exists (file))
			{
				m_doc.File.Open (file);
			}
			else
			{
				m_doc.File.New ();
			}

			// Runs whether a file was opened or a new document created, so a seed is always
			// applied afterwards.
			OnNewDoc ();
		}

		#region Printing

		/// <summary>
		/// Needs a current controller, whose Guid selects what is printed; printing happens only if
		/// SetProfileData accepts the data.
		/// </summary>
		public void Print (Control parent)
		{
			SaiPrint.Pr0filePrinter printer = new SaiPrint.Pr0filePrinter ();
			printer.Artist.PageNumberString = Pr0fileEditorForms.Localize.PrintPageNumberString;
			printer.Artist.MouseString = Pr0fileEditorForms.Localize.PrintMouseString;
			printer.Artist.MouseXString = Pr0fileEditorForms.Localize.PrintMouseXString;
			printer.Artist.MouseYString = Pr0fileEditorForms.Localize.PrintMouseYString;
			printer.Artist.DocumentName = Pr0fileEditorForms.Localize.PrintDocumentName;

			if (printer.SetProfileData (m_profile.Root, m_curController.Guid))
				printer.Print (parent);
		}

		/// <summary>
		/// Same setup as Print, but shows a preview instead.
		/// </summary>
		public void PrintPreview (Control parent)
		{
			SaiPrint.Pr0filePrinter printer = new SaiPrint.Pr0filePrinter ();
			printer.Artist.PageNumberString = Pr0fileEditorForms.Localize.PrintPageNumberString;
			printer.Artist.MouseString = Pr0fileEditorForms.Localize.PrintMouseString;
			printer.Artist.MouseXString = Pr0fileEditorForms.Localize.PrintMouseXString;
			printer.Artist.MouseYString = Pr0fileEditorForms.Localize.PrintMouseYString;
			printer.Artist.DocumentName = Pr0fileEditorForms.Localize.PrintDocumentName;

			if (printer.SetProfileData (m_profile.Root, m_curController.Guid))
				printer.PrintPreview (parent);
		}

		#endregion

		#region IDoc
		public IDoc Doc
		{
			get { return m_doc; }
		}

		public IFileDialogSettings FileDialogSettings
		{
			// The class implements IFileDialogSettings itself.
			get { return this; }
		}

		private static string Untitled
		{
			get { return Pr0fileEditorForms.Localize.Untitled; }
		}

		private static string AppName
		{
			get { return Pr0fileEditorForms.Localize.ProfileEditor; }
		}

		/// <summary>
		/// Shows the localized failure message and always returns false.
		/// </summary>
		public bool FileOpenFailed ()
		{
			string message = Pr0fileEditorForms.Localize.FileOpenFailed;
			Zalvazo.MessageBox.RtlAwareMessageBox.MessageBoxOK (message, "");
			return false;
		}

		public bool FileSaveFailed ()
		{
			string message = Pr0fileEditorForms.Localize.FileSaveFailed;
			Zalvazo.MessageBox.RtlAwareMessageBox.MessageBoxOK (message, "");
			return false;
		}

		public void OnClosingDoc ()
		{
		}

		/// <summary>
		/// Installs an empty profile when the root is not a Profile, then applies the current seed.
		/// </summary>
		public void OnNewDoc ()
		{
			Profile profile = AsProfile (m_profile.Root);
			if (profile == null)
			{
				profile = CreateEmptyProfile ();
			}

			CurrentSeedChanged (new Zalvazo.CustomArgs.SeedChangedArgs (Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed));
		}

		/// <summary>
		/// Reorders assignmentListNode's NodeControl children to follow controllistNode. Every
		/// existing NodeControl is detached, then each is reattached in template order by matching
		/// Hid. A template with no match is cloned in with CloneNoSave. Assigned controls whose Hid
		/// matches no template stay detached. It recurses so nested controls follow the same order.
		/// </summary>
		private void EnsureCorrectOrderedCopyOf(Base controllistNode, Base assignmentListNode)
		{
			List<NodeControl> lst = new List<NodeControl>();

			foreach (Base control in assignmentListNode)
			{
				NodeControl nc = control as NodeControl;
				if (nc != null)
				{
					lst.Add(nc);
				}
			}

			// Detaching everything first makes the reattach order follow the templates rather than
			// the old order.
			lst.ForEach(delegate(NodeControl n) { n.Parent = null; });

			foreach (Base nodeHCAdmin in controllistNode)
			{
				NodeControl control = nodeHCAdmin as NodeControl;
				if (control != null)
				{
					// Matches by Hid; if several share one, the first in the old order is taken.
					NodeControl nodeControl = lst.Find(delegate(NodeControl n) { return n.Hid == control.Hid; });
					if (nodeControl == null)
					{
						control.CloneNoSave(assignmentListNode);
						continue;
					}

					nodeControl.Parent = assignmentListNode;
					
					// we must force a save of the name
					nodeControl.Name = null;
					
					EnsureCorrectOrderedCopyOf(control, nodeControl);
				}
			}
		}

		/// <summary>
		/// called by the framework when it is about to save the file, gives the final chance to
		/// make changes before it saves the file.
		/// </summary>
		/// <param name="path">the path where the file is about to be saved</param>
		public void OnSavingDoc (string path)
		{
			// Runs the seed helpers before the name is set, on the same root that is about to be
			// saved.
			Zalvazo.DeviceSeeds.Seeds.Instance.EnsureControllerMarkedAsSave(m_profile.Root);
			Zalvazo.DeviceSeeds.Seeds.Instance.EnsureAssignedSeedCommandsAreSavedToCommandList(m_profile.Root);

			Profile prof = m_profile.Root as Profile;
			// The profile is named after the file, for example "Race.pr0" gives "Race"; an empty
			// path gives "".
			prof.Name = string.IsNullOrEmpty(path) ? "" : Path.GetFileNameWithoutExtension (path);
		}

		public DialogResult PromptWantSaveDirtyDoc ()
		{
			// The message is a format string whose {0} is the file path, or the untitled name if
			// the document has no title.
			string title = m_doc.HasTitle ? m_doc.Path : Untitled;
			string message = Pr0fileEditorForms.Localize.DoUWant2SaveChanges2;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.AppendFormat (message, title);
			return Zalvazo.MessageBox.RtlAwareMessageBox.ShowMessage (sb.ToString(), AppName, MessageBoxButtons.YesNoCancel);
		}
		#endregion

		private static Profile AsProfile (Base root)
		{
			return root as Profile;
		}

		private Profile CreateEmptyProfile ()
		{
			// A new profile is version 3, marked for saving and installed as the root.
			Profile prof = new Profile (null);

			prof.Name = Untitled;
			prof.Version = 3;
			prof.Save = true;

			m_profile.Root = prof;

			return prof;
		}

		/// <summary>
		/// Creates any missing command list, control list, shift list, selection sets and
		/// assignment lists, with new ones given Save false. For each shift it then aligns the
		/// assignments with the templates and adds hat bands and sensitivity nodes. It also keeps a
		/// NotSavedNode under the shift list that holds one extra shift, given the same treatment.
		/// </summary>
		private void AddMissingNodes (Profile profile, Controller controller)
		{
			// Profile's
			CommandList commlist = profile.FindChild (CommandList.StaticTag) as CommandList;
			if (commlist == null)
			{
				commlist = BraveRia.Schema.SD.CommandList.CreateNode (profile);
				commlist.Save = false;
			}

			ControlList cntlist = controller.FindChild (ControlList.StaticTag) as ControlList;
			if (cntlist == null)
			{
				cntlist = BraveRia.Schema.SD.ControlList.CreateNode (controller);
				cntlist.Save = false;
			}

			ShiftList shflist = controller.FindChild (ShiftList.StaticTag) as ShiftList;
			if (shflist == null)
			{
				shflist = BraveRia.Schema.SD.ShiftList.CreateNode (controller);
				shflist.Save = false;
			}

			foreach (Base child in shflist)
			{
				Shift shift = child as Shift;
				if (shift != null)
				{
					SelectionSet shift_selset = shift.FindChild (SelectionSet.StaticTag) as SelectionSet;
					if (shift_selset == null)
					{
						shift_selset = SelectionSet.CreateNode (shift);
						shift_selset.Save = false;
					}

					AssignmentList assignmentlist = shift.FindChild (AssignmentList.StaticTag) as AssignmentList;
					if (assignmentlist == null)
					{
						assignmentlist = AssignmentList.CreateNode (shift);
						assignmentlist.Save = false;
					}
					// Reordering comes first so that the hat and sensitivity steps see controls
					// matching the templates.
					EnsureCorrectOrderedCopyOf (cntlist, assignmentlist);
					AddHatBands (cntlist, assignmentlist);
					AddSensitivityNodes (assignmentlist);
				}
			}
			
			NotSavedNode not_saved_node = shflist.FindChild (NotSavedNode.StaticTag) as NotSavedNode;
			if (not_saved_node == null)
			{
				not_saved_node = new NotSavedNode (shflist);
			}

			Shift not_saved_shift = not_saved_node.FindChild (Shift.StaticTag) as Shift;
			if (not_saved_shift == null)
			{
				not_saved_shift = Shift.CreateNode (not_saved_node);
				not_saved_shift.Guid = Guid.NewGuid ();
				// The extra shift's fallback is its own new Guid.
				not_saved_shift.Fallback = not_saved_shift.Guid;
				not_saved_shift.Save = false;
			}

			SelectionSet ss = not_saved_shift.FindChild (SelectionSet.StaticTag) as SelectionSet;
			if (ss == null)
			{
				ss = SelectionSet.CreateNode (not_saved_shift);
				ss.Save = false;
			}

			AssignmentList al = not_saved_shift.FindChild (AssignmentList.StaticTag) as AssignmentList;
			if (al == null)
			{
				al = BraveRia.Schema.SD.AssignmentList.CreateNode (not_saved_shift);
			}
			EnsureCorrectOrderedCopyOf (cntlist, al);
			AddHatBands (cntlist, al);
			AddSensitivityNodes (al);
		}

		/// <summary>
		/// Only direct ControlAxis children are checked; mouse-X and mouse-Y axes get a MouseX or
		/// MouseY child, created with Save true.
		/// </summary>
		private static void AddSensitivityNodes (AssignmentList assignmentList)
		{
			foreach (Base b in assignmentList)
			{
				ControlAxis ax = b as ControlAxis;
				if (ax != null)
				{
					if (ax.RoleType == PersistRole.EnumRoleType.AXIS_MOUSE_X)
					{
						MouseX mx = ax.FindChild (MouseX.StaticTag) as MouseX;
						if (mx == null)
						{
							mx = MouseX.CreateNode (ax);
							mx.Save = true;
						}
					}
					if (ax.RoleType == PersistRole.EnumRoleType.AXIS_MOUSE_Y)
					{
						MouseY my = ax.FindChild (MouseY.StaticTag) as MouseY;
						if (my == null)
						{
							my = MouseY.CreateNode (ax);
							my.Save = true;
						}
					}
				}
			}
		}
		/// <summary>
		/// For each hat whose Hid matches a template, makes sure its Bands node holds nine notch
		/// bands valued 0 to 8. Existing bands are detached, each new band takes the lowest unused
		/// value, and all are sorted and reattached. Example: values 0 and 3 give two children, so
		/// seven bands are added with values 1, 2, 4, 5, 6, 7 and 8.
		/// </summary>
		private static void AddHatBands (ControlList controllist, AssignmentList assignmantList)
		{
			foreach (Base node in assignmantList)
			{
				ControlHat hat = node as ControlHat;
				if (hat != null)
				{
					uint hid = hat.Hid;
					ControlHat hatTmpl = ControlProgrammable.FindProgrammableControl (hid, controllist) as ControlHat;

					if (hatTmpl != null)
					{
						Bands notch_bands = hat.FindChild (Bands.StaticTag) as Bands;
						if (notch_bands == null)
						{
							notch_bands = Bands.CreateNode (hat);
							notch_bands.Save = false;
						}

						if (notch_bands.NChildren < 9)
						{
							const uint notchCount = 9;
							List<Band> movelist = new List<Band>();

							// Only Band children are moved; the loop bound still uses NChildren,
							// which counts every child.
							notch_bands.ForEach (delegate (Base b) { Band t = b as Band; if (t != null) movelist.Add (t); });
							movelist.ForEach (delegate (Band b) { b.Parent = null; });

							for (uint j=(uint)notch_bands.NChildren; j < notchCount; j++)
							{
								Band t = Band.CreateNode (null);
								t.Save = false;
								// Starts at 9; if all values 0 to 8 are taken, the band keeps 9
								// and is not added to movelist.
								t.Value = notchCount;

								for (uint i=0; i < notchCount; i++)
								{
									if (movelist.Find (delegate (Band b) { return b.Value == i; }) == null)
									{
										// no node found, use it
										t.Value = i;
										movelist.Add (t);
										break;
									}
								}
								
								t.CommandNode = null;
							}
							// The uint difference wraps, and the int cast turns it back to a
							// negative, for example 2 - 5 gives -3.
							movelist.Sort ((lhs, rhs) => (int)(lhs.Value - rhs.Value));
							movelist.ForEach (delegate (Band b) { b.Parent = notch_bands; });
						}
					}
				}
			}
		}

		/// <summary>
		/// Scans each shift's Controls, the list filled by indexing, so it must run after
		/// UpdateTemplateIndexes. Every regular axis gets a Bands node marked for saving, and an
		/// empty one gets a single band of value 100.
		/// </summary>
		private static void AddMissingAxisBands(Controller controller)
		{
			ShiftList shftList = controller.FindChild(ShiftList.StaticTag) as ShiftList;
			if (shftList != null)
			{
				foreach (Base b in shftList)
				{
					Shift shift = b as Shift;
					if (shift != null)
					{
						foreach (Base b2 in shift.Controls)
						{
							ControlAxis axis = b2 as ControlAxis;
							if (axis != null && axis.RoleType == PersistRole.EnumRoleType.AXIS_REGULAR)
							{
								Bands specBands = axis.FindChild(Bands.StaticTag) as Bands;
								if (specBands == null)
								{
									specBands = Bands.CreateNode(axis);
								}
								specBands.Save = true;
								if (!specBands.HasChildren)
								{
									const uint hundred = 100;
									Band t = Band.CreateNode(specBands);
									t.Value = hundred;
									t.Save = true;
								}
							}
						}
					}
				}
			}
		}

		#region IFileDialogSettings Members

		public void BeforeShowFileOpenDialog(OpenFileDialog ofd)
		{
			// Falls back to the document path when no folder has been remembered.
			ofd.InitialDirectory = string.IsNullOrEmpty(m_lastFolder) ?
				m_doc.Path :
				m_lastFolder;
			ofd.Filter = ExtensionFilters;
		}

		public void AfterShowFileOpenDialog(OpenFileDialog ofd)
		{
			m_lastFolder = Path.GetDirectoryName(ofd.FileName);
		}

		public void BeforeShowFileSaveDialog(SaveFileDialog sfd)
		{
			bool untitled = !m_doc.HasTitle;
			// Suggests the current path, or the untitled name when there is none.
			sfd.FileName = untitled ? Untitled : m_doc.Path;
			sfd.InitialDirectory = string.IsNullOrEmpty(m_lastFolder) ?
				m_doc.Path :
				m_lastFolder;
			sfd.DefaultExt = ".pr0";
			sfd.Filter = ExtensionFilters;

			// if the files extension isn't '.pr0' then choose the next filter index
			if (!untitled)
			{
				string ext = Path.GetExtension(m_doc.Path);
				if (ext != sfd.DefaultExt)
				{
					// FilterIndex is 1-based, so 2 is the All Files entry; the comparison is
					// case-sensitive, so ".PR0" also selects it.
					sfd.FilterIndex = 2;
				}
			}
		}

        public void AfterShowFileSaveDialog(SaveFileDialog sfd)
        {
            m_lastFolder = Path.GetDirectoryName(sfd.FileName);
        }

        /// <summary>
        /// Builds "Profiles|*.pr0|All Files|*.*", using the English names only when the localized
        /// strings are empty.
        /// </summary>
        private static string ExtensionFilters
        {
			get
			{
				StringBuilder ret = new StringBuilder ();

				string localProfiles = Pr0fileEditorForms.Localize.Profiles;
				string localAllFiles = Pr0fileEditorForms.Localize.AllFiles;

				// localization strings, fallback strings
				ret.AppendFormat ("{0}|*.pr0|{1}|*.*",
					string.IsNullOrEmpty (localProfiles) ? "Profiles" : localProfiles,
					string.IsNullOrEmpty (localAllFiles) ? "All Files" : localAllFiles);
				return ret.ToString ();
			}
        }

		#endregion

		private void PR (string msg)
		{
			// Prefixes each debug line with the class name.
			zalvazoDebug.WriteLine ("ProfileDoc: " + msg);
		}
	}
}
