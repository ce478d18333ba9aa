using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

namespace ProfileEditor
{
	/// <summary>
	/// Restores a window's size, location and state from HKEY_CURRENT_USER\registryKey when it
	/// is built, and writes them back on Save. Missing values fall back to the defaults given,
	/// and a restored window that would be off every screen is moved onto the primary one.
	/// </summary>
	public class WindowRestore
	{
		private const string ValueLeft = "WindowLeft";
		private const string ValueTop = "WindowTop";
		private const string ValueWidth = "WindowWidth";
		private const string ValueHeight = "WindowHeight";
		private const string ValueState = "WindowState";

		private readonly string m_registryKey;
		private readonly Form m_form;

		// The bounds of the window while it is neither maximized nor minimized, which are the
		// ones saved.
		private Rectangle m_normalBounds;

		public WindowRestore(string registryKey, Form form, Size defaultSize, Point location, FormWindowState state)
		{
			m_registryKey = registryKey;
			m_form = form;

			Rectangle bounds = new Rectangle(location, defaultSize);
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
				{
					if (key != null)
					{
						bounds = new Rectangle(
							ReadInt(key, ValueLeft, location.X),
							ReadInt(key, ValueTop, location.Y),
							ReadInt(key, ValueWidth, defaultSize.Width),
							ReadInt(key, ValueHeight, defaultSize.Height));
						state = (FormWindowState)ReadInt(key, ValueState, (int)state);
					}
				}
			}
			catch (Exception)
			{
				// An unreadable key leaves the defaults in place.
			}

			m_normalBounds = KeepOnScreen(bounds, defaultSize);

			form.StartPosition = FormStartPosition.Manual;
			form.WindowState = FormWindowState.Normal;
			form.Bounds = m_normalBounds;
			// A window is never restored minimized.
			form.WindowState = state == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;

			form.Move += new EventHandler(OnFormBoundsChanged);
			form.Resize += new EventHandler(OnFormBoundsChanged);
		}

		public void Save()
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_registryKey))
				{
					key.SetValue(ValueLeft, m_normalBounds.X, RegistryValueKind.DWord);
					key.SetValue(ValueTop, m_normalBounds.Y, RegistryValueKind.DWord);
					key.SetValue(ValueWidth, m_normalBounds.Width, RegistryValueKind.DWord);
					key.SetValue(ValueHeight, m_normalBounds.Height, RegistryValueKind.DWord);
					FormWindowState state = m_form.WindowState == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;
					key.SetValue(ValueState, (int)state, RegistryValueKind.DWord);
				}
			}
			catch (Exception)
			{
				// Not being able to remember the placement must not stop the window closing.
			}
		}

		private void OnFormBoundsChanged(object sender, EventArgs e)
		{
			if (m_form.WindowState == FormWindowState.Normal)
				m_normalBounds = m_form.Bounds;
		}

		private static int ReadInt(RegistryKey key, string name, int fallback)
		{
			object value = key.GetValue(name);
			return value is int ? (int)value : fallback;
		}

		/// <summary>
		/// Keeps the window no larger than the working area of the screen it is on, and moves it
		/// onto the primary screen when its title bar would be on no screen at all.
		/// </summary>
		private static Rectangle KeepOnScreen(Rectangle bounds, Size defaultSize)
		{
			if (bounds.Width <= 0 || bounds.Height <= 0)
				bounds.Size = defaultSize;

			Rectangle titleBar = new Rectangle(bounds.X, bounds.Y, bounds.Width, SystemInformation.CaptionHeight);
			Rectangle area = Rectangle.Empty;
			foreach (Screen screen in Screen.AllScreens)
			{
				if (screen.WorkingArea.IntersectsWith(titleBar))
				{
					area = screen.WorkingArea;
					break;
				}
			}

			bool onScreen = !area.IsEmpty;
			if (!onScreen)
				area = Screen.PrimaryScreen.WorkingArea;

			bounds.Width = Math.Min(bounds.Width, area.Width);
			bounds.Height = Math.Min(bounds.Height, area.Height);
			if (!onScreen)
			{
				bounds.X = area.X + (area.Width - bounds.Width) / 2;
				bounds.Y = area.Y + (area.Height - bounds.Height) / 2;
			}
			return bounds;
		}
	}
}
