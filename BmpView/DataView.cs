/*
 * Grid view that shows one shift of the current profile's controller as a single column, with no
 * header, no horizontal scrolling and no column dragging. InitData or the NewProfileData event set
 * Profile and Controller and then call ProfileChanged, which clears the shown shift and picks the
 * first saved child of the controller's ShiftList. Setting CurrentDisplayedShift clears the
 * selection, closes any in-place editor and rebuilds the column, and ResizeTo keeps that column at
 * the view's width. InitEvents must run before Close, because Close unregisters through the
 * ProfileEvents that InitEvents stores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BraveRia;
using BraveRia.Schema.SD;

using Zalvazo.Interfaces;
using Zalvazo.CustomArgs;
using Zalvazo.ViewData;

namespace BmpView
{
  public class DataView : ViewGrid
  {
    BraveRia.Schema.SD.Shift sCurrentDisplayedShift = null;

    public DataView()
    {
      InitializeComponent();
      UseHScroll = false;
      ColumnDraggingEnabled = false;
      GridHeader.ShowHeader = false;
    }

    public BraveRia.Schema.SD.Shift CurrentDisplayedShift
    {
      get
      {
        return sCurrentDisplayedShift;
      }

      set
      {
        // Reassigning the same object is a no-op, which also ends the recursion when the fallback
        // below yields null.
        if(object.ReferenceEquals(sCurrentDisplayedShift, value)) return;

        SelectedCell = null;
        SelectedRectangle = Rectangle.Empty;
        NorvaDor.InplaceEditManager.Instance.Close(true);

        sCurrentDisplayedShift = value;
        CurrentShiftChanged();
      }
    }

    void CurrentShiftChanged()
    {
      if(sCurrentDisplayedShift == null)
      {
        ShiftList l = Controller.FindChildRecursive(ShiftList.StaticTag) as ShiftList;
        if(l != null)
        {
          BraveRia.Base n = null;
          if(l.NChildren > 0) n = l.GetChild(0);
          if(n != null)
          {
            // A first child whose runtime type is named NotSavedNode is skipped; the shown shift
            // then stays null and the grid is left as it was.
            if(n.GetType().Name != "NotSavedNode")
            {
              // Going through the property re-enters this method with a non-null value. If the
              // child is not a Shift, the cast yields null and the setter returns at once.
              CurrentDisplayedShift = n as BraveRia.Schema.SD.Shift;
              return;
            }
          }
        }
      }
      else
      {
        // Always rebuilds from scratch, so the grid holds exactly one column, for this shift.
        this.DataGrid.Columns.Clear();

        AddShiftStateColumn(sCurrentDisplayedShift);

        ResizeTo(this.Parent.Size.Width);

        HeaderCell hc = DataGrid.Columns[0].Header as HeaderCell;
        if(hc != null)
        {
          hc.AllowDelete = false;
          hc.ShowShiftName = false;
        }
        this.OnSizeChanged(new EventArgs());
        this.Invalidate(true);
      }
    }

    protected override void ProfileChanged()
    {
      base.ProfileChanged();
      // Clears the field directly, bypassing the setter's same-object check, so the fallback runs
      // even if the shift is unchanged.
      sCurrentDisplayedShift = null;
      CurrentShiftChanged();
    }

    public void InitData(Profile profile, BraveRia.Schema.SD.Controller controller)
    {
      Profile = profile;
      Controller = controller;
      ProfileChanged();
    }

    public void InitEvents(IProfileEvents events)
    {
      ProfileEvents = events;
      events.NewProfileData.Register(new Handler<NewProfileDataArgs>(NewProfileData));
      events.ShiftStateAdded.Register(new Handler<ShiftStateAddedArgs>(NewShift));
      events.ShiftStateDeleted.Register(new Handler<ShiftStateDeletedArgs>(DelShift));
      events.ControlDataChange.Register(new Handler<ControlDataChangeArgs>(ControlDataChanged));
    }

    public void NewProfileData(NewProfileDataArgs args)
    {
      Profile = args.Profile;
      Controller = args.Controller;
      ProfileChanged();
    }

    public void Close()
    {
      // Fresh delegates with the same target and method compare equal to the ones registered in
      // InitEvents.
      ProfileEvents.NewProfileData.Unregister(new Handler<NewProfileDataArgs>(NewProfileData));
      ProfileEvents.ShiftStateAdded.Unregister(new Handler<ShiftStateAddedArgs>(NewShift));
      ProfileEvents.ShiftStateDeleted.Unregister(new Handler<ShiftStateDeletedArgs>(DelShift));
      ProfileEvents.ControlDataChange.Unregister(new Handler<ControlDataChangeArgs>(ControlDataChanged));
    }

    public void ResizeTo(int toWidth)
    {
      this.Width = toWidth - SystemInformation.BorderSize.Width * 2;

      if (this.DataGrid.Columns.Count > 0)
      {
        bool hasVertScrollBar = (this.ClientRectangle.Height - this.DataGrid.MaxHeaderCellHeight - 1) < DataGrid.BodySize.Height;

        // Example: toWidth 400, border 1 and scrollbar 17 give a width of 398 and a column width
        // of 380 when the body overflows.
        this.DataGrid.Columns[0].Width = this.Width - (hasVertScrollBar ? (SystemInformation.VerticalScrollBarWidth + 1) : 0);
        this.Invalidate(true);
      }
    }

    public void ResizeTo(Size toSize)
    {
      // Height is set first so that the scrollbar test in ResizeTo(int) sees the new client
      // height.
      this.Height = toSize.Height - SystemInformation.BorderSize.Height * 2;
      ResizeTo(toSize.Width);
    }

  private void InitializeComponent()
  {
    this.SuspendLayout();
    // 
    // DataView
    // 
    this.Name = "DataView";
    this.Size = new System.Drawing.Size(640, 480);
    this.ResumeLayout(false);

  }
  }
}
