using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;

using BraveRia;
using BraveRia.Schema.SD;
using Zalvazo.DeviceSeeds;

namespace SaiPrint
{
	/// <summary>
	/// Prints one controller of a profile: its shifts and, in each shift, every control with the
	/// commands or the mouse role assigned to it.
	/// </summary>
	public class Pr0filePrinter
	{
		private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

		private readonly Pr0fileArtist m_artist = new Pr0fileArtist();
		private readonly List<CommandList> m_commandLists = new List<CommandList>();
		private Base m_root;
		private Controller m_controller;

		public Pr0fileArtist Artist
		{
			get { return m_artist; }
		}

		/// <summary>
		/// Chooses what to print; false when the root holds no controller with this Guid.
		/// </summary>
		public bool SetProfileData(Base root, Guid controllerGuid)
		{
			Controllers controllers = root == null ? null : root.FindChild(Controllers.StaticTag) as Controllers;
			m_controller = controllers == null ? null : controllers.FindController(controllerGuid);
			if (m_controller == null)
				return false;

			m_root = root;

			// Command names come from the profile's commands, then from the device's built-in
			// commands, which join the profile's only when it is saved.
			m_commandLists.Clear();
			CommandList commands = root.FindChild(CommandList.StaticTag) as CommandList;
			if (commands != null)
				m_commandLists.Add(commands);
			foreach (Seed seed in Seeds.Instance)
			{
				if (seed.Guid == controllerGuid && seed.CommandList != null)
					m_commandLists.Add(seed.CommandList);
			}
			return true;
		}

		public void Print(Control parent)
		{
			using (PrintDocument document = CreateDocument())
			using (PrintDialog dialog = new PrintDialog())
			{
				dialog.Document = document;
				dialog.UseEXDialog = true;
				if (dialog.ShowDialog(parent) == DialogResult.OK)
					document.Print();
			}
		}

		public void PrintPreview(Control parent)
		{
			using (PrintDocument document = CreateDocument())
			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
				dialog.Document = document;
				dialog.Text = document.DocumentName;
				dialog.ShowDialog(parent);
			}
		}

		private PrintDocument CreateDocument()
		{
			PrintDocument document = new PrintDocument();
			if (!string.IsNullOrEmpty(m_artist.DocumentName))
				document.DocumentName = m_artist.DocumentName;
			document.BeginPrint += new PrintEventHandler(OnBeginPrint);
			document.PrintPage += new PrintPageEventHandler(OnPrintPage);
			document.EndPrint += new PrintEventHandler(OnEndPrint);
			return document;
		}

		private void OnBeginPrint(object sender, PrintEventArgs e)
		{
			// The lines are written for every run, since a preview prints the document again.
			WriteLines();
			m_artist.BeginPrint();
		}

		private void OnPrintPage(object sender, PrintPageEventArgs e)
		{
			// Mono draws text on a printer page in points instead of hundredths of an inch, which
			// pushes it off the paper; scaled back it lands where it is measured.
			PrintController controller = ((PrintDocument)sender).PrintController;
			if (IsMono && controller != null && !controller.IsPreview)
				e.Graphics.ScaleTransform(72f / 100f, 72f / 100f);

			e.HasMorePages = m_artist.DrawPage(e.Graphics, e.MarginBounds);
		}

		private void OnEndPrint(object sender, PrintEventArgs e)
		{
			m_artist.EndPrint();
		}

		private void WriteLines()
		{
			m_artist.ClearLines();
			if (m_controller == null)
				return;

			Profile profile = m_root as Profile;
			if (profile != null && !string.IsNullOrEmpty(profile.Name))
				m_artist.AddLine(0, profile.Name, null, true);
			m_artist.AddLine(0, m_controller.ToString(), null, true);

			ControlList templates = m_controller.FindChild(ControlList.StaticTag) as ControlList;
			ShiftList shifts = m_controller.FindChild(ShiftList.StaticTag) as ShiftList;
			if (shifts == null)
				return;

			foreach (Base b in shifts)
			{
				Shift shift = b as Shift;
				if (shift == null)
					continue;

				m_artist.AddLine(0, string.Empty, null, false);
				m_artist.AddLine(0, string.IsNullOrEmpty(shift.Name) ? Pr0fileEditorForms.Localize.ShiftstateUnnamed : shift.Name, null, true);

				Base assignments = shift.FindChild(AssignmentList.StaticTag);
				if (assignments != null)
					WriteControls(assignments, shift, templates, 1);
			}
		}

		/// <summary>
		/// One line per control, children (a slider's or a ministick's parts) indented below it.
		/// </summary>
		private void WriteControls(Base parent, Shift shift, ControlList templates, int indent)
		{
			foreach (Base b in parent)
			{
				NodeControl control = b as NodeControl;
				if (control == null)
					continue;

				string name = control.Name;
				if (string.IsNullOrEmpty(name) && templates != null)
				{
					NodeControl template = NodeControl.FindControl(control.Hid, templates);
					if (template != null)
						name = template.Name;
				}

				ControlProgrammable programmable = control as ControlProgrammable;
				m_artist.AddLine(indent, name, programmable == null ? null : Assignment(programmable, shift), false);

				WriteControls(control, shift, templates, indent + 1);
			}
		}

		private string Assignment(ControlProgrammable control, Shift shift)
		{
			List<string> names = new List<string>();
			switch (control.RoleType)
			{
				case PersistRole.EnumRoleType.Bands:
					Base bands = control.FindChild(Bands.StaticTag);
					if (bands != null)
					{
						foreach (Base b in bands)
						{
							Band band = b as Band;
							if (band != null)
								AddCommandName(names, band.Command);
						}
					}
					break;
				case PersistRole.EnumRoleType.Directional:
					Directional directional = control.FindChild(Directional.StaticTag) as Directional;
					if (directional != null)
					{
						AddCommandName(names, directional.Up);
						AddCommandName(names, directional.Down);
					}
					break;
				case PersistRole.EnumRoleType.Mouse:
					return m_artist.MouseXString;
				case PersistRole.EnumRoleType.Mouse2:
					return m_artist.MouseYString;
				case PersistRole.EnumRoleType.MOUSE_HAT:
					return m_artist.MouseString;
				case PersistRole.EnumRoleType.Unprogrammed:
					return Pr0fileEditorForms.Localize.Unprogrammed;
				case PersistRole.EnumRoleType.NoRole:
					return shift.GotFallback ? Pr0fileEditorForms.Localize.Fallback : string.Empty;
			}
			return string.Join(", ", names.ToArray());
		}

		private void AddCommandName(List<string> names, Guid command)
		{
			if (command == Guid.Empty)
				return;

			foreach (CommandList list in m_commandLists)
			{
				Command found = list.GetCommand(command);
				if (found != null)
				{
					names.Add(found.Name);
					return;
				}
			}
		}
	}
}
