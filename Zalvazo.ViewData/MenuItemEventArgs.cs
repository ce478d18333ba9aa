/*
 * Carries the target of a menu choice together with the rectangle it applies to. Each constructor
 * fills only the fields for its own kind of target and leaves the others null. The kinds are a
 * band, a button control, one direction of a directional, or a fallback band within its band set.
 * A handler tells the kinds apart by which property is non-null.
 */
using System;
using BraveRia.Schema.SD;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Event argument that holds onto the band that should be changed by the event
    /// </summary>
    public class MenuItemEventArgs : EventArgs
    {
        private Band m_band;
        private ControlButton m_control;
        private System.Drawing.Rectangle m_rect;

        private BraveRia.Schema.SD.Directional m_directionalUp;
        private BraveRia.Schema.SD.Directional m_directionalDown;

        // Most of the data is meaningless if using fallback bands..
        private BraveRia.Schema.SD.Bands m_fallbackBands;
        private BraveRia.Schema.SD.Band m_fallbackBand;

        public MenuItemEventArgs(Band band, System.Drawing.Rectangle rect)
        {
            m_band = band;
            m_rect = rect;
        }

        public MenuItemEventArgs(ControlButton control, System.Drawing.Rectangle rect)
        {

            m_control = control;
            m_rect = rect;
        }

        public MenuItemEventArgs(BraveRia.Schema.SD.Directional directional, Direction direction, System.Drawing.Rectangle rect)
        {
            // Only Up and Down are stored; any other Direction leaves both directional fields null
            // and keeps only the rectangle.
            switch (direction)
            {
                case (Direction.Up):
                    m_directionalUp = directional;
                    break;
                case (Direction.Down):
                    m_directionalDown = directional;
                    break;
            }
            m_rect = rect;
        }

        /// <summary>
        /// The band given here is kept as FallbackBand, not Band, so the Band property stays null
        /// in this case.
        /// </summary>
        public MenuItemEventArgs(BraveRia.Schema.SD.Bands bands, BraveRia.Schema.SD.Band band, System.Drawing.Rectangle rect)
        {
            m_fallbackBands = bands;
            m_fallbackBand = band;
            m_rect = rect;
        }
        public Band Band
        {
            get { return m_band; }
        }

        public ControlButton Control
        {
            get { return m_control; }
        }

        public System.Drawing.Rectangle WorkingRectangle
        {
            get { return m_rect; }
        }

        public BraveRia.Schema.SD.Directional DirectionalUp
        {
            get { return m_directionalUp; }
        }

        public BraveRia.Schema.SD.Directional DirectionalDown
        {
            get { return m_directionalDown; }
        }

        public BraveRia.Schema.SD.Bands FallbackBands
        {
            get { return m_fallbackBands; }
        }

        public BraveRia.Schema.SD.Band FallbackBand
        {
            get { return m_fallbackBand; }
        }
    }
}
