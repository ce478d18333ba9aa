/*
 * Builds synthetic HidControl objects for controller controls that reach the editor under IDs it
 * would not otherwise recognise. SetNewController scans the controller's ControlList and registers
 * handlers: a ButtonHat for each hat whose ID sits on the Button page, and an AliasAxis for each Z
 * or Rz axis on the Generic Desktop page. IsOddControl and GetOddControl then test an incoming ID
 * against those handlers in registration order, and the first handler that claims it wins. Every
 * ID packs the usage page into its upper 16 bits and the usage into its lower 16 bits.
 */
using System;
using System.Collections.Generic;
using BraveRia.Schema.SD;
using Zalvazo.Hid;

namespace ProfileEditor
{
    public class OddControls
    {
        /// <summary>
        /// Rebuilt on every SetNewController call. Because lookups scan it in order, an earlier
        /// entry shadows later ones if their IDs overlap.
        /// </summary>
        List<IOddControl> m_oddControls = new List<IOddControl>();

        /// <summary>
        /// Clears the list first. A controller where FindChild fails, or returns something that is
        /// not a ControlList so the as-cast yields null, therefore leaves no odd controls
        /// registered.
        /// </summary>
        public void SetNewController(Controller newController)
        {
            m_oddControls.Clear();
            
            ControlList list = newController.FindChild(ControlList.StaticTag) as ControlList;            
            if (list == null) return;

            foreach (BraveRia.Base b in list.Controls)
            {
                ControlHat cHat = b as ControlHat;
                if (cHat != null)
                {
                    // Shifting right by 16 keeps only the page. For example, 0x10035 gives page
                    // 0x1, and masking with 0xffff gives usage 0x35, which is 53.
                    uint page = cHat.Hid;
                    page >>= 16;
                    // Only hats on the Button page are wrapped. The continue skips the axis test
                    // for every hat, whether it was added or not.
                    if (page == (uint)HidPage.Button)
                        m_oddControls.Add(new ButtonHat(cHat.Hid));
                    continue;
                }
                ControlAxis cAxis = b as ControlAxis;
                if (cAxis != null)
                {
                    uint page = cAxis.Hid;
                    page >>= 16;
                    uint usage = cAxis.Hid & 0xffff;
                    if (page == (uint)HidPage.GenericDesktop)
                    {
                        // The two usage tests cannot both hold, so each axis adds at most one
                        // alias. The Rz alias listens for 0x200BA and reports under 0x10035, whose
                        // low half 0x35 is 53, the usage just tested.
                        if (usage == (uint)HidGenericDesktop.Rz)    // 53
                            m_oddControls.Add(new AliasAxis(0x200BA, 0x10035));
                        // The Z alias listens for 0x200BB and reports under 0x10032, whose low
                        // half 0x32 is 50.
                        if (usage == (uint)HidGenericDesktop.Z)     // 50
                            m_oddControls.Add(new AliasAxis(0x200BB, 0x10032));
                    }
                }
            }            
        }

