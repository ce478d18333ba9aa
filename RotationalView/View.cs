/*
 * Shows a device as a ring of rotation bitmaps that the user turns, either by clicking page
 * buttons that a UI timer animates one frame at a time, or by dragging with the middle or right
 * mouse button and then snapping to the nearest page. Initialize reads an XML config through the
 * resource provider and builds everything else from it: the background panel, rotation frames,
 * per-page hotspot sets, toolbar buttons, labels, decorative sections, shift buttons and an
 * overflow combo box. InitEvents stores the host event hub and registers handlers, and Close
 * unregisters the same set. InitData depends on both earlier calls: it needs the labels and
 * hotspots built by Initialize and the hub stored by InitEvents. The current shift state is shared
 * state. Its setter keeps the button and combo highlights in step, SetActivePageSectionState uses
 * the shift list to disable hotspots, and GetCommandName uses the shift state to label each
 * painted hotspot.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Timers;

using Zalvazo.Exceptions;
using BraveRia.Schema.SD;
using Zalvazo.ViewData;
using Zalvazo.CustomArgs;
using Zalvazo.CustomButton;
using Zalvazo.Interfaces;
using Zalvazo.OutputWindow;
using Pr0fileEditorForms;
using Zalvazo.DeviceSeeds;
using NorvaDor;

#endregion

namespace RotationalView
{
    //<summary>
    //proxy view for ST3 taks bar replacement
    //</summary>  
    public class View :
        TorvavoProfileCommon.ViewBase,
        Zalvazo.Interfaces.IDeviceView,
        Zalvazo.Interfaces.IProfileView
    {
        #region Class Data

        //<summary>
        //name of the config file read from the controller resources
        //</summary>
        private const string ConfigFilename = "RotationalView.xml";

        //<summary>
        //there is only one of these objects, this is to ensure the output goes to the right place
        //so this should be the only interface between the app and the debug output of this
        //current implementation passes the debug out put to the application via delgates
        //this has to be pushed down the chain because the app debug window is not readily available
        //to this object.
        //</summary>
        private DebugOutput zalvazoDebug = new DebugOutput();

        //<summary>
        //Our profile object that needs updating.
        //</summary>
        private BraveRia.Schema.SD.Profile m_profile = null;
        /// <summary>
        /// Backing field for m_shiftstate. Write through the property instead, so that the shift
        /// buttons and the combo box are re-highlighted.
        /// </summary>
        private BraveRia.Schema.SD.Shift sShiftState = null;
        /// <summary>
        /// Setting a non-null state selects each shift button whose shiftState Guid matches and
        /// deselects the others that have a state; buttons with no state are left unchanged.
        /// Setting null deselects every button and leaves the combo box selection as it was.
        /// </summary>
        private Shift m_shiftstate
        {
            get { return sShiftState; }
            set
            {
                sShiftState = value;
                if (m_shiftButtons != null)
                {
                    foreach (FlatButtonShift shiftButton in m_shiftButtons)
                    {
                        if (sShiftState == null)
                        {
                            shiftButton.selected = false;
                        }
                        else if (shiftButton.shiftState != null)
                        {
                            if (shiftButton.shiftState.Guid == sShiftState.Guid)
                            {
                                shiftButton.selected = true;
                            }
                            else
                            {
                                shiftButton.selected = false;
                            }
                        }
                    }
                }
                // The combo box is matched with == on the Shift items, not with the Guid test used
                // for the buttons, and the loop stops at the first match.
                if (m_shiftButtonOverflow != null)
                {
                    foreach (object item in m_shiftButtonOverflow.Items)
                    {
                        Shift s = item as Shift;
                        if (s != null && s == sShiftState)
                        {
                            m_shiftButtonOverflow.SelectedItem = s;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Controller tree from the host; the control list and the shift list are both found inside
        /// it.
        /// </summary>
        private Controller m_controller = null;
        private ControlList m_controlList = null;
        /// <summary>
        /// Backing field for m_shiftList; assigning the property instead runs the whole shift
        /// refresh.
        /// </summary>
        private BraveRia.Schema.SD.ShiftList sShiftList = null;
        /// <summary>
        /// Assigning a list runs a fixed sequence: clear the current state, lay out the buttons for
        /// the new list, choose a default shift, then disable the hotspots that act as shift
        /// selectors.
        /// </summary>
        private ShiftList m_shiftList
        {
            get { return sShiftList; }
            set
            {
                sShiftList = value;
                // Clearing first matters because InitShiftState only acts when no state is set;
                // without this reset, a shift from the previous list would stay selected.
                m_shiftstate = null; // Force reset.
                UpdateShiftstateButtons(sShiftList);
                // InitShiftState finds the list again from m_controller rather than using this
                // value; the two agree because Event_NewProfileData sets m_controller before it
                // assigns the list.
                InitShiftState();
                SetActivePageSectionState();	//	disables buttons that are shift buttons
            }
        }
        /// <summary>
        /// Command list from the profile; GetCommandName looks up programmed commands in it to get
        /// hotspot captions.
        /// </summary>
        private CommandList m_commandList = null;

        //<summary>
        //Custom icon file for this controller type
        //</summary>
        private Icon iNewIcon = null;

        //<summary>
        //The events for the profile form that we are talking with
        //we can broadcast events and register for events that we understand
        //via this object
        //</summary>
        private IProfileEvents m_profileEvents = null;

        //<summary>
        //app launchers to run any system settings the custom device driver might need
        //</summary>
        private AppLaunch[] m_settingsButtons = null;

        //<summary>
        //View Buttons to change views on the rotational view
        //</summary>
        private FlatButtonView[] m_viewButtons = new FlatButtonView[0];

        //<summary>
        //View Buttons to change views on a remote application
        //</summary>
        private FlatButtonWithString[] m_changeViewButtons = null;

        //<summary>
        //Shift stated buttons to change between shift states
        //</summary>
        private List<FlatButtonShift> m_shiftButtons = null;

        //<summary>
        //Shift stated buttons to change between shift states
        //</summary>
        private ComboBox m_shiftButtonOverflow = null;

        //<summary>
        //background image of the view
        //</summary>
        private Bitmap m_backgroundImage;

        //<summary>
        //the sequence of rotation images, indexed by their sequence id
        //</summary>
        private Bitmap[] m_rotationImage;

        //<summary>
        //current rotation image and the page we are rotating to
        //</summary>
        private int m_rotation;
        /// <summary>
        /// Page index the animation is heading for; timer_Elapsed stops once m_rotation reaches it,
        /// and OnVisibleChanged resumes the animation if the two differ.
        /// </summary>
        private int m_rotationToPage;

        //<summary>
        //where the rotation image is drawn
        //</summary>
        private Point m_imgPoint;

        //<summary>
        //true while the user drags the view round
        //</summary>
        private bool m_dragging;

        /// <summary>
        /// Hotspot set for the frame shown at rest; BmpPanel_Paint reloads it on every paint, and
        /// it is null while animating or dragging, which turns off hover handling.
        /// </summary>
        private ActiveImage m_currentActiveImage;
        /// <summary>
        /// Section most recently found active under the mouse; the hover timer, left clicks and
        /// drag-over checks all act on it.
        /// </summary>
        private ActiveSection m_currentActiveSection;

        /// <summary>
        /// Label showing the loaded profile name; it is refreshed on new data, on control data
        /// changes and after save-as.
        /// </summary>
        private GfxLabel m_profileTextSection;
        /// <summary>
        /// Static caption labels whose text comes from the localised strings in XmlProcessConfig.
        /// </summary>
        private GfxLabel m_profileText;
        private GfxLabel m_activateText;
        private GfxLabel m_loadedProfileText;

        /// <summary>
        /// Toolbar buttons built from their XML tags; each Click forwards a command through the
        /// event hub.
        /// </summary>
        private FlatButton m_saveButton;
        private FlatButton m_openButton;
        private FlatButton m_testButton;
        private FlatButton m_newButton;
        private FlatButton m_saveasButton;
        private FlatButton m_activateButton;
        private FlatButton m_viewsButton;

        //<summary>
        //active images keyed by the page they belong to
        //</summary>
        private Dictionary<int, ActiveImage> m_activeImage;

        /// <summary>
        /// Loads font resources from the config and creates the fonts for labels, buttons, the
        /// overflow box and active images, so it must be read before any of those.
        /// </summary>
        private Fonts m_fonts;

        //<summary>
        //mouse movement left over from dragging, and the distance of a rotation step
        //</summary>
        private int mouseMoveDiff;
        /// <summary>
        /// X position of the previous mouse move. It is updated on every move, dragging or not, so
        /// a drag measures from the last seen point.
        /// </summary>
        private int mouseLastX;
        /// <summary>
        /// Pixels of horizontal drag per rotation step. With 10, a 27-pixel drag turns two steps
        /// and carries 7 pixels into the next move.
        /// </summary>
        private int mouseDistToRotation = 10;

        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Double-buffered panel that paints the rotation frame and the hotspots; Initialize sizes
        /// it to the background image.
        /// </summary>
        private DoubleBufferedPanel BmpPanel;
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// Only builds the parts that do not depend on the config: fonts, the shift button list,
        /// the overflow box and both timers. Most other fields stay null until Initialize.
        /// </summary>
        public View()
        {
            InitializeComponent();

            m_fonts = new Fonts();

            DoubleBuffered = true;
            // ViewName is already usable here because its backing field is set by a field
            // initializer, which runs before the constructor body.
            PR(ViewName + " created");

            m_shiftButtons = new List<FlatButtonShift>();
            m_shiftButtonOverflow = new ComboBox();
            // SelectionChangeCommitted is raised only by user selections, so the m_shiftstate
            // setter can set SelectedItem without causing a second broadcast.
            m_shiftButtonOverflow.SelectionChangeCommitted += new EventHandler(ShiftButtonOverflow_SelectionChangeCommitted);

            // The handlers are hooked on the view as well as on the panel; View_MouseMove runs
            // hover logic only when the sender is BmpPanel, whose coordinates match the hotspot
            // rectangles.
            this.MouseMove += new MouseEventHandler(View_MouseMove);
            this.MouseDown += new MouseEventHandler(View_MouseDown);
            this.MouseUp += new MouseEventHandler(View_MouseUp);

            // A Forms timer raises Tick on the UI thread, so each rotation step can touch controls
            // directly.
            m_timer = new System.Windows.Forms.Timer();
            // m_rotationInterval has already been set to 20 by its field initializer, so each step
            // takes about 20 ms.
            m_timer.Interval = m_rotationInterval;
            m_timer.Tick += new EventHandler(timer_Elapsed);

            // A System.Timers.Timer raises Elapsed on a pool thread, so its handler has to marshal
            // back to the UI thread before it touches controls.
            m_hoverTimer = new System.Timers.Timer();
            m_hoverTimer.Interval = HoverTimeout;
            m_hoverTimer.Elapsed += new ElapsedEventHandler(HoverTimer_Elapsed);
            // The delegate points back at the same handler, so the marshalled call re-enters it on
            // the UI thread and takes the branch that does the work.
            HoverTimer_Invoke += new HoverTimer_Callback(HoverTimer_Elapsed);
        }

        /// <summary>
        /// Releases the designer components and the background bitmap loaded from the config, then
        /// lets the base class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (m_backgroundImage != null)
            {
                m_backgroundImage.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup. The panel starts at 50x50 at the origin and is resized and moved
        /// in Initialize; drag, paint and mouse events on it are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.BmpPanel = new DoubleBufferedPanel();
            this.SuspendLayout();
            // 
            // BmpPanel
            // 
            this.BmpPanel.AllowDrop = true;
            this.BmpPanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.BmpPanel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.BmpPanel.Location = new System.Drawing.Point(0, 0);
            this.BmpPanel.Name = "BmpPanel";
            this.BmpPanel.Size = new System.Drawing.Size(50, 50);
            this.BmpPanel.TabIndex = 4;
            this.BmpPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.BmpPanel_Paint);
            this.BmpPanel.DragOver += new System.Windows.Forms.DragEventHandler(this.View_DragOver);
            this.BmpPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.View_MouseMove);
            this.BmpPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.View_DragDrop);
            this.BmpPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.View_MouseDown);
            this.BmpPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.View_MouseUp);
            // 
            // View
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Name = "View";
            this.Size = new System.Drawing.Size(562, 464);
            this.VisibleChanged += new System.EventHandler(this.View_SizeChanged);
            this.SizeChanged += new System.EventHandler(this.View_SizeChanged);
            this.ResumeLayout(false);
        }
        #endregion

        #region Display Stuff

        //fake the background draw and do it in the panel region
        protected override void OnPaint(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the panel's background colour the same as the view's, so any area the background
        /// image does not cover still matches.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            BmpPanel.BackColor = BackColor;
        }

        #region View Button Stuf
        /// <summary>
        /// Same signature as ElapsedEventHandler, so one method can serve as both the timer handler
        /// and the Invoke target.
        /// </summary>
        private delegate void HoverTimer_Callback(object sender, ElapsedEventArgs e);
        /// <summary>
        /// How long the pointer has to rest on an active section before its cell data is shown.
        /// </summary>
        private const int HoverTimeout = 200; // 200ms time out, thumb twiddling length.

        /// <summary>
        /// Handles the timer in two phases: the timer thread forwards the call, and the UI thread
        /// pass shows the hovered section's cell data.
        /// </summary>
        private void HoverTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // On the timer thread InvokeRequired is true, so the call is re-posted. The Disposing
            // test and the two catches keep an Invoke made during teardown from throwing on the
            // pool thread; the exception is logged instead.
            if (InvokeRequired && !Disposing)
            {
                try
                {
                    Invoke(HoverTimer_Invoke, new object[] { sender, e });
                }
                catch (ArgumentException ex)
                {
                    PR("Argument Exception: " + ex.Message);
                }
                catch (InvalidOperationException ex)
                {
                    PR("Invalid Operation: " + ex.Message);
                }
            }
            else
            {
                // Stopping makes the timer one-shot; View_MouseMove starts it again when a section
                // becomes active.
                m_hoverTimer.Stop();
                if (m_currentActiveSection != null)
                {
                    // A section that stopped being active before the 200 ms passed is not popped
                    // up.
                    if (m_currentActiveSection.drawState == ActiveSection.State.active)
                    {
                        PR("Hover over active section 0x" + m_currentActiveSection.hid.ToString("x"));
                        m_currentActiveSection.cellDataVisible = true;
                        // Only the section's rectangle is repainted, which is enough to draw its
                        // cell data.
                        BmpPanel.Invalidate(m_currentActiveSection.hitRectange);
                    }
                }
            }
        }

        /// <summary>
        /// Target for Invoke, set in the constructor to HoverTimer_Elapsed itself.
        /// </summary>
        private HoverTimer_Callback HoverTimer_Invoke;

        //<summary>
        //page change button
        //</summary>  
        private void Rotation_Button_Click(object sender, EventArgs e)
        {
            // Also called directly by RotateToNearestPage, which passes a FlatButtonView as the
            // sender.
            FlatButtonView newbutton = sender as FlatButtonView;

            if (newbutton == null)
            {   // check the button pointer is alright
                return;
            }
            // Clicking the page already shown does nothing and does not start the timer.
            if (newbutton.page == m_rotation)
            {   //new page is the same as the old page
                return;
            }
			
            // A negative page flips the direction and leaves m_rotationToPage as it is. Because
            // timer_Elapsed steps before it checks, starting from the target turns a full circle:
            // with 12 frames that is 12 ticks.
            if (newbutton.page < 0)
            {	// this button is a directional rotate of a sinte increment
                m_rotationDirection *= -1;
            }
            else
            {   // this button has a page to go to
                // is a button we want a rotation
                m_rotationToPage = newbutton.page;          // Get the destination page

                // Both distances are counted in frames. With 12 frames, going from 2 to 10 gives
                // add = 8 and subtract = 4, so the view turns 4 steps in the negative direction.
                int addRotationCount = rotationDistanceAdd(m_rotation, m_rotationToPage);
                int subtractRotationCount = rotationDistanceSubtract(m_rotation, m_rotationToPage);

                // The shorter way round wins, which sets whether Rotate steps +1 or -1 per tick.
                if (addRotationCount < subtractRotationCount)
                {
                    m_rotationDirection = 1;                // positive direction
                }
                else if (addRotationCount > subtractRotationCount)
                {
                    m_rotationDirection = -1;               // negative direction
                }
                else
                {
                    // if rotation size is the same we can shortcut to a turning above pattern
                    if (m_rotation < m_rotationToPage)
                    {
                        // On a tie the lower current page turns negative. With 12 frames, 0 to 6
                        // gives 6 either way, so the direction is -1.
                        m_rotationDirection = -1;           // set so we can scroll up on the 3D view
                    }
                    else
                    {
                        m_rotationDirection = 1;            // set so we can scroll down on the 3D view
                    }
                }
            }
            // start the timer that does the rotation and updating of the image
            m_timer.Start();
        }

        //	the button with the string includes the view name for rendering on the buttons face
        //	this button calls the 3d device view to itself select the view for which we take the button image from
        private void ViewChange_Button_Click(object sender, EventArgs e)
        {
            // Sends the string viewid read from a changeview tag to the host so it can switch
            // views; the rotation is left untouched.
            FlatButtonWithString button = sender as FlatButtonWithString;

            if (button == null)
            {   // check the button pointer is alright
                return;
            }
            // Clicks made before InitEvents supplies the hub are ignored.
            if (m_profileEvents == null)
            {
                return;
            }
            m_profileEvents.SetViewById.Broadcast(new SetViewByIdArgs(button.Value));
        }

        //<summary>
        //returns the shortest translation between the two pages, it can be added or subtracted to the current
        //rotation amount to arrive at the desired rotation amount
        //</summary>
        private int rotationDistanceAdd(int rotation, int toPage)
        {
            // Counts +1 steps from rotation to toPage, wrapping at the frame count. With 12
            // frames, 9 to 3 gives 3 + (12 - 9) = 6. Equal pages give a full turn of 12, not 0.
            int distance = 0;

            if (rotation < toPage)
            {   // we want to move up so this is a simple distance SPECIALMOVES
                distance = toPage - rotation;
            }
            else
            {   // we want to move down so its impoosible to make it a subtract!
                distance = toPage + (m_rotationImage.Length - rotation);
            }
            return distance;
        }

        //<summary>
        //returns the shortest translation between the two pages, it can be added or subtracted to the current
        //rotation amount to arrive at the desired rotation amount
        //</summary>
        private int rotationDistanceSubtract(int rotation, int toPage)
        {
            // Counts -1 steps from rotation to toPage, wrapping at the frame count. With 12
            // frames, 3 to 9 gives 3 + (12 - 9) = 6. Equal pages give 0.
            int distance = 0;

            if (rotation < toPage)
            {   // we want to move up so this is a simple distance SPECIALMOVES
                distance = rotation + (m_rotationImage.Length - toPage);
            }
            else
            {   // we want to move down so its impoosible to make it a subtract!
                distance = rotation - toPage;
            }
            return distance;
        }

        //<summary>
        //we have to move the current page this amount before we start using the 
        //new page data this is to let us rotate up or down
        //</summary>
        private int m_rotationDirection = 1;

        //<summary>
        //timer interval before advancing the rotate by a pixel chunk
        //</summary>
        private int m_rotationInterval = 20;

        //<summary>
        //timer tick interval for rotation timer stuff
        //</summary>
        private System.Windows.Forms.Timer m_timer;

        //<summary>
        //timer to manage the thumb twiddling
        //and make things pop up when you hover
        //</summary>
        private System.Timers.Timer m_hoverTimer;

        /// <summary>
        /// Runs on the UI thread, where System.Windows.Forms.Timer raises Tick. Each tick moves one
        /// image and stops once the target page is reached.
        /// </summary>
        private void timer_Elapsed(object sender, EventArgs e)
        {
            // One frame per tick, so at 20 ms a 6-step turn takes about 120 ms.
            Rotate(m_rotationDirection, 1);
            // The check comes after the step, so the turn ends exactly on the target frame.
            if (m_rotation == m_rotationToPage)
            {
                m_timer.Stop();
            }
            // The panel is also repainted on the final tick. Once the timer has stopped,
            // GetActiveImage returns the page's hotspots again and they are drawn.
            BmpPanel.Invalidate();
        }

        /// <summary>
        /// Moves the frame index ammount times by direction, wrapping at both ends. With 12 frames,
        /// stepping +1 from 11 gives 0 and stepping -1 from 0 gives 11. Every caller passes a
        /// direction of +1 or -1.
        /// </summary>
        private void Rotate(int direction, int ammount)
        {
            for (int i = 0; i < ammount; i++)
            {
                m_rotation += direction;
                if (m_rotation >= m_rotationImage.Length)
                {
                    m_rotation = 0;
                }
                if (m_rotation < 0)
                {
                    m_rotation = m_rotationImage.Length - 1;
                }
            }
        }
        #endregion
        #endregion

        #region IView Implementation

        #region Initialization of Data/UI/Events

        //<summary>
        //call this to initialize the UI, or paint...
        //this is where we ask the device layer for UI data,
        //this will use the UI enumeration provided by the device layer
        //</summary>
        public void Initialize(IGetStreamData resources)
        {
            //init the UI from scratch, we dont know what else there will be so we initialize or uninitialize anything we need to know that about
            this.Text = ViewName;
            Stream configData;
            try
            {
                // OpenStream returning null is turned into ViewConfigFileNotFoundException so that
                // it gets the "not found" message below.
                configData = resources.OpenStream(ConfigFilename);

                if (configData == null)
                {
                    throw new ViewConfigFileNotFoundException("Unable to get config stream from the controller dll");
                }
                PR("Opening: " + ConfigFilename);
                // The stream is disposed once parsing ends, whether or not XmlProcessConfig
                // throws.
                using (configData) XmlProcessConfig(configData, resources);
                PR("Processed: " + ConfigFilename);

                // Anchor None keeps the panel's relative position when the view resizes.
                // XmlProcessConfig has already set the view to the background size, so the
                // centring offset is normally zero. With a 562x464 view and a 400x300 image it
                // would be (81, 82).
                BmpPanel.Anchor = AnchorStyles.None;
                BmpPanel.BackgroundImage = m_backgroundImage;
                Controls.Add(BmpPanel);
                BmpPanel.Width = m_backgroundImage.Width;
                BmpPanel.Height = m_backgroundImage.Height;
                BmpPanel.Location = new Point((Size.Width - BmpPanel.Width) >> 1, (Size.Height - BmpPanel.Height) >> 1);

                // Docking is applied last, after the panel has been placed using the size from the
                // config.
                this.Dock = DockStyle.Fill;
            }
            catch (ViewConfigFileNotFoundException ex)
            {
                // Each known failure hides the view and is rethrown as ViewFailedException with a
                // message describing its kind.
                PR(ex.Message);
                this.Hide();

                String errorMessage = "The config file for this device was not found. " + ex.Message;

                throw new ViewFailedException(errorMessage);
            }
            catch (NullReferenceException ex)
            {
                // Missing XML elements or attributes, such as a font tag without a size attribute,
                // surface here as null references while the config is read.
                PR(ex.Message);
                this.Hide();

                String errorMessage = "The config file for this device has errors. " + ex.Message;

                throw new ViewFailedException(errorMessage);
            }
            catch (FileNotFoundException ex)
            {
                PR(ex.Message);
                this.Hide();

                String errorMessage = "No config file found for this device. " + ex.Message;

                throw new ViewFailedException(errorMessage);
            }
            catch (ArgumentNullException ex)
            {
                PR(ex.Message);
                this.Hide();

                String errorMessage = "The config file for this device has errors. " + ex.Message;

                throw new ViewFailedException(errorMessage);
            }
            catch (System.Exception ex)
            {
                // ViewFailedException thrown inside XmlProcessConfig for a required tag also lands
                // here and is rewrapped with its own message, without hiding the view.
                throw new ViewFailedException(ex.Message);
            }
        }

        //<summary>
        //this is where the events are registered for the 
        //profile application, at this point they are the only ones it knows 
        //about
        //</summary>
        public void InitEvents(IProfileEvents events)
        {
            // The hub is stored before the handlers are registered, so click handlers and InitData
            // can broadcast and hand it to sub-views.
            m_profileEvents = events;

            // Close unregisters exactly this list; any handler added here has to be removed there
            // as well.
            events.NewProfileData.Register(Event_NewProfileData);
            events.ShiftStateSelectionChange.Register(Event_ShiftstateSelectionChange);
            events.ControlDataChange.Register(Event_ControlDataChanged);
            events.ShiftStateDeleted.Register(Event_ShiftStateDeleted);
            events.ShiftStateAdded.Register(Event_ShiftStateAdded);
            events.EditorLostFocus.Register(Event_EditorLostFocus);
            events.ProfileButtonActivatedChanged.Register(Event_ProfileButtonActivatedChanged);
            events.Command_SaveasProfile.Register(Event_SaveAsProfile);
            events.ViewButtonActivatedChanged.Register(Event_ViewButtonState);
        }

        /// <summary>
        /// Unregisters this view's event handlers from the host, stops the rotation and hover
        /// timers, and logs the close.
        /// </summary>
        public void Close()
        {
            // Uses the hub stored by InitEvents, so Close assumes InitEvents has run.
            m_profileEvents.NewProfileData.Unregister(Event_NewProfileData);
            m_profileEvents.ShiftStateSelectionChange.Unregister(Event_ShiftstateSelectionChange);
            m_profileEvents.ControlDataChange.Unregister(Event_ControlDataChanged);
            m_profileEvents.ShiftStateDeleted.Unregister(Event_ShiftStateDeleted);
            m_profileEvents.ShiftStateAdded.Unregister(Event_ShiftStateAdded);
            m_profileEvents.EditorLostFocus.Unregister(Event_EditorLostFocus);
            m_profileEvents.ProfileButtonActivatedChanged.Unregister(Event_ProfileButtonActivatedChanged);
            m_profileEvents.Command_SaveasProfile.Unregister(Event_SaveAsProfile);
            m_profileEvents.ViewButtonActivatedChanged.Unregister(Event_ViewButtonState);

            // Stops both timers so that no rotation tick or hover pop-up arrives after close.
            m_timer.Stop();
            m_hoverTimer.Stop();
            PR(ViewName + ": Closed");
        }

        //<summary>
        //this is sent to us on startup, this is our view of the data played into this view
        //this is where we initialize our view
        //</summary>
        public void InitData(BraveRia.Schema.SD.Profile profile, BraveRia.Schema.SD.Controller controller)
        {
            // Loads the profile through the same path as a NewProfileData event; this fills
            // m_controlList and m_profile, which the loop below uses.
            Event_NewProfileData(new NewProfileDataArgs(profile, controller));

            // Creates one ViewCell per control and attaches it to every section with the same hid
            // on every page, so one cell is shared across pages. A control with no matching
            // section still gets a cell, but it is not attached anywhere.
            foreach (NodeControl control in m_controlList.Controls)//	iterate each NodeControl in the list
            {
                ViewCell newView = new ViewCell(control.Hid);

                // The cell gets the hub before its data so that its own InitData can use events.
                newView.InitEvents(m_profileEvents); //sub-controls need event access as well
                newView.InitData(m_profile, m_controller);
                foreach (KeyValuePair<int, ActiveImage> pair in m_activeImage)
                {
                    foreach (ActiveSection activeSection in pair.Value.activeSection)
                    {
                        if (activeSection.hid == control.Hid)
                        {
                            activeSection.SetCellData(newView);  //cell information
                            newView.parent = BmpPanel;
                        }
                    }
                }
            }
        }

        #endregion
        #region Properties Of The View
        /// <summary>
        /// Starts as the localised view name; PR prefixes every log line with it.
        /// </summary>
        private string m_Name = Pr0fileEditorForms.Localize.RotationalView;

        public string ViewName
        {
            get
            {
                return m_Name;
            }
            set
            {
                // Logs both the old and the new name before switching.
                PR("<" + m_Name + "> now known as <" + value + ">");
                m_Name = value;
            }
        }

        //<summary>
        //Users can implement this thier own way, and return a bitmap to use
        //for diplaying in the tools window.
        //</summary>
        public Icon ViewIcon
        {
            // Returns the assigned icon if there is one; otherwise it builds a new Icon from the
            // embedded resource on every get.
            get
            {
                if (iNewIcon != null)
                {
                    return iNewIcon;
                }
                else
                {
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    return new Icon(myAssembly.GetManifestResourceStream("RotationalView.rotational.ico"));
                }
            }
            set
            {
                iNewIcon = value;
            }
        }
        #endregion

        #region ProfileView Methods
        /// <summary>
        /// Chooses the controller's first shift as the default, but only when none is selected. If
        /// the first child's runtime type is named NotSavedNode, or it is not a Shift, the state
        /// stays null.
        /// </summary>
        private void InitShiftState()
        {
            if (m_shiftstate == null)
            {
                ShiftList shiftList = m_controller.FindChildRecursive(ShiftList.StaticTag) as ShiftList;
                if (shiftList != null)
                {
                    BraveRia.Base shiftState = null;
                    if (shiftList.NChildren > 0)
                    {
                        shiftState = shiftList.GetChild(0);
                    }
                    if (shiftState != null)
                    {
                        Type type = shiftState.GetType();
                        // The type is recognised by its name string, so this test follows any
                        // rename of that class.
                        if (type.Name != "NotSavedNode")
                        {
                            m_shiftstate = shiftState as Shift;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Empty string when no profile is loaded, so the label shows blank rather than failing.
        /// </summary>
        private string m_profileName { get { return (m_profile == null) ? string.Empty : m_profile.Name; } }
        //profileButtonActivatedChanged
        private void Event_ProfileButtonActivatedChanged(ProfileButtonActivatedChanged args)
        {
            // Events that arrive before the config has created the buttons are ignored.
            if (m_activateButton == null)
            {
                return;
            }
            // The activated flag enables or disables the activate and test buttons together.
            m_activateButton.Enabled = args.Activated;
            m_testButton.Enabled = args.Activated;
        }
        private void Event_SaveAsProfile(NoArgs args)
        {
            // Re-reads the name after a save-as and repaints the label.
            m_profileTextSection.Text = m_profileName;
            m_profileTextSection.Invalidate();
        }
        private void Event_ViewButtonState(ViewButtonActivatedChanged args)
        {
            // The host decides whether the views button can be used.
            m_viewsButton.Enabled = args.Activated;
        }
        /// <summary>
        /// Disables, on every page, each hotspot whose hid appears in the shift-selection button
        /// list and enables all the others. A null list leaves every section as it was.
        /// </summary>
        private void SetActivePageSectionState()
        {
            ShiftList shiftList = m_controller.FindChildRecursive(ShiftList.StaticTag) as ShiftList;
            List<uint> activeShiftButtonList = SDDataManipulation.GetShiftSelectionButtonList(shiftList);
            if (activeShiftButtonList == null)
            {
                return;
            }
            foreach (KeyValuePair<int, ActiveImage> pair in m_activeImage)
            {
                foreach (ActiveSection activeSection in pair.Value.activeSection)
                {
                    // The hid is cast to uint to match the list's element type.
                    if (activeShiftButtonList.Contains((uint)activeSection.hid))
                    {
                        activeSection.Disabled(true);
                    }
                    else
                    {
                        activeSection.Disabled(false);
                    }
                }
            }
        }
        /// <summary>
        /// Gives the shifts to buttons in list order and puts every Shift in the combo box. Zero or
        /// one shift shows neither. More shifts than buttons shows only the combo box. Otherwise
        /// each button with a shift is shown. With 3 buttons: 2 shifts shows two buttons, and 5
        /// shifts shows only the combo box.
        /// </summary>
        private void UpdateShiftstateButtons(ShiftList shifts)
        {
            int shiftIndex = 0;
            foreach (FlatButtonShift shiftButton in m_shiftButtons)
            {
                shiftButton.Visible = false;
                shiftButton.shiftState = null;
                shiftButton.Enabled = false;
            }
            m_shiftButtonOverflow.Visible = false;
            m_shiftButtonOverflow.Items.Clear();
            // Children that are not Shift are skipped and do not take a button slot.
            foreach (BraveRia.Base state in shifts)
            {
                Shift shiftState = state as Shift;
                if (shiftState != null)
                {
                    m_shiftButtonOverflow.Items.Add(shiftState);
                    if (m_shiftButtons.Count > shiftIndex)
                    {
                        FlatButtonShift shiftButton = m_shiftButtons[shiftIndex];
                        shiftButton.textOnButton = shiftState.Name;
                        // The button stays hidden and disabled for now; it is shown only once the
                        // total count is known.
                        shiftButton.Visible = false;
                        shiftButton.shiftState = shiftState;
                        shiftButton.Enabled = false;
                        ++shiftIndex;
                    }
                    else
                    {
                        // Shifts beyond the button count are still counted, which is how overflow
                        // is detected below.
                        ++shiftIndex;
                    }
                }
            }
            // A single shift needs no selector, so nothing is shown.
            if (shiftIndex > 1)
            {
                if (shiftIndex > m_shiftButtons.Count)
                {
                    m_shiftButtonOverflow.Visible = true;
                    m_shiftButtonOverflow.Enabled = true;
                }
                else
                {
                    foreach (FlatButtonShift shiftButton in m_shiftButtons)
                    {
                        if (shiftButton.shiftState != null)
                        {
                            shiftButton.Visible = true;
                            shiftButton.Enabled = true;
                        }
                    }
                }
            }
            // Assigning the property to itself runs its setter again, which highlights the current
            // shift on the buttons and combo items just assigned.
            m_shiftstate = m_shiftstate;    // Call the code to update the shift state buttons. :\
        }
        private void ShiftButton_Click(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            // Only buttons that carry a shift can broadcast a change.
            FlatButtonShift newbutton = sender as FlatButtonShift;
            if (newbutton == null)
            {
                return;
            }
            if (newbutton.shiftState == null)
            {
                return;
            }
            // Only broadcasts; m_shiftstate changes when the host sends the selection event back
            // to Event_ShiftstateSelectionChange.
            if (newbutton.shiftState.Guid != m_shiftstate.Guid)
            {
                m_profileEvents.ShiftStateSelectionChange.Broadcast(new ShiftStateSelectionChangeArgs(newbutton.shiftState));
            }
        }
        private void ShiftButtonOverflow_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (m_profileEvents != null)
            {
                // The combo box holds only Shift objects, so its selected item can be cast
                // directly.
                m_profileEvents.ShiftStateSelectionChange.Broadcast(new ShiftStateSelectionChangeArgs((Shift)m_shiftButtonOverflow.SelectedItem));
            }
        }
        private void Event_ShiftStateDeleted(ShiftStateDeletedArgs e)
        {
            // Uses the stored list object rather than fetching it again from the controller, then
            // refreshes the hotspot states and the buttons.
            SetActivePageSectionState();
            UpdateShiftstateButtons(m_shiftList);
        }
        private void Event_ShiftStateAdded(ShiftStateAddedArgs e)
        {
            SetActivePageSectionState();
            UpdateShiftstateButtons(m_shiftList);
        }
        //<summary>
        //Event that is send to us initializes the UI, or paint...
        //this is where we call the device layer for UI data,
        //this will use the UI enumeration provided by the device layer
        //this packet should contain the data needed to initialize our UI with the correct data
        //</summary>
        public void Event_NewProfileData(NewProfileDataArgs args)
        {
            // m_controller is set first because the control list and shift list are taken from it,
            // and the m_shiftList setter reads it again.
            m_controller = args.Controller;
            m_controlList = m_controller.FindChildRecursive(ControlList.StaticTag) as ControlList;
            m_profile = args.Profile;
            m_commandList = m_profile.FindChildRecursive(CommandList.StaticTag) as CommandList;
            // Assigning through the property starts the full shift refresh; it runs after
            // m_controller is set, which InitShiftState and SetActivePageSectionState both need.
            m_shiftList = m_controller.FindChildRecursive(ShiftList.StaticTag) as ShiftList;

            // Ends by running the control-data handler, which updates the profile label and
            // repaints.
            Event_ControlDataChanged(new ControlDataChangeArgs(args.Controller));
        }

        //<summary>
        //sent to us once the gui is initialized, we could receive more sent as an update, but will only
        //be for device data changing.
        //</summary>
        private void Event_ControlDataChanged(ControlDataChangeArgs args)
        {
            // The label is always updated, but repainting happens only when visible; a hidden view
            // repaints when it is shown.
            m_profileTextSection.Text = m_profileName;
            if (Visible)
            {
                BmpPanel.Invalidate();
                Invalidate();
            }
        }

        private void Event_EditorLostFocus(EventArgs args)
        {

        }

        private void Event_ShiftstateSelectionChange(ShiftStateSelectionChangeArgs args)
        {
            // Called with the host-confirmed selection. Setting the property highlights the
            // buttons, and the repaint lets GetCommandName show the commands for the new shift.
            PR(ViewName + ": New shift state: " + args.ShiftState.Name);
            m_shiftstate = args.ShiftState;
            SetActivePageSectionState();
            BmpPanel.Invalidate();
        }
        #endregion

        #endregion

        //<summary>
        //When the mouse moves around the device change the image
        //to show the correct highlight for the area of the image that the mouse is 
        //hitting
        //</summary>
        private void View_MouseMove(object sender, MouseEventArgs e)
        {
            // While an in-place editor is open, mouse moves neither rotate nor hover.
            if (InplaceEditManager.Instance.Active)
            {
                return;
            }
            if (m_dragging)	//	rotate the 3d image happens in the drag operation
            {
                // Horizontal movement builds up across events until it is large enough to turn.
                mouseMoveDiff += (e.X - mouseLastX);	//	difference between this point and the last
                int measureMouseMoveDiff;
                // Absolute value of the accumulated movement.
                if (mouseMoveDiff < 0)
                {
                    measureMouseMoveDiff = mouseMoveDiff * (-1);
                }
                else
                {
                    measureMouseMoveDiff = mouseMoveDiff;
                }

                // Strictly greater, so exactly 10 pixels does not turn yet.
                if (measureMouseMoveDiff > mouseDistToRotation)
                {
                    // Whole steps only. For example, 27 pixels gives 2 steps.
                    int steps = (int)((float)measureMouseMoveDiff / (float)mouseDistToRotation);	//	steps > 0

                    if (steps == 0)
                    {
                        return;
                    }
                    // Moving right turns in the negative direction, moving left in the positive
                    // direction.
                    int direction = (mouseMoveDiff > 0) ? -1 : 1;	//	calc direction to turn

                    Rotate(direction, steps);	//	turn so many steps

                    //	We left some mouse movement left already
                    if (mouseMoveDiff > 0)
                    {
                        // Only the pixels used are removed and the sign is kept, so 27 leaves 7
                        // and -27 leaves -7.
                        mouseMoveDiff -= steps * mouseDistToRotation;
                    }
                    else
                    {
                        mouseMoveDiff += steps * mouseDistToRotation;
                    }
                    // While dragging, GetActiveImage returns null, so the repaint shows the bare
                    // frame without hotspots.
                    BmpPanel.Invalidate();
                }
            }
            // Updated on every move so the next difference is measured from this point.
            mouseLastX = e.X;

            // Hover handling runs only while the page is at rest and the event comes from the
            // panel, whose coordinates match the hotspot rectangles.
            if (m_currentActiveImage != null)
            {
                if (sender == BmpPanel)
                {
                    int previousActive = 0;

                    foreach (ActiveSection activeSection in m_currentActiveImage.activeSection)
                    {
                        // Each section that reports a needed redraw for this point has only its
                        // own rectangle invalidated.
                        if (activeSection.HitTestRequiresRedraw(e.Location))
                        {
                            BmpPanel.Invalidate(activeSection.hitRectange);
                        }
                    }
                    // Looks for a section that is active and already showing its cell data.
                    foreach (ActiveSection activeSection in m_currentActiveImage.activeSection)
                    {
                        if (activeSection.drawState == ActiveSection.State.active && activeSection.cellDataVisible)
                        {
                            previousActive = activeSection.hid;
                            break;
                        }
                    }
                    // While one section is popped up, every other active section is forced
                    // inactive, so only one stays highlighted.
                    if (previousActive != 0)
                    {
                        foreach (ActiveSection activeSection in m_currentActiveImage.activeSection)
                        {
                            if (activeSection.hid != previousActive && activeSection.drawState == ActiveSection.State.active)
                            {
                                activeSection.drawState = ActiveSection.State.inactive;
                            }
                        }
                    }
                    else
                    {
                        // With nothing popped up, the first active section becomes current and the
                        // hover timer starts counting toward showing it.
                        foreach (ActiveSection activeSection in m_currentActiveImage.activeSection)
                        {
                            if (activeSection.drawState == ActiveSection.State.active)
                            {
                                m_currentActiveSection = activeSection;
                                m_hoverTimer.Start();
                                break;
                            }
                        }
                    }
                }
            }
        }

        //<summary>
        //when the mouse comes down we need to flip the highlight to the active
        //colours of the control
        //</summary>
        private void View_MouseDown(object sender, MouseEventArgs e)
        {
            // A click first closes any open in-place editor.
            if (InplaceEditManager.Instance.Active)
            {
                InplaceEditManager.Instance.Close(true);
            }
            // Middle or right button starts a drag. The animation stops, the current section is
            // unhighlighted, and the cursor changes to the left-right arrow.
            if ((e.Button == MouseButtons.Middle) || (e.Button == MouseButtons.Right))
            {
                if (m_currentActiveSection != null)
                {
                    m_currentActiveSection.drawState = ActiveSection.State.inactive;
                }

                m_timer.Stop();

                m_dragging = true;
                Cursor = Cursors.SizeWE;       // Cursor changes to horizontal arrow bi-directional   
                BmpPanel.Invalidate(); // Redraw the screen, bitmap shouldn't draw.
            }
            if (e.Button == MouseButtons.Left)
            {
                // A left click during an animation snaps to the nearest page instead of clicking a
                // hotspot.
                if (m_timer.Enabled)
                {
                    RotateToNearestPage();
                    return;
                }
                if (m_currentActiveImage != null)
                {
                    if (m_currentActiveSection != null)
                    {
                        // Only an active section with a cell attached by InitData takes the click.
                        if (m_currentActiveSection.drawState == ActiveSection.State.active && m_currentActiveSection.cellData != null)
                        {
                            m_currentActiveSection.HitTest(e.Location);
                            // lastSection is read right after HitTest runs on this click point. A
                            // cell area passes the click to the cell, a header opens its menu, and
                            // any other area does nothing.
                            switch (m_currentActiveSection.lastSection)
                            {
                                case ActiveSection.Section.cell:
                                    m_currentActiveSection.cellData.MouseClickInCell(e);
                                    break;
                                case ActiveSection.Section.header:
                                    m_currentActiveSection.cellData.ShowRightClickMenu(e);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        //<summary>
        //this is where we switch off the highlighted state of the current
        //control
        //</summary>  
        private void View_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the drag button snaps to the nearest page.
            if ((e.Button == MouseButtons.Middle) || (e.Button == MouseButtons.Right))
            {
                RotateToNearestPage();
            }
        }

        /// <summary>
        /// Ends any drag and finds the page button with the shortest distance either way round; on
        /// a tie the first button found is kept. With 12 frames at frame 7 and pages 0, 3, 6 and 9,
        /// page 6 wins with a subtract distance of 1.
        /// </summary>
        private void RotateToNearestPage()
        {
            int shortestDistance = int.MaxValue;

            FlatButtonView shortestButton = null;
            int distance;
            m_dragging = false;             // Dragging view is now over.
            Cursor = Cursors.Default;            // Cursor changes back to normal.
            // Buttons with a negative page turn the view rather than name a page, so they are
            // skipped.
            foreach (FlatButtonView view in m_viewButtons)
            {
                if (view.page >= 0)
                {
                    distance = rotationDistanceSubtract(m_rotation, view.page);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        shortestButton = view;
                    }

                    distance = rotationDistanceAdd(m_rotation, view.page);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        shortestButton = view;
                    }
                }
            }

            // With no page buttons configured, the drag simply ends where it stopped.
            if (shortestButton == null)
            {
                return;
            }
            if (m_rotation != shortestButton.page)
            {
                // Rotation_Button_Click works out the direction and starts the timer; the extra
                // Start keeps it running.
                Rotation_Button_Click(shortestButton, new EventArgs());
                m_timer.Start();
            }
            // If no turn was needed, the repaint brings back the hotspots hidden during the drag.
            if (!m_timer.Enabled)
            {
                BmpPanel.Invalidate();
            }
        }

        private void BmpPanel_Paint(object sender, PaintEventArgs pea)
        {
            //draw everything
            //clip against the paint regions
            if (!Visible)
            {
                return;
            }
            // A frame index with no loaded bitmap, such as a gap in the sequence ids, is logged
            // and not drawn.
            if (m_rotationImage[m_rotation] != null)
            {
                pea.Graphics.DrawImage(m_rotationImage[m_rotation], m_imgPoint);    //	draw the 3d rotation image
            }
            else
            {
                PR("Rotation number: " + m_rotation + " missing!");
            }
            // Refreshed on each paint, so mouse handling always uses the set for the frame last
            // drawn.
            m_currentActiveImage = GetActiveImage();
            if (m_currentActiveImage != null)
            {
                // Two passes: inactive sections first, then active ones, so a highlighted section
                // is drawn on top.
                foreach (ActiveSection activeSection in m_activeImage[m_rotation].activeSection)
                {//draw section shadow
                    // The clip test means partial invalidations from hovering repaint only the
                    // sections they touch.
                    if (pea.ClipRectangle.IntersectsWith(activeSection.hitRectange) && activeSection.drawState != ActiveSection.State.active)
                    {
                        activeSection.Paint(pea.Graphics, GetCommandName(activeSection.hid));	//	actual known hotspot button from the xml
                    }
                }
                foreach (ActiveSection activeSection in m_activeImage[m_rotation].activeSection)
                {//draw section normal
                    if (pea.ClipRectangle.IntersectsWith(activeSection.hitRectange) && activeSection.drawState == ActiveSection.State.active)
                    {
                        activeSection.Paint(pea.Graphics, GetCommandName(activeSection.hid));	//	actual known hotspot button from the xml
                    }
                }
            }
        }

        /// <summary>
        /// Works out a hotspot's caption from the current shift. It returns empty when there is no
        /// command list or shift, or when the hid is not a programmable control. An unprogrammed
        /// control with a fallback uses the fallback, and a programmed one is looked up by
        /// Command(1).
        /// </summary>
        private string GetCommandName(int hid)
        {
            string commandName = string.Empty;
            if (m_commandList == null || m_shiftstate == null)
            {//	dont do work in vain
                return commandName;
            }
            // Hotspot ids are stored as int but controls are found by uint.
            ControlProgrammable control = m_shiftstate.FindControl((uint)hid) as ControlProgrammable;

            if (control == null)
            {//	dont do work in vain
                return commandName;
            }
            if (!control.Programmed && control.RoleFallbackEndPoint != null)
            {//	Check Fallback
                control = control.RoleFallbackEndPoint;
            }

            if (control.Programmed)
            {
                Command cmd = SDDataManipulation.FindCommand(m_commandList, control.Command(1));

                if (cmd != null)
                {
                    commandName = cmd.Name;
                }
            }
            return commandName;
        }

        //<summary>
        //gets the current active images depending on where were positioned etc
        //</summary>
        private ActiveImage GetActiveImage()
        {
            // Hotspots exist only at rest: returns null while animating, while dragging, or when
            // the frame has no active image entry.
            if (!m_timer.Enabled && !m_dragging)
            {
                if (m_activeImage.ContainsKey(m_rotation))
                {
                    return m_activeImage[m_rotation];
                }
            }
            return null;
        }

        private void View_SizeChanged(object sender, EventArgs e)
        {
        }

        private void View_DragDrop(object sender, DragEventArgs e)
        {
            // Only file drops onto a current section are handled.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (m_currentActiveSection == null)
                {
                    return;
                }
                Array paths = (System.Array)e.Data.GetData(DataFormats.FileDrop, false);
                // When several files are dropped, only the first is taken, as a full path.
                string item = Path.GetFullPath(((string[])paths)[0]);

                if (item != null)
                {
                    item = ResolveLink(item);
                }
            }
        }
        /// <summary>
        /// Paths ending in .lnk are replaced by the shortcut's target, read through the Windows
        /// Script Host shortcut object. The extension test is case-sensitive, so .LNK is returned
        /// unchanged, as is every other path.
        /// </summary>
        private string ResolveLink(string link)
        {
            if (Path.GetExtension(link) == ".lnk")
            {
                IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShellClass();
                IWshRuntimeLibrary.WshShortcut sc =
                  (IWshRuntimeLibrary.WshShortcut)
                    wsh.CreateShortcut(link);
                link = sc.TargetPath;
            }
            return link;
        }

        private void View_DragOver(object sender, DragEventArgs e)
        {
            // Cursor.Position is in screen coordinates, so it is converted to panel coordinates
            // before hit-testing.
            Point mousePos = BmpPanel.PointToClient(Cursor.Position);
            // Drag movement is passed through the mouse-move logic so that hotspots highlight
            // under a drag, which only happens for panel events.
            View_MouseMove(sender, new MouseEventArgs(MouseButtons.None, 0, mousePos.X, mousePos.Y, 0));

            if (m_currentActiveImage != null)
            {
                // While the page is at rest the drop effect starts as None, and nothing in this
                // method raises it.
                e.Effect = DragDropEffects.None;
                if (m_currentActiveSection != null)
                {
                    if (m_currentActiveSection.HitTest(new Point(mousePos.X, mousePos.Y)))
                    {
                        if (e.Data.GetDataPresent(DataFormats.FileDrop))
                        {
                            Array paths = (System.Array)e.Data.GetData(DataFormats.FileDrop, false);
                        }
                    }
                }
            }
        }

        #region Debug Output
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Hiding the view stops any animation where it is.
            if (!Visible)
            {
                m_timer.Stop();
                return;
            }

            if (m_profileEvents != null)
            {
                // On show, the host is told to hide its tool strip.
                m_profileEvents.ToolStripVisible.Broadcast(new ToolStripVisibleArgs(false));
            }

            //start animating the rotation so it animates dependent on the rotational view to show!
            if (m_rotationToPage == m_rotation)
            {
                return;
            }
            m_timer.Start();
        }

        //<summary>
        //every device needs an internal way of sending debug output, this is installed in the app
        //application and then a method of writing lines is expored within this class, or interface
        //to the application.
        //</summary>
        void PR(string Msg)
        {
            // Every line goes to the debug output prefixed with the view name.
            zalvazoDebug.WriteLine(ViewName + ": " + Msg);
        }

        #endregion

        #region Graphics designer xml

        #region rotational view xml
        // this view is a typical rotary view type device
        // it needs a 3D image for background, a single overlay and
        // sections marked to have an overlay if the mouse enters the region
        // icons for interface access and colours of controls require 
        // changing

        //<summary>
        //reads the xml config files contents
        //</summary>
        private void XmlProcessConfig(Stream streamData, IGetStreamData resources)
        {
            // The parse order matters. Fonts come before anything that builds a font, the
            // background sets the view size, and the setup image feeds the labels and sections.
            // Missing required parts throw ViewFailedException, and the optional readers run in
            // between.
            XmlDocument xmlOrigDoc = new XmlDocument();
            xmlOrigDoc.Load(streamData);

            if (!xmlOrigDoc.HasChildNodes)
            {
                throw new ViewFailedException("Error in XML no child nodes found");
            }

            // Fonts are read before any label, button or active image asks m_fonts for one.
            m_fonts.XmlReadFonts(xmlOrigDoc, resources);

            if (!XmlReadImagePos(xmlOrigDoc))
            {
                throw new ViewFailedException("Error in XML no imagepos found");
            }
            m_backgroundImage = XmlReadBackground(xmlOrigDoc, resources, "background");

            if (m_backgroundImage == null)
            {
                throw new ViewFailedException("Error in XML no background tag found");
            }
            // The view takes the background's size; Initialize then sizes the panel to match.
            Size = m_backgroundImage.Size;
            // A second image that the labels and gfx sections cut their backgrounds from.
            Bitmap setupImage = XmlReadBackground(xmlOrigDoc, resources, "gfxresourceimage");

            if (setupImage == null)
            {
                throw new ViewFailedException("Error in XML no gfxresourceimage tag found");
            }
            // Returns true when there are no image tags, so only a frame that failed to load fails
            // this test.
            if (!XmlReadRotationalImages(xmlOrigDoc, resources))
            {
                throw new ViewFailedException("Error in XML no images tag found");
            }
            XmlReadViewIcons(xmlOrigDoc, resources);
            XmlReadChangeView(xmlOrigDoc, resources);
            XmlReadShiftstateConfig(xmlOrigDoc, resources);

            // Fails when an ActiveImage constructor throws GeneralException.
            if (!XmlReadActiveImages(xmlOrigDoc, resources))
            {
                throw new ViewFailedException("Error in XML, could not read all of the active images");
            }
            if (!XmlReadSettingsButtons(xmlOrigDoc, resources))
            {
                throw new ViewFailedException("Error in XML, the settings node has errors");
            }

            // XmlReadButton returns null when a tag is missing, so the Click hookup below throws,
            // and Initialize reports that as a config error; all seven button tags are effectively
            // required.
            m_saveButton = XmlReadButton(xmlOrigDoc, resources, "savebutton", Pr0fileEditorForms.Localize.ToolStrip_Save, Pr0fileEditorForms.Localize.ToolStrip_Save);
            m_saveButton.Click += new EventHandler(Click_saveButton);
            Controls.Add(m_saveButton);

            m_openButton = XmlReadButton(xmlOrigDoc, resources, "openbutton", Pr0fileEditorForms.Localize.ToolStrip_Open, Pr0fileEditorForms.Localize.ToolStrip_Open);
            m_openButton.Click += new EventHandler(Click_openButton);
            Controls.Add(m_openButton);

            m_testButton = XmlReadButton(xmlOrigDoc, resources, "testbutton", Pr0fileEditorForms.Localize.ToolStrip_TestProfile, Pr0fileEditorForms.Localize.Test);
            m_testButton.Click += new EventHandler(Click_testButton);
            Controls.Add(m_testButton);

            m_newButton = XmlReadButton(xmlOrigDoc, resources, "newbutton", Pr0fileEditorForms.Localize.ToolStrip_New, Pr0fileEditorForms.Localize.ToolStrip_New);
            m_newButton.Click += new EventHandler(Click_newButton);
            Controls.Add(m_newButton);

            m_saveasButton = XmlReadButton(xmlOrigDoc, resources, "saveasbutton", Pr0fileEditorForms.Localize.ToolStrip_SaveAs, Pr0fileEditorForms.Localize.SaveAs);
            m_saveasButton.Click += new EventHandler(Click_saveasButton);
            Controls.Add(m_saveasButton);

            m_activateButton = XmlReadButton(xmlOrigDoc, resources, "activatebutton", Pr0fileEditorForms.Localize.Pr0file, Pr0fileEditorForms.Localize.Pr0file);
            m_activateButton.Click += new EventHandler(Click_activateButton);
            Controls.Add(m_activateButton);

            m_viewsButton = XmlReadButton(xmlOrigDoc, resources, "viewsbutton", Pr0fileEditorForms.Localize.ToolStrip_Views, Pr0fileEditorForms.Localize.ToolStrip_Views);
            m_viewsButton.Click += new EventHandler(Click_viewButton);
            Controls.Add(m_viewsButton);

            // A missing label tag yields a default label, and localised text is assigned after
            // reading.
            m_profileText = XmlReadGfxLabel(xmlOrigDoc, setupImage, "profiletext");
            m_activateText = XmlReadGfxLabel(xmlOrigDoc, setupImage, "activatetext");
            m_loadedProfileText = XmlReadGfxLabel(xmlOrigDoc, setupImage, "loadedprofiletext");
            m_profileText.Text = Pr0fileEditorForms.Localize.Profile;
            m_activateText.Text = Pr0fileEditorForms.Localize.Activate;
            m_loadedProfileText.Text = Pr0fileEditorForms.Localize.LoadedProfile;
            Controls.Add(m_profileText);
            Controls.Add(m_activateText);
            Controls.Add(m_loadedProfileText);

            // Starts with the current profile name, which is empty before any data arrives.
            m_profileTextSection = XmlReadGfxLabel(xmlOrigDoc, setupImage, "profiletextarea");
            m_profileTextSection.Text = m_profileName;
            Controls.Add(m_profileTextSection);

            // Controls added later sit lower in the z-order, so these sections, and the panel
            // added later in Initialize, lie behind the buttons and labels.
            if (!XmlReadGfxSection(xmlOrigDoc, setupImage))
            {
                throw new ViewFailedException("Error in XML, error in gfxsection");
            }
        }

        /// <summary>
        /// Each gfxsection becomes a transparent UserControl placed at torectangle, whose
        /// background is cut from the setup image at fromrectangle; both rectangles must be
        /// non-empty.
        /// </summary>
        private bool XmlReadGfxSection(XmlDocument xmlDoc, Bitmap setupImage)
        {
            if (setupImage == null)
            {
                return false;
            }
            XmlNodeList gfxRegions = xmlDoc.GetElementsByTagName("gfxsection");

            if (gfxRegions == null)
            {
                return true;        // Return true because there could just be no sections, as they are optional
            }
            if (gfxRegions.Count == 0)
            {
                return true;        // Return true because there could just be no sections, as they are optional
            }

            // The rectangles are declared outside the loop, so a gfxsection that omits one reuses
            // the value from the previous section.
            System.Drawing.Rectangle fromRectangle = Rectangle.Empty;
            System.Drawing.Rectangle toRectangle = Rectangle.Empty;
            UserControl gfxSectionControl;
            foreach (XmlNode gfxRegion in gfxRegions)
            {
                gfxSectionControl = new UserControl();
                for (int childNode = 0; childNode < gfxRegion.ChildNodes.Count; ++childNode)
                {
                    XmlNode n = gfxRegion.ChildNodes[childNode];
                    string name = n.Name.ToLower();
                    switch (name)
                    {
                        case "fromrectangle":
                            fromRectangle = XmlHelpers.ReadRectangle(n);
                            break;

                        case "torectangle":
                            toRectangle = XmlHelpers.ReadRectangle(n);
                            break;
                        case "anchor":
                            gfxSectionControl.Anchor = XmlHelpers.ReadAnchorNode(n);
                            break;
                    }
                }
                if (fromRectangle != Rectangle.Empty && toRectangle != Rectangle.Empty)
                {
                    gfxSectionControl.Location = new Point(toRectangle.X, toRectangle.Y);
                    gfxSectionControl.Size = new Size(toRectangle.Width, toRectangle.Height);
                    // Clone copies that region into a new bitmap, which is then scaled into the
                    // control's bounds as its background.
                    gfxSectionControl.BackgroundImage = setupImage.Clone(fromRectangle, setupImage.PixelFormat);
                    gfxSectionControl.BackColor = Color.Transparent;
                    Controls.Add(gfxSectionControl);
                }
            }
            return true;
        }

        //<summary>
        //Reads the rotation image sequence of Bitmaps each has an id which gives this list order.
        //the empty bitmaps ensures the bitmap index is equal to the id, so they may not be empty really :)
        //</summary>
        private bool XmlReadRotationalImages(XmlDocument xmlDoc, IGetStreamData resources)
        {
            // Two passes: the first finds the highest sequence id to size the array, the second
            // loads each file at index = id. Ids 0, 1, 2 and 5 give 6 slots with 3 and 4 empty,
            // and all 6 count as frames when wrapping.
            bool result = true;
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("image");

            if (nodeList != null && nodeList.Count > 0)
            {
                XmlAttribute imageSequence;
                int maxSequence = 0;
                int sequence;
                foreach (XmlNode node in nodeList)
                {
                    imageSequence = node.Attributes["sequence"];
                    // A missing or non-numeric sequence attribute throws here, and Initialize
                    // turns that into a view failure.
                    sequence = int.Parse(imageSequence.Value);
                    if (sequence > maxSequence)
                    {
                        maxSequence = sequence;
                    }
                }
                m_rotationImage = new Bitmap[maxSequence + 1];	// added one to make number of elements

                string fileName;
                Stream imageData;

                foreach (XmlNode node in nodeList)
                {
                    imageSequence = node.Attributes["sequence"];
                    sequence = int.Parse(imageSequence.Value);
                    fileName = node.InnerText;
                    // An empty name or a missing resource leaves that slot null; the paint handler
                    // logs it.
                    if (fileName.Length > 0)
                    {
                        imageData = resources.OpenStream(fileName);
                        if (imageData != null)
                        {
                            m_rotationImage[sequence] = new Bitmap(imageData);
                            if (m_rotationImage[sequence] == null)
                            {
                                result = false;
                            }
                        }
                    }
                }
            }
            return result;
        }

        //<summary>
        //Reads the image position
        //</summary>
        private bool XmlReadImagePos(XmlDocument xmlDoc)
        {
            // Only the first imagepos is used, as the top-left corner of every rotation frame.
            bool result = false;
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("imagepos");

            if (nodeList != null && nodeList.Count > 0)
            {
                m_imgPoint = XmlHelpers.ReadPoint(nodeList[0]);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Child tags apply in document order. A style before the font is kept and applied when the
        /// font is made; a style after the font rebuilds the existing font with that style.
        /// </summary>
        private GfxLabel XmlReadGfxLabel(XmlDocument xmlDoc, Bitmap setupImage, string parentNodeName)
        {
            GfxLabel lableGfx = new GfxLabel();
            FontStyle textStyle = FontStyle.Regular;
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName(parentNodeName);

            if (nodeList != null && nodeList.Count > 0)
            {
                XmlNode node = nodeList[0];
                Rectangle fromRectangle = Rectangle.Empty;
                Rectangle toRectangle = Rectangle.Empty;
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode reading = node.ChildNodes[i];
                    string readingName = reading.Name.ToLower();
                    switch (readingName)
                    {
                        case "textrectangle":
                            lableGfx.textRectangle = XmlHelpers.ReadRectangle(reading);
                            lableGfx.Location = new Point(lableGfx.textRectangle.X, lableGfx.textRectangle.Y);
                            lableGfx.Size = new Size(lableGfx.textRectangle.Width, lableGfx.textRectangle.Height);
                            break;

                        case "font":
                            {
                                String fontName = reading.InnerText;
                                float fontSize = float.Parse(reading.Attributes["size"].Value);
                                Font theFont = m_fonts.CreateFont(fontName, fontSize);
                                // A Regular style means the font is used as created.
                                if (theFont != null && textStyle != FontStyle.Regular)
                                {
                                    theFont = new Font(theFont, textStyle);
                                }
                                if (theFont != null)
                                {
                                    lableGfx.Font = theFont;
                                }
                                break;
                            }
                        case "style":
                            {
                                textStyle = XmlHelpers.ReadFontStyle(reading);
                                {
                                    if (lableGfx.Font != null)
                                    {
                                        lableGfx.Font = new Font(lableGfx.Font, textStyle);
                                    }
                                }
                                break;
                            }
                        case "anchor":
                            {
                                lableGfx.Anchor = XmlHelpers.ReadAnchorNode(reading);
                                break;
                            }
                        case "fontcolour":
                        case "fontcolor":
                            lableGfx.ForeColor = XmlHelpers.ReadColorCode(reading);
                            break;

                        case "backcolor":
                        case "backcolour":
                            lableGfx.BackColor = XmlHelpers.ReadColorCode(reading);
                            break;

                        case "gfxfrom":
                            {
                                fromRectangle = XmlHelpers.ReadRectangle(reading);
                                break;
                            }
                        case "gfxto":
                            {
                                toRectangle = XmlHelpers.ReadRectangle(reading);
                                break;
                            }
                        case "toupper":
                            lableGfx.buttonTextCasing = TextCasing.UPPER;
                            break;

                        case "tolower":
                            lableGfx.buttonTextCasing = TextCasing.LOWER;
                            break;
                    }
                }

                // When both gfx rectangles exist, the position and size from gfxto replace those
                // from textrectangle, and the background is cut from the setup image.
                if (fromRectangle != Rectangle.Empty && toRectangle != Rectangle.Empty)
                {
                    lableGfx.Location = new Point(toRectangle.X, toRectangle.Y);
                    lableGfx.Size = new Size(toRectangle.Width, toRectangle.Height);
                    lableGfx.background = setupImage.Clone(fromRectangle, setupImage.PixelFormat);
                }
            }
            // Without the tag, a default unplaced label is returned, never null.
            return lableGfx;
        }

        //<summary>
        //Reads the 3D background as well, this can come from a stream or a file, this was a 
        //filesystem datastream so could come from anywhere ;)
        //</summary>
        private Bitmap XmlReadBackground(XmlDocument xmlDoc, IGetStreamData resources, string tagName)
        {
            // Uses the first matching tag's text as a resource name. Returns null when the tag is
            // missing, the name is empty, or the stream cannot be opened.
            string fileName;
            Stream imageData;
            Bitmap backGround = null;
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName(tagName);

            if (nodeList != null && nodeList.Count > 0)
            {
                fileName = nodeList[0].InnerText;
                if (fileName.Length > 0)
                {
                    imageData = resources.OpenStream(fileName);
                    if (imageData != null)
                    {
                        backGround = new Bitmap(imageData);
                    }
                }
            }
            return backGround;
        }
        #endregion       

        #region viewicon
        //
        //Views we can offer to the user
        /*
        	<viewicon imageid="0">
		        <icon pos="155,166">6dof_dpad_front_512.ico</icon>
                <default>icons/Attack3/attk_bindpop_pis_uov_2_D.png</default>
                <over>icons/Attack3/attk_bindpop_pis_uov_2_O.png</over>
                <distance>30.00</distance>
	        </viewicon>
        */

        //<summary>
        //reads the view buttons, if present, if not present they wont be created and
        //the view will not be used
        //</summary>
        private bool XmlReadViewIcons(XmlDocument xmlDoc, IGetStreamData resources)
        {
            // Each viewicon becomes a page button whose page is its imageid, and a negative id
            // gives a direction button. Without tags, m_viewButtons stays an empty array and
            // snapping does nothing. The method returns true in every case.
            XmlNodeList viewIconNodes = xmlDoc.GetElementsByTagName("viewicon");

            if (viewIconNodes != null)
            {
                if (viewIconNodes.Count > 0)
                {
                    m_viewButtons = new FlatButtonView[viewIconNodes.Count];
                    for (int index = 0; index < viewIconNodes.Count; ++index)
                    {
                        m_viewButtons[index] = new FlatButtonView();
                        XmlNode node = viewIconNodes[index];
                        XmlAttribute imageid = node.Attributes["imageid"];

                        // The imageid attribute is required; without it the read throws.
                        m_viewButtons[index].page = int.Parse(imageid.Value);

                        XmlReadButtonSettings(m_viewButtons[index], node, resources);

                        m_viewButtons[index].Click += new EventHandler(Rotation_Button_Click);

                        Controls.Add(m_viewButtons[index]);
                    }
                }
            }
            return true;
        }

        private bool XmlReadChangeView(XmlDocument xmlDoc, IGetStreamData resources)
        {
            // Each changeview tag becomes a button that carries its viewid string to the host; a
            // viewid attribute is required.
            XmlNodeList changeViewNodes = xmlDoc.GetElementsByTagName("changeview");

            if (changeViewNodes != null)
            {
                if (changeViewNodes.Count > 0)
                {
                    m_changeViewButtons = new FlatButtonWithString[changeViewNodes.Count];
                    for (int index = 0; index < changeViewNodes.Count; ++index)
                    {
                        m_changeViewButtons[index] = new FlatButtonWithString();
                        XmlNode node = changeViewNodes[index];
                        XmlAttribute viewidAttribute = node.Attributes["viewid"];

                        m_changeViewButtons[index].Value = viewidAttribute.Value;

                        XmlReadButtonSettings(m_changeViewButtons[index], node, resources);

                        m_changeViewButtons[index].Click += new EventHandler(ViewChange_Button_Click);

                        Controls.Add(m_changeViewButtons[index]);
                    }
                }
            }
            return true;
        }

        //<summary>
        //reads a button
        //</summary>
        private FlatButton XmlReadButton(XmlDocument xmlDoc, IGetStreamData resources, string buttonNode, string toolTip, string buttonText)
        {
            // Reads the first tag with this name. A textbutton child turns on the caption, with
            // ampersands replaced by spaces and the result trimmed, so "&Save" becomes "Save".
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName(buttonNode);
            FlatButton button = null;

            if (nodeList != null)
            {
                if (nodeList.Count > 0)
                {
                    button = new FlatButton();

                    XmlNode node = nodeList[0];
                    XmlReadButtonSettings(button, node, resources);
                    for (int childNode = 0; childNode < node.ChildNodes.Count; ++childNode)
                    {
                        string name = node.ChildNodes[childNode].Name.ToLower();
                        if (string.Equals(name, "textbutton"))
                        {
                            string scrubbedText = buttonText.Replace('&', ' ');
                            button.textOnButton = scrubbedText.Trim();
                        }
                    }
                    // The tooltip gets the same ampersand handling as the caption.
                    if (toolTip != null)
                    {
                        string scrubbedToolTip = toolTip.Replace('&', ' ');
                        button.ToolTipText(scrubbedToolTip.Trim());
                    }
                }
            }
            return button;
        }

        private void XmlReadShiftstateConfig(XmlDocument xmlDoc, IGetStreamData resources)
        {
            // Only runs if a shiftstates tag exists. It first removes any shift buttons already
            // added, then rebuilds them from the first shiftstates tag.
            XmlNodeList shiftNodes = xmlDoc.GetElementsByTagName("shiftstates");

            if (shiftNodes.Count > 0)
            {
                // Destroy any existing shift state buttons.
                foreach (FlatButtonShift shiftButton in m_shiftButtons)
                {
                    if (Controls.Contains(shiftButton))
                    {
                        Controls.Remove(shiftButton);
                    }
                }
                m_shiftButtons.Clear();
                // Queries the same tag again and walks the children of its first match.
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("shiftstates");

                if (nodeList != null)
                {
                    if (nodeList.Count > 0)
                    {
                        nodeList = nodeList[0].ChildNodes;
                    }
                    if (nodeList != null)
                    {
                        if (nodeList.Count > 0)
                        {
                            for (int index = 0; index < nodeList.Count; ++index)
                            {
                                XmlNode shiftStateConfig = nodeList[index];
                                switch (shiftStateConfig.Name.ToLower())
                                {
                                    // Buttons are kept in document order, which is the order in
                                    // which UpdateShiftstateButtons gives them shifts.
                                    case "shiftbutton":
                                        FlatButtonShift shiftButton = new FlatButtonShift();
                                        XmlReadButtonSettings(shiftButton, shiftStateConfig, resources);

                                        // Custom event(s).
                                        shiftButton.Click += new EventHandler(ShiftButton_Click);

                                        // Ensure the button has no listed shift state yet.
                                        shiftButton.Visible = false;
                                        // Hidden and disabled until UpdateShiftstateButtons
                                        // decides there are enough shifts to show.
                                        shiftButton.Enabled = false;

                                        // Add, and remember.
                                        Controls.Add(shiftButton);
                                        m_shiftButtons.Add(shiftButton);
                                        break;

                                    // Configures the single combo box made in the constructor; it
                                    // starts hidden and is shown only when shifts outnumber
                                    // buttons.
                                    case "overflow":
                                        for (int set = 0; set < shiftStateConfig.ChildNodes.Count; ++set)
                                        {
                                            switch (shiftStateConfig.ChildNodes[set].Name.ToLower())
                                            {
                                                case "regionrectangle":
                                                    Rectangle r = XmlHelpers.ReadRectangle(shiftStateConfig.ChildNodes[set]);
                                                    m_shiftButtonOverflow.Location = new Point(r.X, r.Y);
                                                    m_shiftButtonOverflow.Size = new Size(r.Width, r.Height);
                                                    break;
                                                case "anchor":
                                                    m_shiftButtonOverflow.Anchor = XmlHelpers.ReadAnchorNode(shiftStateConfig.ChildNodes[set]);
                                                    break;
                                                case "font":
                                                    {
                                                        String fontName = shiftStateConfig.ChildNodes[set].InnerText;
                                                        float fontSize = float.Parse(shiftStateConfig.ChildNodes[set].Attributes["size"].Value);
                                                        Font theFont = m_fonts.CreateFont(fontName, fontSize);
                                                        if (theFont != null)
                                                        {
                                                            m_shiftButtonOverflow.Font = theFont;
                                                        }
                                                        break;
                                                    }
                                                case "fontcolour":
                                                case "fontcolor":
                                                    m_shiftButtonOverflow.ForeColor = XmlHelpers.ReadColorCode(shiftStateConfig.ChildNodes[set]);
                                                    break;

                                                case "backcolour":
                                                case "backcolor":
                                                    m_shiftButtonOverflow.BackColor = XmlHelpers.ReadColorCode(shiftStateConfig.ChildNodes[set]);
                                                    break;
                                            }
                                        }
                                        m_shiftButtonOverflow.Visible = false;
                                        m_shiftButtonOverflow.Enabled = false;
                                        m_shiftButtonOverflow.Cursor = Cursors.Hand;
                                        // DropDownList allows only picking from the list, never
                                        // typing.
                                        m_shiftButtonOverflow.DropDownStyle = ComboBoxStyle.DropDownList;

                                        Controls.Add(m_shiftButtonOverflow);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        //<summary>
        //Generic function to Read the buttons as they are all about the same, there might be one
        //that is different in here...
        //</summary>
        private void XmlReadButtonSettings(FlatButton button, XmlNode node, IGetStreamData resources)
        {
            // Shared by every button type. Children set images, font, colours and position. With
            // halign right, pos is the right edge: a pos x of 500 and a width of 80 puts the
            // button at 420, using whatever Width the button has at that point.
            string childNodeName;
            Stream iconData;
            string hAlign = "left";

            for (int childNode = 0; childNode < node.ChildNodes.Count; ++childNode)
            {
                childNodeName = node.ChildNodes[childNode].Name.ToLower();
                switch (childNodeName)
                {
                    case "pos":
                        button.Location = XmlHelpers.ReadPoint(node.ChildNodes[childNode]);
                        break;

                    case "icon":
                        // Each image child names a resource; a missing stream leaves that image
                        // unset.
                        iconData = resources.OpenStream(node.ChildNodes[childNode].InnerText);
                        if (iconData != null)
                        {
                            button.icon = new Icon(iconData);
                        }
                        break;

                    case "default":
                        iconData = resources.OpenStream(node.ChildNodes[childNode].InnerText);
                        if (iconData != null)
                        {
                            button.imageDefault = new Bitmap(iconData);
                        }
                        break;

                    case "over":
                        iconData = resources.OpenStream(node.ChildNodes[childNode].InnerText);
                        if (iconData != null)
                        {
                            button.imageOver = new Bitmap(iconData);
                        }
                        break;

                    case "pressed":
                        iconData = resources.OpenStream(node.ChildNodes[childNode].InnerText);
                        if (iconData != null)
                        {
                            button.imagePressed = new Bitmap(iconData);
                        }
                        break;

                    case "disabled":
                        iconData = resources.OpenStream(node.ChildNodes[childNode].InnerText);
                        if (iconData != null)
                        {
                            button.imageDisabled = new Bitmap(iconData);
                        }
                        break;

                    case "halign":
                        hAlign = node.ChildNodes[childNode].InnerText.ToLower();
                        break;
                    case "padding":
                        button.Padding = XmlHelpers.ReadPadding(node.ChildNodes[childNode]);
                        break;
                    case "font":
                        String fontName = node.ChildNodes[childNode].InnerText;
                        // The font size attribute is required.
                        float fontSize = float.Parse(node.ChildNodes[childNode].Attributes["size"].Value);
                        Font theFont = m_fonts.CreateFont(fontName, fontSize);
                        if (theFont != null)
                        {
                            button.textFont = theFont;
                        }
                        break;

                    case "toupper":
                        button.buttonTextCasing = Zalvazo.CustomButton.CustomButton.TextCasing.UPPER;
                        break;

                    case "tolower":
                        button.buttonTextCasing = Zalvazo.CustomButton.CustomButton.TextCasing.LOWER;
                        break;

                    case "anchor":
                        button.Anchor = XmlHelpers.ReadAnchorNode(node.ChildNodes[childNode]);
                        break;

                    case "fontcolour":
                    case "fontcolor":
                        button.fontColor = XmlHelpers.ReadColorCode(node.ChildNodes[childNode]);
                        break;

                    case "style":
                        button.fontStyle = XmlHelpers.ReadFontStyle(node.ChildNodes[childNode]);
                        break;

                    case "backcolour":
                    case "backcolor":
                        button.BackColor = XmlHelpers.ReadColorCode(node.ChildNodes[childNode]);
                        break;
                }
            }

            switch (hAlign)
            {
                case "right":
                    button.Location = new Point(button.Location.X - button.Width, button.Location.Y);
                    break;

                default:
                    break;
            }
            button.Cursor = Cursors.Hand;

        }

        /// <summary>
        /// Builds a fresh dictionary of hotspot sets keyed by pageId. A GeneralException from
        /// ActiveImage is logged and makes this fail. A duplicate pageId makes Add throw, which
        /// Initialize reports.
        /// </summary>
        private bool XmlReadActiveImages(XmlDocument xmlDoc, IGetStreamData resources)
        {
            bool result = true;
            XmlNodeList nodes = xmlDoc.GetElementsByTagName("activeimage");
            if (nodes != null)
            {
                if (nodes.Count > 0)
                {
                    // Old entries are cleared before the dictionary is replaced.
                    if (m_activeImage != null)
                    {
                        m_activeImage.Clear();
                    }
                    m_activeImage = new Dictionary<int, ActiveImage>();
                    try
                    {
                        ActiveImage loadedImage;
                        foreach (XmlNode node in nodes)
                        {
                            loadedImage = new ActiveImage(node, resources, m_fonts);
                            m_activeImage.Add(loadedImage.pageId, loadedImage);
                        }
                    }
                    catch (GeneralException ex)
                    {
                        PR(ex.Message);
                        result = false;
                    }
                }
            }
            return result;
        }

        //<summary>
        //see xmlread settings buttons
        //it adds a loader button that launches an app for the controller
        //clearly this should not be here but it ended up here anyway
        //</summary>
        private bool XmlReadSettingsButtons(XmlDocument xmlDoc, IGetStreamData resources)
        {
            // Each settings tag becomes an AppLaunch button with an optional app and arguments.
            // Without an icon it shows the text Settings.
            bool result = true;
            XmlNodeList nodes = xmlDoc.GetElementsByTagName("settings");
            if (nodes != null)
            {
                if (nodes.Count > 0)
                {
                    m_settingsButtons = new AppLaunch[nodes.Count];
                    for (int index = 0; index < nodes.Count; ++index)
                    {
                        m_settingsButtons[index] = new AppLaunch();
                        Icon icon = null;
                        Point loc = Point.Empty;
                        XmlNode node = nodes[index];
                        for (int childNode = 0; childNode < node.ChildNodes.Count; ++childNode)
                        {
                            switch (node.ChildNodes[childNode].Name.ToLower())
                            {
                                case "pos":
                                    loc = XmlHelpers.ReadPoint(node.ChildNodes[childNode]);
                                    break;
                                case "icon":
                                    Stream iconData = resources.OpenStream(node.ChildNodes[childNode].InnerText);
                                    if (iconData != null)
                                    {
                                        icon = new Icon(iconData);
                                    }
                                    break;
                                case "app":
                                    m_settingsButtons[index].application = node.ChildNodes[childNode].InnerText;
                                    break;
                                case "args":
                                    m_settingsButtons[index].arguments = node.ChildNodes[childNode].InnerText;
                                    break;
                            }
                        }
                        if (icon != null)
                        {
                            m_settingsButtons[index].icon = icon;
                        }
                        else
                        {
                            m_settingsButtons[index].textOnButton = "Settings";
                        }
                        m_settingsButtons[index].Location = loc;

                        // These buttons go onto the panel rather than the view, so their pos is
                        // relative to the panel.
                        BmpPanel.Controls.Add(m_settingsButtons[index]);
                    }
                }
            }
            return result;
        }
        #endregion
        #region Button Click Events For Shift Buttons
        //<summary>
        //click events for buttons in this view.
        //these basically map the gui to the a/p/p layer
        //</summary>

        private void Click_activateButton(object sender, EventArgs e)
        {
            // Each click handler forwards one command through the hub, and ignores the click if
            // InitEvents has not run.
            if (m_profileEvents == null)
            {
                return;
            }
            // Only broadcasts the command; the button states change when
            // ProfileButtonActivatedChanged comes back.
            m_profileEvents.Command_ActivateProfile.Broadcast(new NoArgs());
        }
        private void Click_newButton(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            m_profileEvents.Command_NewProfile.Broadcast(new NoArgs());
        }

        private void Click_testButton(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            m_profileEvents.Command_TestProfile.Broadcast(new NoArgs());
        }

        private void Click_openButton(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            m_profileEvents.Command_OpenProfile.Broadcast(new NoArgs());
        }

        private void Click_saveasButton(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            // The profile label is not set here but in Event_SaveAsProfile, which is registered
            // for this same command.
            m_profileEvents.Command_SaveasProfile.Broadcast(new NoArgs());
        }

        private void Click_saveButton(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            m_profileEvents.Command_SaveProfile.Broadcast(new NoArgs());
        }

        //<summary>
        //the main container program has a stack of views that we select from, we cant handle this in the plugin not for any good reason really..
        //this button triggers an event to this effect in the listening app, we need a real reason to have the stack in this side though
        //</summary>
        private void Click_viewButton(object sender, EventArgs e)
        {
            if (m_profileEvents == null)
            {
                return;
            }
            // Asks the host to show its own list of views.
            m_profileEvents.Command_ViewPressed.Broadcast(new NoArgs());
        }

        /// <summary>
        /// Button that runs a configured program with arguments when clicked.
        /// </summary>
        class AppLaunch : FlatButton
        {
            private string m_app;
            public string application
            {
                get { return m_app; }
                set { m_app = value; }
            }

            private string m_args;
            public string arguments
            {
                get { return m_args; }
                set { m_args = value; }
            }

            public AppLaunch()
            {
            }

            /// <summary>
            /// Returns false when no program is set. Otherwise it starts the program and waits for
            /// it to exit, and because the call comes from a mouse click, the UI thread is blocked
            /// until then.
            /// </summary>
            public bool LaunchApp()
            {
                if (string.IsNullOrEmpty(m_app))
                {
                    return false;
                }
                using (Process pro = new Process())
                {
                    pro.EnableRaisingEvents = false;
                    pro.StartInfo.FileName = m_app;
                    pro.StartInfo.Arguments = m_args;
                    // Without shell execute, FileName has to name an executable directly, not a
                    // document or a shell verb.
                    pro.StartInfo.UseShellExecute = false;
                    pro.StartInfo.CreateNoWindow = false;
                    pro.Start();
                    pro.WaitForExit();
                }

                return true;
            }

            protected override void OnMouseClick(MouseEventArgs e)
            {
                base.OnMouseClick(e);
                // The result of LaunchApp is not used, so a button with no program does nothing
                // after the base click runs.
                LaunchApp();
            }
        }
        #endregion
        #endregion
    }
}
