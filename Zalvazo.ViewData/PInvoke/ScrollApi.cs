using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PInvoke
{
    /// <summary>
    /// The Win32 window scroll bars (GetScrollInfo, SetScrollInfo, ScrollWindowEx) for WinForms
    /// controls. Each control has a horizontal and a vertical bar holding a range, a page and a
    /// position. A bar whose range exceeds its page is shown as an HScrollBar along the bottom or a
    /// VScrollBar along the right of the control, over its client area. What the user does on a
    /// shown bar reaches the control's OnScroll through IScrollTarget, the way WM_HSCROLL and
    /// WM_VSCROLL reach it under Windows.
    /// </summary>
    public static class ScrollApi
    {
        /// <summary>
        /// Implemented by a control whose shown bars the user can scroll: Scroll hands the event
        /// to the control's OnScroll.
        /// </summary>
        internal interface IScrollTarget
        {
            void Scroll(ScrollEventArgs se);
        }

        /// <summary>
        /// Win32 SCROLLINFO. fMask names the members GetScrollInfo fills and SetScrollInfo applies.
        /// </summary>
        public struct SCROLLINFO
        {
            public uint fMask;
            public int nMin;
            public int nMax;
            public uint nPage;
            public int nPos;
            public int nTrackPos;

            /// <summary>
            /// Filled with the bar's current values that mask names.
            /// </summary>
            public SCROLLINFO(IntPtr hwnd, int bar, uint mask)
            {
                fMask = mask;
                nMin = 0;
                nMax = 0;
                nPage = 0;
                nPos = 0;
                nTrackPos = 0;
                ScrollApiClass.GetScrollInfo(hwnd, bar, ref this);
            }

            /// <summary>
            /// Range, page and position of the bar the event belongs to; the track position is the
            /// event's new value.
            /// </summary>
            public SCROLLINFO(IntPtr hwnd, ScrollEventArgs se)
                : this(hwnd, se.ScrollOrientation)
            {
                nTrackPos = se.NewValue;
            }

            /// <summary>
            /// Range, page and position of the bar of that orientation.
            /// </summary>
            public SCROLLINFO(IntPtr hwnd, ScrollOrientation orientation)
                : this(hwnd,
                      (orientation == ScrollOrientation.VerticalScroll) ? UnsafeNativeMethods.SB_VERT : UnsafeNativeMethods.SB_HORZ,
                      (uint)(UnsafeNativeMethods.SIF_RANGE | UnsafeNativeMethods.SIF_PAGE | UnsafeNativeMethods.SIF_POS))
            {
            }
        }

        public static class ScrollApiClass
        {
            public static int HScrollPos(IntPtr hwnd)
            {
                return BarsOf(hwnd)[UnsafeNativeMethods.SB_HORZ].Pos;
            }

            public static int VScrollPos(IntPtr hwnd)
            {
                return BarsOf(hwnd)[UnsafeNativeMethods.SB_VERT].Pos;
            }

            public static void GetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO si)
            {
                WindowBar windowBar = BarsOf(hwnd)[bar];

                if ((si.fMask & UnsafeNativeMethods.SIF_RANGE) != 0)
                {
                    si.nMin = windowBar.Min;
                    si.nMax = windowBar.Max;
                }

                if ((si.fMask & UnsafeNativeMethods.SIF_PAGE) != 0)
                {
                    si.nPage = windowBar.Page;
                }

                if ((si.fMask & UnsafeNativeMethods.SIF_POS) != 0)
                {
                    si.nPos = windowBar.Pos;
                }
            }

            /// <summary>
            /// Applies the members fMask names, keeps the position within nMin to
            /// nMax - nPage + 1, and shows, hides and lays out both bars of the control.
            /// </summary>
            public static void SetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO si, int redraw)
            {
                WindowBar[] bars = BarsOf(hwnd);
                bars[bar].Set(si);

                bars[UnsafeNativeMethods.SB_HORZ].Layout(bars[UnsafeNativeMethods.SB_VERT].Shown);
                bars[UnsafeNativeMethods.SB_VERT].Layout(bars[UnsafeNativeMethods.SB_HORZ].Shown);
            }

            /// <summary>
            /// The whole client area is repainted at the new positions instead of moving the
            /// pixels already drawn, so dx and dy need not be applied. Child controls stay where
            /// they are, as without SW_SCROLLCHILDREN.
            /// </summary>
            public static void ScrollWindowEx(IntPtr hwnd, int dx, int dy, object prcScroll, object prcClip, IntPtr hrgnUpdate, object prcUpdate, uint flags)
            {
                if ((flags & UnsafeNativeMethods.SW_INVALIDATE) != 0)
                {
                    Control.FromHandle(hwnd).Invalidate();
                }
            }

            /// <summary>
            /// The client size less the bars that data of this size needs. A horizontal bar can
            /// make the vertical one needed, and the other way round.
            /// </summary>
            public static Size AvailableSpaceAccountingForScrollbars(IntPtr hwnd, Size clientSize, Size dataSize)
            {
                bool vertical = dataSize.Height > clientSize.Height;
                bool horizontal = dataSize.Width > clientSize.Width - (vertical ? SystemInformation.VerticalScrollBarWidth : 0);

                if (horizontal && !vertical)
                {
                    vertical = dataSize.Height > clientSize.Height - SystemInformation.HorizontalScrollBarHeight;
                }

                return new Size(
                    clientSize.Width - (vertical ? SystemInformation.VerticalScrollBarWidth : 0),
                    clientSize.Height - (horizontal ? SystemInformation.HorizontalScrollBarHeight : 0));
            }
        }

        /// <summary>
        /// The two bars of each control, indexed by SB_HORZ and SB_VERT; dropped when the control
        /// is disposed.
        /// </summary>
        private static Dictionary<Control, WindowBar[]> s_bars = new Dictionary<Control, WindowBar[]>();

        private static WindowBar[] BarsOf(IntPtr hwnd)
        {
            Control owner = Control.FromHandle(hwnd);
            WindowBar[] bars;

            if (!s_bars.TryGetValue(owner, out bars))
            {
                bars = new WindowBar[2];
                bars[UnsafeNativeMethods.SB_HORZ] = new WindowBar(owner, ScrollOrientation.HorizontalScroll);
                bars[UnsafeNativeMethods.SB_VERT] = new WindowBar(owner, ScrollOrientation.VerticalScroll);
                s_bars.Add(owner, bars);
                owner.Disposed += new EventHandler(Owner_Disposed);
            }

            return bars;
        }

        private static void Owner_Disposed(object sender, EventArgs e)
        {
            s_bars.Remove((Control)sender);
        }

        /// <summary>
        /// One bar of a control: its Win32 state, and the scroll bar control showing it, made the
        /// first time the bar is shown.
        /// </summary>
        private class WindowBar
        {
            public int Min;
            public int Max;
            public uint Page;
            public int Pos;

            private Control m_owner;
            private ScrollOrientation m_orientation;
            private ScrollBar m_scrollBar;

            public WindowBar(Control owner, ScrollOrientation orientation)
            {
                m_owner = owner;
                m_orientation = orientation;
            }

            /// <summary>
            /// The range holds more than one page.
            /// </summary>
            public bool Shown
            {
                get { return (long)Max - Min + 1 > Page; }
            }

            private bool Horizontal
            {
                get { return m_orientation == ScrollOrientation.HorizontalScroll; }
            }

            /// <summary>
            /// As Win32 does, the position is kept within the range even when only the range or
            /// the page changes. A page of 0 or 1 lets the position reach nMax.
            /// </summary>
            public void Set(SCROLLINFO si)
            {
                if ((si.fMask & UnsafeNativeMethods.SIF_RANGE) != 0)
                {
                    Min = si.nMin;
                    Max = si.nMax;
                }

                if ((si.fMask & UnsafeNativeMethods.SIF_PAGE) != 0)
                {
                    Page = si.nPage;
                }

                if ((si.fMask & UnsafeNativeMethods.SIF_POS) != 0)
                {
                    Pos = si.nPos;
                }

                int last = Max - Math.Max((int)Page - 1, 0);
                if (Pos > last)
                {
                    Pos = last;
                }

                if (Pos < Min)
                {
                    Pos = Min;
                }
            }

            /// <summary>
            /// Places the bar along the bottom (horizontal) or the right (vertical) of the client
            /// area, short of the corner when the other bar is shown, above the control's other
            /// children.
            /// </summary>
            public void Layout(bool otherShown)
            {
                if (m_scrollBar == null)
                {
                    if (!Shown)
                    {
                        return;
                    }

                    m_scrollBar = Horizontal ? (ScrollBar)new WindowHScrollBar() : new WindowVScrollBar();
                    m_scrollBar.Scroll += new ScrollEventHandler(ScrollBar_Scroll);
                    m_owner.Controls.Add(m_scrollBar);
                    m_scrollBar.BringToFront();
                }

                Size client = m_owner.ClientSize;
                if (Horizontal)
                {
                    int height = SystemInformation.HorizontalScrollBarHeight;
                    int corner = otherShown ? SystemInformation.VerticalScrollBarWidth : 0;
                    m_scrollBar.Bounds = new Rectangle(0, client.Height - height, client.Width - corner, height);
                }
                else
                {
                    int width = SystemInformation.VerticalScrollBarWidth;
                    int corner = otherShown ? SystemInformation.HorizontalScrollBarHeight : 0;
                    m_scrollBar.Bounds = new Rectangle(client.Width - width, 0, width, client.Height - corner);
                }

                if (Shown)
                {
                    m_scrollBar.Minimum = Min;
                    m_scrollBar.Maximum = Max;
                    m_scrollBar.LargeChange = (int)Page;
                    m_scrollBar.Value = Pos;
                }

                m_scrollBar.Visible = Shown;
            }

            /// <summary>
            /// The scroll bar's event carries no orientation under Mono, so the control gets one
            /// that does. Whatever position the control then sets is what the bar shows.
            /// </summary>
            private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
            {
                ((IScrollTarget)m_owner).Scroll(new ScrollEventArgs(e.Type, e.OldValue, e.NewValue, m_orientation));
                e.NewValue = Pos;
            }
        }

        /// <summary>
        /// Window scroll bars never take the focus, so the keys stay with the control.
        /// </summary>
        private class WindowHScrollBar : HScrollBar
        {
            public WindowHScrollBar()
            {
                SetStyle(ControlStyles.Selectable, false);
            }
        }

        private class WindowVScrollBar : VScrollBar
        {
            public WindowVScrollBar()
            {
                SetStyle(ControlStyles.Selectable, false);
            }
        }
    }
}