        /// <summary>
        /// Returns true as soon as any handler claims the ID. An empty list returns false.
        /// </summary>
        public bool IsOddControl(uint id)
        {
            bool result = false;
            foreach (IOddControl control in m_oddControls)
            {
                if (control.Contains(id))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        //  The controls sitting on the controller that didn't exist in the original HID structures that end up
        //  floating through the editor
        public HidControl GetOddControl(HidControlEventArgs args)
        {
            // Returns null when no handler claims args.Id, so callers must check the result.
            // Otherwise, only the first matching handler builds the control.
            HidControl result = null;
            foreach (IOddControl control in m_oddControls)
            {
                if (control.Contains(args.Id))
                {
                    result = control.GetHidControl(args);
                    break;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Gives the odd-control classes a PR helper that writes to debug output with a fixed prefix.
    /// Each instance creates its own DebugOutput.
    /// </summary>
    class OddControlBase
    {
        Zalvazo.OutputWindow.DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput(); // DEBUGGING TOOL

        //  DEBUG!
        protected void PR(string msg)
        {
            
            zalvazoDebug.WriteLine("MainForm: " + msg);
        }

    }

    /// <summary>
    /// Reports one incoming axis ID under a different outgoing ID and copies the incoming value
    /// unchanged.
    /// </summary>
    class AliasAxis : OddControlBase, IOddControl
    {
        HidControl m_axis = null;

        uint m_hidIn;
        uint m_hidOut;

        public AliasAxis(uint hidIn, uint hidOut)
        {
            m_hidIn = hidIn;
            m_hidOut = hidOut;

            PR("Found a potential odd control: 0x" + hidOut.ToString("x") + " Adding AliasAxis code for axis: 0x" + hidIn.ToString("x"));
        }

        public HidControl GetHidControl(HidControlEventArgs args)
        {
            // The control is built lazily on the first event. Usage, minimum and maximum come from
            // that event's Sender and are never refreshed, so later senders with a different range
            // are ignored.
            if(m_axis == null)
            {
                HidApiDeclarations.HIDP_VALUE_CAPS logical;
                //  In the case of the two rudders, they both need to be defined.
                logical = new HidApiDeclarations.HIDP_VALUE_CAPS();
                logical.Union.NotRange.Usage = args.Sender.Usage;
                logical.LogicalMax = args.Sender.Max;
                logical.LogicalMin = args.Sender.Min;

                m_axis = new HidControl(m_hidOut, logical);
            }

            // Returns the same instance on every call with Value overwritten, so any reference a
            // caller keeps changes on the next event.
            m_axis.Value = args.Value;
            return m_axis;
        }

        public bool Contains(uint id)
        {
            return (m_hidIn == id);
        }

    }

    /// <summary>
    /// Combines four consecutive button IDs into one eight-way hat control, reported under the
    /// first button's ID.
    /// </summary>
    class ButtonHat : OddControlBase, IOddControl
    {
        HidControl m_hat = null;
        /// <summary>
        /// Maps each of the four button IDs to its last reported value. All keys are added in the
        /// constructor, so the indexer reads in GetHidControl always find their key.
        /// </summary>
        Dictionary<uint, int> m_ids = new Dictionary<uint, int>();
        uint baseHid;

        public ButtonHat(uint id)
        {
            m_hat = null;
            baseHid = id;
            m_ids.Clear();
            m_ids.Add(id, 0);
            // The pre-increments add base+1, base+2 and base+3, giving four distinct keys.
            m_ids.Add(++id, 0);
            m_ids.Add(++id, 0);
            m_ids.Add(++id, 0);

            PR("ButtonHat: 0x" + id.ToString("x") + " Created");
        }


        public HidControl GetHidControl(HidControlEventArgs args)
        {
            int hatValue = 0;

            // Creates the hat control on first use and reuses it afterwards.
            if (m_hat == null)
            {
                //  Hat doesn't exist yet, we need to init it:
                m_hat = InitHat(args, this.baseHid);
            }

            // This check stops an ID outside the four from adding a new key.
            if (m_ids.ContainsKey(args.Id))
                m_ids[args.Id] = args.Value;

            // Each button sets its own hex digit (0x1, 0x10, 0x100, 0x1000), so the sum records
            // exactly which buttons are down. For example, the first and second together give 1+16
            // = 17.
            hatValue = 0;
            if (m_ids[baseHid] > 0) hatValue += 1;
            if (m_ids[baseHid + 1] > 0) hatValue += 16;
            if (m_ids[baseHid + 2] > 0) hatValue += 256;
            if (m_ids[baseHid + 3] > 0) hatValue += 4096;
            // A single button or an adjacent pair maps to a position from 1 to 8; for example,
            // fourth plus first gives 4097, which maps to 8. None pressed, an opposite pair such
            // as 1+256 = 257, or three or more buttons fall through to default, which gives 0.
            switch (hatValue)
            {
                case 1:
                    m_hat.Value = 1;
                    break;
                case 17:
                    m_hat.Value = 2;
                    break;
                case 16:
                    m_hat.Value = 3;
                    break;
                case 256:
                    m_hat.Value = 5;
                    break;
                case 272:
                    m_hat.Value = 4;
                    break;
                case 4352:
                    m_hat.Value = 6;
                    break;
                case 4096:
                    m_hat.Value = 7;
                    break;
                case 4097:
                    m_hat.Value = 8;
                    break;
                default:
                    m_hat.Value = 0;
                    break;
            }

            return m_hat;
        }

        public bool Contains(uint id)
        {
            return m_ids.ContainsKey(id);
        }
        
        /// <summary>
        /// Defines the hat with the Hatswitch usage and a logical range of 0 to 8, which covers
        /// every value the switch can assign. The args parameter is not read.
        /// </summary>
        private HidControl InitHat(HidControlEventArgs args, uint baseHid)
        {
            HidApiDeclarations.HIDP_VALUE_CAPS logical;

            logical = new HidApiDeclarations.HIDP_VALUE_CAPS();            
            logical.Union.NotRange.Usage = (ushort)HidGenericDesktop.Hatswitch;
            logical.LogicalMax = 8;
            logical.LogicalMin = 0;

            return new HidControl(baseHid, logical);
        }
    }
}
