/*
 * Draws a device picture on a WinForms control and lights regions of it as hid control values
 * change or as the mouse moves over them, with a command grid and a shift-state combo to its
 * right. Initialize reads the config stream through a schema reader, loads the static and active
 * bitmaps, and builds one ActiveHighlight per ActiveGraphics node, keeping grouped controls in a
 * separate list. InitEvents then stores the profile events object and subscribes, InitData hands
 * the profile and controller to the grid, and Close unregisters through the stored object, so
 * InitEvents must come before Close. Value, hover and mouse handlers change each highlight's Value
 * and invalidate its rectangle on BmpPanel, and View_Paint redraws those areas from the two
 * bitmaps. View_SizeChanged lays out the picture, combo and grid.
 */
namespace BmpView
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.IO;

	using Zalvazo.Exceptions;
	using Zalvazo.Hid;
	using Zalvazo.ViewData;

	using BraveRia;
	using BraveRia.Schema;
	using BraveRia.Schema.SD;

	using Zalvazo.OutputWindow;
	using Zalvazo.Interfaces;
	using Pr0fileEditorForms;
    using Zalvazo.CustomArgs;
	using TorvavoProfileCommon;

    /// <summary>
    /// Shows the device picture with a highlight for each control, plus a command grid and a
    /// shift-state combo. Highlights are drawn from bActivePicture over bStaticPicture, and the grid
    /// takes the width left over to the right of the picture.
    /// </summary>
    internal class View : ViewBase, IDeviceView, IProfileView
	{
		/// <summary>
		/// One lit region of the picture for a hid id: UpdatePosition is where it is drawn on
		/// BmpPanel, FromPosition is the source rectangle in bActivePicture, and Value against
		/// Default and Deadzone decides whether it is drawn lit.
		/// </summary>
		class ActiveHighlight
		{
			public string Type;
			public uint Hid;
			public Rectangle UpdatePosition;
			public Rectangle FromPosition;
			public int Value;
			public uint Default;
			public uint Deadzone;

			public bool Active
			{
				// Lit only when Value falls outside the band Default ± Deadzone, ends included;
				// e.g. Default 128 and Deadzone 10 give an unlit band of 118..138, so 139 is lit.
				// With Default and Deadzone both 0, only a Value of 0 is unlit.
				get
				{
					bool b_ActiveState     = true;
					int  i_DefaultMaxValue = (int)(Default + Deadzone);
					int  i_DefaultMinValue = (int)(Default - Deadzone);

					//check if is between default global values 
					if(Value <= i_DefaultMaxValue && Value >= i_DefaultMinValue)
					{
						b_ActiveState = false;
					}

					return b_ActiveState;
				}
				// Writing true puts Value one past the top of the band and writing false puts it
				// back on Default, so the getter reads back what was written; e.g. Default 0 and
				// Deadzone 0 give Value 1 or 0.
				set
				{
					if(value == true)
					{
						Value = (int)(Default + Deadzone) + 1;
					}
					else
					{
						Value = (int)(Default); 
					}
				}
			}
		}

		#region Private vars

		/// <summary>
		/// Sink for PR, which prefixes each line with the view name.
		/// </summary>
		private DebugOutput zalvazoDebug = new DebugOutput ();
		/// <summary>
		/// Name of the stream asked for from the resources in Initialize.
		/// </summary>
		private const string ConfigFilename = "BmpView.vue";

		private string sName = "Product View";
		private Icon   iNewIcon = null;
        private Bitmap bStaticPicture = null;
        private Bitmap bActivePicture = null;

		/// <summary>
		/// Regular highlights: driven by value changes, grid hover and the mouse, and painted both
		/// lit and unlit.
		/// </summary>
		private List <ActiveHighlight> lActiveHighlight            = new List <ActiveHighlight>();
		/// <summary>
		/// Grouped-control highlights: lit only by a mouse press over overlapping regular
		/// highlights, and painted only while lit.
		/// </summary>
		private List <ActiveHighlight> lActiveHighlightGroupedControls = new List <ActiveHighlight>();
		private BraveRia.Schema.SD.Controller              cController                = null;
		private ControlList             clControlList              = null;
		private IProfileEvents          ipProfileEvents            = null;
        /// <summary>
        /// Highlight lit by the mouse and held until View_MouseUp clears it; while it is set,
        /// MouseMove leaves it lit as long as the pointer stays on its opaque pixels.
        /// </summary>
        private ActiveHighlight         ahMouseButtonPressedOn     = null;
		/// <summary>
		/// Grid cell the pointer was last over; its highlights are turned off when the pointer
		/// enters another cell, leaves the grid or moves over the picture.
		/// </summary>
		private ICell					cLastMouseCell             = null;

		// for the grid
		private DataView CellDataControl = null;

		// for Selection Change highlight
		private uint iNewControlSelected = 0;

        /// <summary>
        /// The combo is shown only when there are two or more shifts; with one shift the grid takes
        /// the full height.
        /// </summary>
        private bool showingShiftList
        {
            get
            {
                bool ShowingShiftList = false;

                if ((cbShiftList != null) && (cbShiftList.Items.Count > 1))
                {
                    ShowingShiftList = true;
                }

                return ShowingShiftList;
            }
        }
		#endregion
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Hosts the DataView grid to the right of the picture.
        /// </summary>
        private DoubleBufferedPanel CellGrid;
        private System.Windows.Forms.ComboBox cbShiftList;
        private DoubleBufferedPanel BmpPanel;

		
		#region Initialization
		public View() : base()
		{			
			// InitializeComponent must run first, because it creates BmpPanel and the combo that
			// the lines below use.
			this.InitializeComponent();

			this.sName = ( Localize.BmpView == null ? "Product View" : Localize.BmpView );
			PR (this.ViewName + " created");
            Dock = DockStyle.Fill;

            // Hovering over the picture runs the press logic with no button, so regions light up
            // under the pointer.
            BmpPanel.MouseMove += new MouseEventHandler(BmpPanel_MouseMove);
            // Force keyboard input even when not visible
            VisibleChanged += new EventHandler(View_VisibleChanged);
		}

        /// <summary>
        /// Gives the grid keyboard focus when the pointer enters the grid or the picture; relies on
        /// CellDataControl, which Initialize creates.
        /// </summary>
        void View_MouseEnter(object sender, EventArgs e)
        {
            CellDataControl.Focus();
        }

		/// <summary>
		/// Any failure in here is logged, the view is hidden, and the error is rethrown as
		/// ViewFailedException, with a message that depends on the caught exception type.
		/// </summary>
		public void Initialize (IGetStreamData resources)
		{
			Text = ViewName;
			//load the data
			try
			{
				//create the reader
				GenericSchemaReader smReader = new GenericSchemaReader (BmpViewSchema.Instance);
				//get the data
				Stream sCfg = resources.OpenStream (View.ConfigFilename);
				// A missing stream is turned into the "not found" message by the first catch
				// below.
				if (sCfg == null) throw new ViewConfigFileNotFoundException ("Unable to get config stream from the controller dll");
				//read data into the 'pager'
				if (smReader.Open (sCfg))
				{
					PR ("Opened: "+View.ConfigFilename);
				}
				else
				{
					throw new ViewConfigFileNotFoundException ("Unable to read data from "+View.ConfigFilename);
				}

				// prepare view background pictures
				string sStaticImgFile = (smReader.Root.FindChildRecursive (StaticImage.StaticTag) as StaticImage).value;
				// If a tag is absent, the as-cast gives null and reading value throws
				// NullReferenceException, which the catch below reports as a config file with
				// errors.
				string sActiveImgFile = (smReader.Root.FindChildRecursive (ActiveImage.StaticTag) as ActiveImage).value;

				// Pictures load only when both names are non-empty; otherwise bActivePicture stays
				// null and the next step throws NullReferenceException.
				if (!string.IsNullOrEmpty (sStaticImgFile) && !string.IsNullOrEmpty (sActiveImgFile))
				{
					Stream sStaticImg = resources.OpenStream (sStaticImgFile);
					Stream sActiveImg = resources.OpenStream (sActiveImgFile);
				
					this.initPictures (sStaticImg, sActiveImg);
				}

				// set active control background to transparet color, from the top left corner;
				Color cTransparent = bActivePicture.GetPixel (0,0);
				// The top-left pixel's colour is taken as the active image's background and made
				// transparent, so only highlight shapes cover the static picture;
				// ActiveHighlightHit compares against the same pixel to ignore clicks on
				// background.
				bActivePicture.MakeTransparent (cTransparent);

				//prepare change view buttons
				ChangeView	chgView     = smReader.Root.FindChildRecursive (ChangeView.StaticTag)    as ChangeView;

				uint        iHid        = 0;
				string      sHidType    = null;

				// These are not reset per child: a button or grouped control read after an axis
				// keeps that axis's default and dead zone.
				UInt32		i_Default = 0;
				UInt32		ui_DeadZone = 0;

				//add a new active highlights
				foreach (BraveRia.Base child in smReader.Root.FindChildRecursive (BmpView.Controls.StaticTag))
				{					
					// Each child is tested against the three node types; iHid and sHidType keep
					// their previous values when a child matches none of them.
					HidButton hidButton = child as HidButton;
					HidAxis   hidAxis   = child as HidAxis;
					HidGroupedControl grpControl = child as HidGroupedControl;

					if(hidButton != null) 
					{ 
						iHid = hidButton.Hid;
						sHidType = HidButton.StaticTag;
					}

					if(hidAxis != null)
					{
						iHid     = hidAxis.Hid; 
						sHidType = HidAxis.StaticTag;
						i_Default = hidAxis.Default;
						ui_DeadZone = hidAxis.DeadZone;
					}

					if(grpControl != null) 
					{ 
						iHid = grpControl.Hid;
						sHidType = HidGroupedControl.StaticTag;
					}
                    
					// Every ActiveGraphics child gives its own highlight, so one control can own
					// several regions, all with the same hid.
					foreach (BraveRia.Base children in child)
					{
						if (children.Tag == ActiveGraphics.StaticTag)
						{ 
							ActiveHighlight a = new ActiveHighlight();

							a.Hid     = iHid;
							a.Type    = sHidType;
							a.Default = i_Default;
							// Value starts on Default, so each highlight begins unlit.
							a.Value   = (int)i_Default;
							a.Deadzone = ui_DeadZone;

							ActivePos     aPos     = children.FindChild (ActivePos.StaticTag    ) as ActivePos;
							ActiveSize	  aSize    = children.FindChild (ActiveSize.StaticTag   ) as ActiveSize;
							ActiveFromPos aFromPos = children.FindChild (ActiveFromPos.StaticTag) as ActiveFromPos;

							// Without an ActiveSize both rectangles stay Rectangle.Empty, so the
							// highlight never intersects a paint area or contains a point.
							if (aSize != null)
							{
								if (aPos != null)
								{
									a.UpdatePosition = new Rectangle (aPos.PosX, aPos.PosY, aSize.Width, aSize.Height);
								}

								if (aFromPos != null)
								{
									a.FromPosition = new Rectangle (aFromPos.PosX, aFromPos.PosY, aSize.Width, aSize.Height);
								}
								else
								{
									// With no separate source position, the active image is read
									// at the same coordinates it is drawn at.
									a.FromPosition = a.UpdatePosition;
								}
							}

							// Grouped-control highlights are kept apart because View_MouseDown
							// only tests them after several regular highlights are hit at once.
							if(a.Type == HidGroupedControl.StaticTag)
							{
								lActiveHighlightGroupedControls.Add (a);
							}
							else
							{
								lActiveHighlight.Add (a);
							}
						}
					}
				}

				//assign cell data grid
				CellDataControl = new DataView ();

				// set up mouse event handlers
				//  this allows us to determine when a mouse enters a cell
				CellDataControl.MouseEnterCell += new EventHandler<MouseCellEventArgs>( CellDataControl_MouseEnterCell );
				CellDataControl.MouseLeaveCell += new EventHandler<MouseCellEventArgs>( CellDataControl_MouseLeaveCell );

                CellDataControl.MouseEnter +=new EventHandler(View_MouseEnter);
                BmpPanel.MouseEnter += new EventHandler(View_MouseEnter);

				// The grid gets the width left beside the picture; e.g. a 760-pixel control with a
				// 579-pixel picture leaves 181, less the 21-pixel combo in height when it is
				// visible.
				CellGrid.Size = new Size( Size.Width - bStaticPicture.Size.Width , Size.Height - (cbShiftList.Visible ? cbShiftList.Height : 0 ));                
				CellDataControl.ResizeTo(CellGrid.Size);
				CellGrid.Controls.Add(CellDataControl);

                // Width
                BmpPanel.Width = bStaticPicture.Width; 
                // Height
                BmpPanel.Height = ClientRectangle.Height;

				// Change-view buttons are optional and are placed on the picture panel.
				if (chgView != null)
				{
                    AddChangeViewButtons(chgView, resources, BmpPanel);
				}

				// Runs the layout once by hand, because SizeChanged may already have fired before
				// bStaticPicture existed and returned early.
				this.View_SizeChanged(this, new EventArgs());
			}
			catch (ViewConfigFileNotFoundException e)
			{
				// The catches run from specific to general, so each exception type gets its own
				// message and the last one covers everything else.
				PR (e.Message);
				Hide();
				string m = "The config file for this device was not found. " + e.Message;
				throw new ViewFailedException (m);
			}
			catch (NullReferenceException e)
			{
				PR (e.Message);
				Hide();
				string m = "The config file for this device has errors. " + e.Message;
				throw new ViewFailedException (m);
			}
			catch (System.IO.FileNotFoundException e)
			{
				PR (e.Message);
				Hide();
				string m = "No config file found for this device. " + e.Message;
				throw new ViewFailedException (m);
			}
			catch (Exception e)
			{
				PR (e.Message);
				Hide();
				string m = "The view for this device could not be set up. " + e.Message;
				throw new ViewFailedException (m);
			}
		}

		public void InitEvents (IProfileEvents events)
		{
			// Kept so that Close, the mouse handlers, the combo and the change-view buttons can
			// broadcast and unregister.
			ipProfileEvents = events;
			
			//plug me into the data change events
            events.ControlValueChanged      .Register(ControlValueChanged);
            events.NewProfileData           .Register(NewProfileData);
			events.ShiftStateSelectionChange.Register(ShiftstateSelectionChange);
			//setup event notifications
			events.ControlSelectionChange    .Register(ControlSelectionChange);
			events.ControlDataChange         .Register(ControlDataChanged);
			events.ShiftStateDeleted         .Register(ShiftStateDeleted);
			events.ShiftStateAdded           .Register(ShiftStateAdded);
            events.EditorLostFocus           .Register(EditorLostFocus);

			// The grid is passed the events only if Initialize has already created it.
			if (CellDataControl != null)
			{
				CellDataControl.InitEvents (events);
			}
		}

		/// <summary>
		/// Unregisters every handler InitEvents registered, through the object it stored, so
		/// InitEvents must run first.
		/// </summary>
		public void Close ()
		{
			//unplug me into the global events
	        ipProfileEvents.ControlValueChanged      .Unregister(ControlValueChanged);
            ipProfileEvents.NewProfileData           .Unregister(NewProfileData);
	        ipProfileEvents.ShiftStateSelectionChange.Unregister(ShiftstateSelectionChange);
			ipProfileEvents.ControlSelectionChange   .Unregister(ControlSelectionChange);
			ipProfileEvents.ControlDataChange        .Unregister(ControlDataChanged);
			ipProfileEvents.ShiftStateDeleted        .Unregister(ShiftStateDeleted);
			ipProfileEvents.ShiftStateAdded          .Unregister(ShiftStateAdded);
            ipProfileEvents.EditorLostFocus          .Unregister(EditorLostFocus);
			PR (ViewName+": Closed");
		}

		/// <summary>
		/// The grid gets the data first, then NewProfileData fills the shift combo and sets the
		/// grid's displayed shift.
		/// </summary>
		public void InitData (Profile profile, BraveRia.Schema.SD.Controller controller)
		{
			//prepare default data
			CellDataControl.InitData (profile, controller);
			NewProfileData (new NewProfileDataArgs (profile, controller));
			clControlList = controller.FindChildRecursive (ControlList.StaticTag) as ControlList;
		}

		public string ViewName
		{
			get
			{
				return this.sName;
			}
			set
			{
				// Logs the old and new names before the change.
				this.PR ("<"+this.sName+"> now known as <"+value+">");
				this.sName = value;
			}
		}

		public Icon ViewIcon
		{
			get
			{
				// Without an assigned icon, each read loads a new Icon from the embedded resource.
				if (this.iNewIcon != null)
				{
					return this.iNewIcon;
				}
				else
				{
					Assembly myAssembly = Assembly.GetExecutingAssembly();
					return new Icon (myAssembly.GetManifestResourceStream ("BmpView.BmpView.ico"));
				}
			}
			set
			{
				this.iNewIcon = value;
			}
		}

		#endregion

		#region Display Stuffs
        
		/// <summary>
		/// The control's client size is set to the static picture's size; a null stream leaves its
		/// bitmap null.
		/// </summary>
		private void initPictures (Stream sStaticImg, Stream sActiveImg)
		{
			if (sStaticImg != null)
			{
				bStaticPicture = new Bitmap (sStaticImg);
				// have to set size on creation
				this.ClientSize = new Size (bStaticPicture.Size.Width , bStaticPicture.Size.Height);
			}

			if (sActiveImg != null)
			{
				bActivePicture = new Bitmap (sActiveImg);
			}
		}

		/// <summary>
		/// Turns each ViewButton child with an id, a default image and a pos into a
		/// ChangeViewButton on the given panel; a button missing any of these is logged and
		/// skipped. The over and pressed images are optional.
		/// </summary>
		private void AddChangeViewButtons (ChangeView changeViewNode, IGetStreamData resources, Panel addToPanel)
		{
			foreach (BraveRia.Base ViewNode in changeViewNode)
			{
				//add the following buttons all 3 states
				if (ViewNode is ViewButton)
				{
					Id		id			= null;
					Anchor	anchor			= null;
					Default	buttonDefault	= null;
					Over	buttonOver		= null;
					Pressed	buttonPressed	= null;
					ActivePos	pos			= null;

					foreach (BraveRia.Base child in ViewNode) 
					{
						// Children are matched by tag text; unknown tags are ignored and a
						// repeated tag overwrites the earlier one.
						switch (child.Tag)
						{
							case "id"		: id			= child as Id;			
								break;
							case "pos"			: pos			= child as ActivePos;		
								break;
							case "default"	: buttonDefault	= child as Default;		
								break;
							case "over"		: buttonOver	= child as Over;		
								break;
							case "pressed"	: buttonPressed	= child as Pressed;		
								break;
							case "anchor"	: anchor		= child as Anchor;		
								break;
						}
					}

					if ( id==null || buttonDefault==null || pos==null )
					{
						PR("Change view button creation failed: ");
						if (id==null)            PR("id is not set\n");
						if (buttonDefault==null) PR("default is not set\n");
						if (pos==null)    PR("pos is not set\n");
					}
					else
					{
						ChangeViewButton btnChg = new ChangeViewButton ();

						// The id string is what changeView_Click later broadcasts as the view to
						// switch to.
						btnChg.Tag           = id.value;
						btnChg.imageDefault  = new Bitmap (resources.OpenStream (buttonDefault.value));
						
						if (buttonOver != null)
						{
							btnChg.imageOver    = new Bitmap (resources.OpenStream (buttonOver   .value));
						}

						if (buttonPressed != null)
						{
							btnChg.imagePressed = new Bitmap (resources.OpenStream (buttonPressed.value));
						}

						AnchorStyles anchorStyles = AnchorStyles.None;
						if (anchor != null && anchor.value != null)
						{
							// Anchor names are split on commas and matched without case but
							// without trimming, so "Left,Bottom" gives Left|Bottom while " bottom"
							// matches nothing; no usable names leave AnchorStyles.None.
							string[] anchors = anchor.value.Split (new char[]{','});

							foreach (string anchorValue in anchors)
							{
								switch (anchorValue.ToLower ())
								{
									case "left":   anchorStyles |= AnchorStyles.Left;
										break;
									case "right":  anchorStyles |= AnchorStyles.Right;
										break;
									case "top":    anchorStyles |= AnchorStyles.Top;
										break;
									case "bottom": anchorStyles |= AnchorStyles.Bottom;
										break;
								}
							}
						}

						btnChg.Anchor   = anchorStyles;
                        btnChg.Location = new Point(pos.PosX, pos.PosY);
						btnChg.Click   += changeView_Click;

						addToPanel.Controls.Add (btnChg);
					}
				}
			}
		}
		#endregion	
        
		#region Events
        /// <summary>
        /// Takes the controller from the new profile data, refreshes the control list, and rebuilds
        /// the shift combo before selecting its first entry.
        /// </summary>
        public void NewProfileData(NewProfileDataArgs args)
        {
            cController = args.Controller;
            clControlList = cController.FindChildRecursive(ControlList.StaticTag) as ControlList;

            UpdateShiftListCombo();
            //update to the shiftstate 0
            if (cbShiftList.Items.Count > 0) cbShiftList.SelectedIndex = 0;
        }

		/// <summary>
		/// Refills the combo with the Shift children of the controller's ShiftList, skipping other
		/// node types, then shows the first shift in the grid and redoes the layout. With no
		/// ShiftList the combo is left as it was and the grid shows no shift, which makes the value
		/// and selection handlers return early.
		/// </summary>
		private void UpdateShiftListCombo ()
		{
			ShiftList shifts = cController.FindChildRecursive (ShiftList.StaticTag) as ShiftList;

			//update cbShiftSelect
			if (shifts != null)
			{
				cbShiftList.Items.Clear();
				Shift shift;
				foreach (BraveRia.Base child in shifts)
				{
					shift = child as Shift;
					if (shift != null)
					{
                        cbShiftList.Items.Add(shift);
                    }
				}
				//if no items added then don't do anything
				if (cbShiftList.Items.Count > 0)
				{
					CellDataControl.CurrentDisplayedShift = (Shift)cbShiftList.Items[0];
					cbShiftList.SelectedIndex = 0;
				}
                // Visibility follows the shift count, and the relayout then moves the grid up or
                // down to match.
                cbShiftList.Visible = showingShiftList;
                View_SizeChanged(this, new EventArgs());
			}
			else
			{
				CellDataControl.CurrentDisplayedShift = null;
			}
		}

		/// Allows for data update notification, only called when a hid control on the sd has changed
		/// this allows us to update our data representation
		private void ControlDataChanged (ControlDataChangeArgs args)
		{
			// Only a Shift payload rebuilds the combo; the relayout runs for every data change.
			Shift s = args.Data as Shift;
			if (s != null)
			{
				//update the shift listdata
				UpdateShiftListCombo ();
			}

			View_SizeChanged(this, new EventArgs());
		}

		// global events
		private void ControlValueChanged (HidControlEventArgs args)
		{
			// For each regular highlight with the event's hid, the old lit state is kept in b, the
			// new value is stored, and the region is repainted only when the lit state flips. E.g.
			// a button with Default 0 and Deadzone 0 getting Value 1 flips to lit, is invalidated
			// and, when a sender is given, its cell is shown and selected in the grid.
			if (!Visible)
			{
				return;
			}

			if (args == null)
			{
				return;
			}

			if (CellDataControl.CurrentDisplayedShift == null)
			{
				return;
			}

			bool b;
			foreach (ActiveHighlight a in lActiveHighlight)
			{
				if (a.Hid == args.Id)
				{
					b = a.Active;
					a.Value = args.Value;
					// A selection made through ControlSelectionChange waits here: its cell is
					// shown once a value arrives for that hid while the highlight was already lit,
					// and then the pending hid is cleared.
					if (iNewControlSelected == args.Id)
					{
						if (b)
						{
							CellDataControl.SetCellControl (args.Id, args.Sender, 0);
							CellDataControl.SelectControl (args.Id, 0);
							iNewControlSelected = 0;
						}
					}
					if (a.Active != b)
					{
						BmpPanel.Invalidate (a.UpdatePosition);
						if (a.Active && args.Sender != null)
						{
							CellDataControl.SetCellControl (args.Id, args.Sender, 0);
							CellDataControl.SelectControl (args.Id, 0);
						}
					}
					CellDataControl.HighlightControl ();                    
				}
			}
		}

		/// <summary>
		/// IndexOf gives -1 for a shift not in the combo, which clears the combo's selection;
		/// setting SelectedIndex in code does not raise SelectionChangeCommitted, so nothing is
		/// broadcast again.
		/// </summary>
		private void ShiftstateSelectionChange(ShiftStateSelectionChangeArgs args)
		{
			CellDataControl.CurrentDisplayedShift = args.ShiftState;
			cbShiftList.SelectedIndex = cbShiftList.Items.IndexOf (CellDataControl.CurrentDisplayedShift);
		}

		/// <summary>
		/// Only records the selected control's hid; ControlValueChanged shows its cell once a value
		/// for that hid comes back.
		/// </summary>
		private void ControlSelectionChange (ControlSelectionChangeArgs e)
		{
			if (!Visible)
			{
				return;
			}

			if (clControlList == null)
			{
				return;
			}
			if (clControlList.Controls == null)
			{
				return;
			}
			if (CellDataControl.CurrentDisplayedShift == null)
			{
				return;
			}

			NodeControl  control = clControlList.Controls[e.Index];
			if (control != null)
			{
				PR ("New control selected - "+control.Hid.ToString ("x"));
				//don't display cell control here, wait till we recieve the data value back
				iNewControlSelected = control.Hid;
			}
			else
			{
				PR ("Not a NodeControl");
				PR ("Index: "+e.Index+ " Children: "+clControlList.NChildren);
			}
		}

		/// <summary>
		/// With no displayed shift, the value and selection handlers return early until
		/// ShiftStateAdded or NewProfileData sets one.
		/// </summary>
		private void ShiftStateDeleted(ShiftStateDeletedArgs e)
		{
			CellDataControl.CurrentDisplayedShift = null;
		}

		/// <summary>
		/// Acts only when no shift is displayed: the combo is rebuilt, which shows its first shift,
		/// and then the added shift replaces it in the grid.
		/// </summary>
		private void ShiftStateAdded(ShiftStateAddedArgs e)
		{
			if (CellDataControl.CurrentDisplayedShift == null)
			{
				UpdateShiftListCombo ();
				CellDataControl.CurrentDisplayedShift = e.ShiftState;
				View_SizeChanged(this, new EventArgs());
			}
		}

        /// <summary>
        /// Turns off every regular highlight, which puts each Value back on Default, and repaints;
        /// grouped-control highlights are not touched.
        /// </summary>
        private void EditorLostFocus(EventArgs args)
        {
            foreach (ActiveHighlight a in lActiveHighlight)
			{
				a.Active = false;
                BmpPanel.Invalidate (a.UpdatePosition);
            }
			PR ("Editor Lost Focus");
            Invalidate();
        }
		#endregion	

		#region UI Events
        /// <summary>
        /// Hover is handled as a press with no button: the grid hover state is dropped, a held
        /// highlight stays lit while the pointer remains on its opaque pixels, and otherwise it is
        /// released and the press logic runs at the new point.
        /// </summary>
        void BmpPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // A button-less copy, so View_MouseUp and View_MouseDown take their hover paths and
            // broadcast nothing.
            MouseEventArgs mea = new MouseEventArgs(MouseButtons.None, 0, e.X, e.Y, e.Delta);

            // While any button is held, movement changes nothing.
            if (e.Button != MouseButtons.None)
            {
                return;
            }

            if (cLastMouseCell != null)
            {
                // The pointer is over the picture, so it has left the grid, and the last cell's
                // highlights are turned off.
                CellDataControl_MouseLeaveCell(this, new MouseCellEventArgs(null, Rectangle.Empty));
            }

            if (ahMouseButtonPressedOn != null)
			{
				// Is mouse in the last pressed on area, but now in the None state
				//  Simualte a View_MouseUp event
				if (ActiveHighlightHit(ahMouseButtonPressedOn, e.X, e.Y))
				{
					// in active area and "in mouse button pressed on state" do nothing
					return;
				}
                else
                {
                    View_MouseUp(sender, mea);
                }
			}

            View_MouseDown(sender, mea);
        }

		/// <summary>
		/// Counts the regular highlights whose rectangle and opaque pixels are under the pointer
		/// and keeps the first one. With no hit the cursor goes back to default. With one hit it is
		/// lit and held, and a left or right button also selects its control. With several hits the
		/// first grouped-control highlight under the pointer is lit instead.
		/// </summary>
		private void View_MouseDown(object sender, MouseEventArgs e)
		{
			int i_ActiveHighlightsOnHit = 0;
			ActiveHighlight ahFirstHit = null;
			if (e.Button == MouseButtons.None || e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
			{
				foreach (ActiveHighlight a in lActiveHighlight)
				{
					if ((a.UpdatePosition.Contains (e.Location)) && ActiveHighlightHit (a, e.X, e.Y))
					{
						i_ActiveHighlightsOnHit++;

						if(ahFirstHit == null)
						{
							ahFirstHit = a;
						}
					}
				}

                if (ahFirstHit == null)
                {
                    this.Cursor = Cursors.Default;
                }
                else
                {
                    NodeControl firstHitControl = null;
                    if (clControlList != null)
                    {
                        // The first control in list order with the hit's hid is used; with none
                        // found the cursor is reset and nothing is lit.
                        foreach (NodeControl control in clControlList.Controls)
                        {
                            if(control.Hid == ahFirstHit.Hid)
                            {
                                firstHitControl = control;
                                break;
                            }
                        }
                    }

                    Cursor cursor = Cursors.Default;
                    if (firstHitControl == null)
                    {
                        this.Cursor = cursor;
                    }
                    else
                    {
                        // If there was only one active highlight under the mouse then activate it.
                        if (i_ActiveHighlightsOnHit == 1)
                        {
                            int i_XOffset;
                            int i_YOffset;
                            Rectangle rDGCell;

                            // The grid's first column is indexed by the control's Index, and the
                            // hand cursor shows only when that cell has a menu.
                            ICell dgCell = CellDataControl.Grid.Columns[0].OrderedCells[firstHitControl.Index];

                            if (dgCell != null && dgCell.HasCellMenu)
                            {
                                cursor = Cursors.Hand;
                            }

                            // A highlight already lit, such as by a control value, is left as it
                            // is and not recorded as held.
                            if (!ahFirstHit.Active)
                            {
                                ahFirstHit.Active = true;
                                BmpPanel.Invalidate(ahFirstHit.UpdatePosition);
                                ahMouseButtonPressedOn = ahFirstHit;
                            }

                            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
                            {
                                ipProfileEvents.ControlSelectionChange.Broadcast(new ControlSelectionChangeArgs(firstHitControl.Index));

                                CellDataControl.SelectControl(firstHitControl.Index, 0);
                                CellDataControl.HighlightControl();

                                // The cell menu opens on a right click unless the cell is both
                                // disabled and a shift button.
                                if (dgCell != null && e.Button == MouseButtons.Right &&  (!dgCell.Disabled || !dgCell.IsShiftButton))
                                {
                                    // X is taken relative to the picture panel's right edge, e.g.
                                    // a click at X 100 on a 386-pixel-wide panel gives -286; Y
                                    // adds the panel's vertical offset and subtracts the tool
                                    // window caption height.
                                    i_XOffset = e.Location.X - BmpPanel.Width;
                                    i_YOffset = e.Location.Y + BmpPanel.Location.Y - SystemInformation.ToolWindowCaptionHeight;
                                    rDGCell = CellDataControl.SelectedRectangle;
                                    dgCell.Clicked(i_XOffset, i_YOffset, rDGCell, rDGCell, CellDataControl, new MouseEventArgs(MouseButtons.Right, 1, e.X, e.Y, e.Delta), 1);
                                }
                            }
						}
						else if(i_ActiveHighlightsOnHit > 1)
						{
							NodeControl parentNodeControl = null;
							if (clControlList == null)
							{
								return;
							}

							parentNodeControl = firstHitControl.Parent as NodeControl;

							//find top level control
							while(parentNodeControl != null)
							{
								firstHitControl = firstHitControl.Parent as NodeControl;
								parentNodeControl = firstHitControl.Parent as NodeControl;
							}

							//Look at all Active highlights that are grouped controls
							foreach(ActiveHighlight itemActiveHighlight in lActiveHighlightGroupedControls)
							{
								// The first grouped highlight under the pointer wins; it is lit
								// and held, and only a left or right button selects its control,
								// which needs a non-zero hid.
								if(ActiveHighlightHit(itemActiveHighlight, e.X, e.Y))
								{
									itemActiveHighlight.Active = true;
									if (itemActiveHighlight.Hid > 0 && cController != null && clControlList.Controls != null)
									{
										foreach (NodeControl control in clControlList.Controls)
										{
											if (control.Hid == itemActiveHighlight.Hid)
											{
												if (!(e.Button == MouseButtons.Left || e.Button == MouseButtons.Right))
												{
													break;
												}

												ipProfileEvents.ControlSelectionChange.Broadcast(new ControlSelectionChangeArgs (control.Index));
												CellDataControl.SelectControl (itemActiveHighlight.Hid, 0);
												CellDataControl.HighlightControl ();
												break;
											}
										}
									}
									ahMouseButtonPressedOn = itemActiveHighlight;
									BmpPanel.Invalidate (itemActiveHighlight.UpdatePosition);
									break;
								}
							}
						}
                    }

                    this.Cursor = cursor;
                }
            }
		}
        
        /// <summary>
        /// Releases the held highlight: turning it off puts Value back on Default, and its area is
        /// repainted.
        /// </summary>
        private void View_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.None || e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
			{
				if (ahMouseButtonPressedOn != null)
				{
					ahMouseButtonPressedOn.Active = false;
                    BmpPanel.Invalidate(ahMouseButtonPressedOn.UpdatePosition);
					ahMouseButtonPressedOn = null;
				}
			}
		}

		// repaints the device when the view is covered up by another window
		// or when it needs to be redrawn
		private void View_Paint (object sender, PaintEventArgs pea)
		{
			if (!Visible)
			{
				return;
			}
			//The pea.ClipRectangle will increase with the 
			//Invalidate (rect) requests, this limits the 
			//resize loop to a single loop
			pea.Graphics.DrawImage (bStaticPicture, pea.ClipRectangle, pea.ClipRectangle, GraphicsUnit.Pixel);
			PaintActiveHighlights(lActiveHighlight, pea.Graphics, pea.ClipRectangle, true, true);
			PaintActiveHighlights(lActiveHighlightGroupedControls, pea.Graphics, pea.ClipRectangle, false, true);
		}
		 
		/// <summary>
		/// Runs in two passes so that restoring the background under an unlit highlight cannot
		/// cover a lit highlight that overlaps it; only highlights meeting the given rectangle are
		/// drawn.
		/// </summary>
		private void PaintActiveHighlights(List<ActiveHighlight> lActiveHighlights, Graphics graphics, Rectangle rectangle, bool PaintInactive, bool PaintActive)
		{
            if (PaintInactive)
            {
                foreach (ActiveHighlight itemActiveHighlight in lActiveHighlights)
                {
                    //restore the background of inactive highlights
                    if (rectangle.IntersectsWith(itemActiveHighlight.UpdatePosition) && (itemActiveHighlight.Active == false))
                    {
                        // An unlit region gets the static picture back, copied to the same spot.
                        graphics.DrawImage(bStaticPicture, itemActiveHighlight.UpdatePosition, itemActiveHighlight.UpdatePosition, GraphicsUnit.Pixel);
                    }
                }
            }

            if (PaintActive)
			{
                foreach (ActiveHighlight itemActiveHighlight in lActiveHighlights)
                {
                    //if something is active then draw that onto the control
                    if (rectangle.IntersectsWith(itemActiveHighlight.UpdatePosition) && (itemActiveHighlight.Active == true))
                    {
                        // A lit region gets the active image, read from FromPosition and drawn at
                        // UpdatePosition.
                        graphics.DrawImage(bActivePicture, itemActiveHighlight.UpdatePosition, itemActiveHighlight.FromPosition, GraphicsUnit.Pixel);
                    }
                }
			}
		}

		//handle a change in the combobox menu
        private void cbShiftList_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Only a user choice gets here; the broadcast comes back to this view through
			// ShiftstateSelectionChange, which updates the grid.
			Shift s = cbShiftList.SelectedItem as Shift;
			if (s != null)
			{
				ipProfileEvents.ShiftStateSelectionChange.Broadcast (new ShiftStateSelectionChangeArgs (s));
			}
		}

        private void changeView_Click (object sender, EventArgs e)
		{

			// Needs the sender to be a ChangeViewButton, InitEvents to have run, and the button's
			// Tag to be a string; otherwise the click does nothing.
			ChangeViewButton button = sender as ChangeViewButton;
			if (button == null)
			{
				return;
			}

			if (ipProfileEvents == null)
			{
				return;
			}

			string iTag = button.Tag as string;

			if (iTag == null)
			{
				return;
			} 
			else
			{
						// send out a sitch view requrest
				ipProfileEvents.SetViewById.Broadcast(new SetViewByIdArgs(iTag));
			}
		}

		/// <summary>
		/// Used to force the keyboard to be enabled before main window gets focus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void View_VisibleChanged (object sender, EventArgs e)
		{
			// Before InitEvents has run there is nothing to broadcast to; only showing the view
			// sends the message, hiding it does not.
			if (ipProfileEvents == null)
			{
				return;
			}

			if (Visible)
			{
				ipProfileEvents.ToolStripVisible.Broadcast (new ToolStripVisibleArgs (true));
			}
		}


		/// <summary>
		/// Lays out the combo at the top right of the picture and the grid below it (or at the top
		/// when the combo is hidden), both as wide as the control less the picture width, and
		/// centres the picture panel vertically.
		/// </summary>
		private void View_SizeChanged(object sender, EventArgs e)
		{
			int i_ImageWidth;

			//check if called too early
			if (bStaticPicture == null)
			{
				return;
			}

			i_ImageWidth = bStaticPicture.Size.Width;

            CellGrid.Location = new Point(i_ImageWidth, showingShiftList ? cbShiftList.Height : 0);

            cbShiftList.Location = new Point(i_ImageWidth, 0);
            cbShiftList.Width = this.Size.Width - i_ImageWidth;
            CellGrid.Size = new Size(cbShiftList.Width, Size.Height - (showingShiftList ? cbShiftList.Height : 0));

            if (CellDataControl != null)
            {
                CellDataControl.ResizeTo(CellGrid.Size);
            }

            // Centred by halving the spare height with a shift, e.g. (435 - 218) >> 1 = 108; a
            // picture taller than the control gives a negative offset.
            BmpPanel.Location = new Point(0, (this.Height - bStaticPicture.Height) >> 1);
		}

		private void CellDataControl_MouseEnterCell ( Object sender, MouseCellEventArgs e )
		{
			// The previous cell is turned off before the new one is turned on, so a hid shared by
			// both cells ends up lit.
			ActiveHighlights_SetState (cLastMouseCell, false);
			ActiveHighlights_SetState (e.Cell, true);
			cLastMouseCell = e.Cell;
		}

		private void CellDataControl_MouseLeaveCell ( Object sender, MouseCellEventArgs e )
		{
			ActiveHighlights_SetState (cLastMouseCell, false);
			ActiveHighlights_SetState (e.Cell, false);
			cLastMouseCell = null;
		}

		/// <summary>
		/// Sets the lit state of every regular highlight whose hid the cell contains and repaints
		/// each of them; a null cell does nothing.
		/// </summary>
		private void ActiveHighlights_SetState (ICell Cell, bool Active)
		{
			if (Cell != null)
			{
				foreach (ActiveHighlight a in lActiveHighlight)
				{
					// check if this highlights hid is part of this cell
					if (Cell.ContainsHid(a.Hid))
					{
						a.Active = Active;
						BmpPanel.Invalidate (a.UpdatePosition);
					}
				}
			}
		}

		/// <summary>
		/// Maps the panel point into the active image by the FromPosition - UpdatePosition offset
		/// and reports a hit only when the mapped point is inside the image, the panel point is
		/// inside UpdatePosition, and the pixel differs from the background pixel at (0,0). E.g.
		/// UpdatePosition (100,50), FromPosition (400,10) and point (110,60) read pixel (410,20).
		/// </summary>
		private bool ActiveHighlightHit(ActiveHighlight testHighlight, int positionX, int positionY)
		{
			int i_RelativeX;
			int i_RelativeY;
			Color colorActiveArea;
			Color pixelfromNonActiveArea;

			i_RelativeX = positionX + (testHighlight.FromPosition.X - testHighlight.UpdatePosition.X);
			i_RelativeY = positionY + (testHighlight.FromPosition.Y - testHighlight.UpdatePosition.Y);

			if( i_RelativeX >= 0 && i_RelativeY >= 0 && i_RelativeX < bActivePicture.Width && i_RelativeY < bActivePicture.Height )
			{
				colorActiveArea = bActivePicture.GetPixel( i_RelativeX, i_RelativeY );
				pixelfromNonActiveArea = bActivePicture.GetPixel(0,0);

				if (testHighlight.UpdatePosition.Contains(positionX,positionY))
				{
					if( colorActiveArea == pixelfromNonActiveArea )
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}
		#endregion	
		
		
		#region Debugging/Resource Utils
		//debug/output window
		private void PR (string Msg)
		{			
			// Sends each message to the debug output, prefixed with the view name.
			this.zalvazoDebug.WriteLine (this.ViewName +": "+Msg);		
		}

		//release resources
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
            // The two bitmaps are disposed whatever the value of disposing.
            if (bStaticPicture != null)
                bStaticPicture.Dispose();
            if (bActivePicture != null)
                bActivePicture.Dispose();
			base.Dispose(disposing);
		}

		#endregion
        
        /// <summary>
        /// Sets the starting layout; the positions and sizes set here are replaced by
        /// View_SizeChanged once the picture is loaded. VisibleChanged and SizeChanged both run the
        /// layout, so it also runs again whenever the view is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbShiftList = new System.Windows.Forms.ComboBox();
            this.BmpPanel = new BmpView.DoubleBufferedPanel();
            this.CellGrid = new BmpView.DoubleBufferedPanel();
            this.SuspendLayout();
            // 
            // cbShiftList
            // 
            this.cbShiftList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbShiftList.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cbShiftList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbShiftList.Font = System.Drawing.SystemFonts.DefaultFont;
            this.cbShiftList.Location = new System.Drawing.Point(579, 0);
            this.cbShiftList.Name = "cbShiftList";
            this.cbShiftList.Size = new System.Drawing.Size(181, 21);
            this.cbShiftList.TabIndex = 3;
            this.cbShiftList.SelectionChangeCommitted += new System.EventHandler(this.cbShiftList_SelectionChangeCommitted);
            // 
            // BmpPanel
            // 
            this.BmpPanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.BmpPanel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.BmpPanel.Location = new System.Drawing.Point(0, 0);
            this.BmpPanel.Name = "BmpPanel";
            this.BmpPanel.Size = new System.Drawing.Size(386, 218);
            this.BmpPanel.TabIndex = 4;
            this.BmpPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.View_Paint);
            this.BmpPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.View_MouseDown);
            this.BmpPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.View_MouseUp);
            // 
            // CellGrid
            // 
            this.CellGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CellGrid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CellGrid.Location = new System.Drawing.Point(579, 24);
            this.CellGrid.Margin = new System.Windows.Forms.Padding(0);
            this.CellGrid.Name = "CellGrid";
            this.CellGrid.Size = new System.Drawing.Size(181, 411);
            this.CellGrid.TabIndex = 1;
            // 
            // View
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.BmpPanel);
            this.Controls.Add(this.cbShiftList);
            this.Controls.Add(this.CellGrid);
            this.Name = "View";
            this.Size = new System.Drawing.Size(760, 435);
            this.VisibleChanged += new System.EventHandler(this.View_SizeChanged);
            this.SizeChanged += new System.EventHandler(this.View_SizeChanged);
            this.ResumeLayout(false);

		}

        /// <summary>
        /// The explicit interface members below pass straight through to the base control.
        /// </summary>
        void Zalvazo.Interfaces.IDeviceView.SetId(string a)
        {
            base.SetId(a);
        }

        void Zalvazo.Interfaces.IProfileView.Invalidate()
        {
            base.Invalidate();
        }


        Size Zalvazo.Interfaces.IProfileView.Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
            }
        }

        bool Zalvazo.Interfaces.IProfileView.Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }


        string Zalvazo.Interfaces.IProfileView.Id
        {
            get
            {
                return Id;
            }
        }
    }
}
