/*
 * Holds the optional DataChanged, NewShift and DelShift callbacks, which callers raise through the
 * matching Call methods. Each Call method does nothing while its callback is unset.
 */
using BraveRia.Schema.SD;
using System;

namespace Zalvazo.ViewData
{
    //=============================================================================
    //			Notifications
    public class Notifications
    {
        public delegate void DataChangeNotification(object obj);
        public delegate void ShiftNotification(Shift shift);

        DataChangeNotification dataChanged;
        public DataChangeNotification DataChanged
        {
            get { return dataChanged; }
            // Assigning replaces any previous handler rather than adding to it. Using += on the
            // property combines them instead.
            set { dataChanged = value; }
        }
        public void CallDataChanged(Object obj)
        {
            // The null check lets callers raise notifications before any listener is attached.
            if (dataChanged != null)
            {
                dataChanged(obj);
            }
        }


        ShiftNotification newShift;
        public ShiftNotification NewShift
        {
            get { return newShift; }
            set { newShift = value; }
        }
        public void CallNewShift(Shift shift)
        {
            if (newShift != null)
            {
                newShift(shift);
            }
        }


        ShiftNotification delShift;
        public ShiftNotification DelShift
        {
            get { return delShift; }
            set { delShift = value; }
        }
        public void CallDelShift(Shift shift)
        {
            if (delShift != null)
            {
                delShift(shift);
            }
        }
    }
}
