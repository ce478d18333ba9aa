/*
 * A naming dialog for one shift: the ShiftName override maps the base dialog's name onto the
 * assigned Shift's Name. Shift must be set before ShiftName is used, because both accessors
 * dereference it without a check, and the Shift setter rejects null.
 */
using Pr0fileEditorForms;
using BraveRia.Schema.SD;
using System;

namespace Zalvazo.ViewData
{
    //=============================================================================
    //			      NameShiftDialog
    public class NameShiftDialog: NameShift
    {
    	//private 	members
    	Shift	m_shift;

 	    //-----------------------------------------------------------------------
    	// Construction/initialisation
	    //-----------------------------------------------------------------------
	    public NameShiftDialog()
	    {
	    	InitializeComponent();
	    }

	    //-----------------------------------------------------------------------
	    public Shift Shift
	    {
	    	get
	    	{
	    		return m_shift;
	    	}
	    	
	    	set
	    	{
	    		if (value == null)
	    		{
	    			throw new ArgumentNullException("value");
	    		}
	    		m_shift = value;
	    	}
	    }
	    
	    //-----------------------------------------------------------------------
	    protected override string ShiftName 
	    {
	    	get
	    	{
	    		return m_shift.Name;
	    	}
	    	
	    	set
	    	{
	    		// The value is written straight into the shift, so the data object changes as soon
	    		// as the name is set.
	    		m_shift.Name = value;
	    	}
	    }

	    //-------------------------------------------------------------------------
	    private System.ComponentModel.IContainer components;
    	//-------------------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose, not from a finalizer.
			if (disposing) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		//-------------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "NameShiftDlg";
		}
	}
}
