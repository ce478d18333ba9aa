using BraveRia;
using BraveRia.Schema.SD;
using System;
using System.Collections.Generic;

namespace Zalvazo.ViewData
{
    //=============================================================================
    public static class SDDataManipulation
    {
        /// <summary>
        /// Update program endpoints for the specified shift list
        /// </summary>
        /// <param name="shiftList"></param>
        public static void UpdateFallbacks(ShiftList shiftList)
        {
            // iterate every shift state
            foreach (Base child in shiftList)
            {
                // Children of the shift list that are not Shift are skipped.
                Shift shift = child as Shift;
                if (shift != null)
                {
                    // iterate over every control
                    foreach (NodeControl control in shift.Controls)
                    {
                        // try to cast to programmable
                        ControlProgrammable ctrlProg = control as ControlProgrammable;

                        // if it is a programmable type, get fallback endpoints
                        if (ctrlProg != null)
                        {
                            // Role, envelope and mapping fall back independently, so each may end
                            // at a different shift. The control is matched by template index,
                            // which assumes every shift lists its controls in the same order.
                            ctrlProg.RoleFallbackEndPoint = FallbackEndpoint(shiftList,
                                                                            shift,
                                                                            ctrlProg.Template.Index,
                                                                            new ControlProgrammable.IsFallingBackDelegate(
                                                                                ControlProgrammable.RoleFallback));

                            ctrlProg.EnvelopeFallbackEndPoint = FallbackEndpoint(shiftList,
                                                                                 shift,
                                                                                 ctrlProg.Template.Index,
                                                                                 new ControlProgrammable.IsFallingBackDelegate(
                                                                                     ControlProgrammable.EnvelopeFallback));

                            ctrlProg.MappingFallbackEndPoint = FallbackEndpoint(shiftList,
                                                                                shift,
                                                                                ctrlProg.Template.Index,
                                                                                new ControlProgrammable.IsFallingBackDelegate(
                                                                                    ControlProgrammable.MappingFallback));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the fallback endpoint information for the desired role of the specified control
        /// </summary>
        /// <param name="shiftList">The parent shift list of the supplied shift (may not be null)</param>
        /// <param name="shift">The shift of interest (may not be null)</param>
        /// <param name="index">The control index</param>
        /// <param name="isFallingBack">The delegate that determines whether the desired role is falling back</param>
        /// <returns></returns>
        public static ControlProgrammable FallbackEndpoint(ShiftList shiftList,
                                                           Shift shift,
                                                           int index,
                                                           ControlProgrammable.IsFallingBackDelegate isFallingBack)
        {
            // start from the supplied shift state
            Guid currentShiftGuid = shift.Guid;
            // set the end control to null
            ControlProgrammable epControl = null;
            // list to store guids for fall back checking
            List<Guid> guidList = new List<Guid>();

            // while the guid is not empty we still have more fall backs
            while (currentShiftGuid != Guid.Empty)
            {
                // find the shift
                Shift currentShift = shiftList.FindShift(currentShiftGuid);
                // A fallback Guid that is not in the list ends the chain. The result is then null
                // unless an endpoint was already taken.
                if (currentShift == null)
                {
                    break;
                }

                // extract the control at the supplied index
                ControlProgrammable currentControl = currentShift.Controls[index] as ControlProgrammable;
                // if the control isn't a programmable
                if (currentControl == null)
                {
                    // A non-programmable control at this index also ends the chain with no
                    // endpoint.
                    break;
                }

                // check if the control is falling back and whether it has a fallback shift
                if (isFallingBack(currentControl) && currentShift.GotFallback)
                {
                    // follow the fall back shift, and loop around again
                    currentShiftGuid = currentShift.Fallback;
                }
                else
                {
                    // the chain has ended here, so take this end control
                    epControl = currentControl;
                    // end the chain of fallbacks
                    currentShiftGuid = Guid.Empty;
                }

                // secondary loop catching
                // a dangerous loop arises whereby we have A falling back to B, and B
                // falling back to C, then if C returns a fallback to B there is
                // a danger of a loop.
                // if the guid has already been checked then stop
                if (guidList.Contains(currentShiftGuid))
                {
                    // Cycle guard: guidList holds the shifts already visited. Example: A falls
                    // back to B, B to C, and C back to B. After C the next Guid is B, which has
                    // been seen, so the loop stops and null is returned. A shift falling back to
                    // itself stops on its second pass, also with null.
                    currentShiftGuid = Guid.Empty;
                }
                //store all survivors for next check
                guidList.Add(currentShift.Guid);
            }
            // return the best option
            return epControl;
        }

        //-------------------------------------------------------------------------
        // Checks for dual axis controls on the supplied shift list
        public static bool ShiftStateClash(Base shiftList)
        {
            // iterate over all shifts within the shift list
            foreach (Base x in shiftList)
            {
                Shift shift = x as Shift;
                if (shift != null)
                {
                    // Returns true at the first shift that has a clash on either mouse axis.
                    // Shifts after it are not examined.
                    if (AxisClash(shift, PersistRole.EnumRoleType.MOUSE_X_AXIS))
                    {
                        return true;
                    }

                    if (AxisClash(shift, PersistRole.EnumRoleType.MOUSE_Y_AXIS))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //-------------------------------------------------------------------------
        // Checks for dual axis controls for the specified shift state
        public static bool AxisClash(Shift shift, PersistRole.EnumRoleType mouseAxis)
        {
            // starts false
            bool gotOne = false;
            // iterate over all controls
            foreach (Base y in shift.Controls)
            {
                // direction buttons may occur more than once but don't work on
                // PC games, further good reason not to include the mouse
                // direction buttons

                // is it an axis control?
                ControlAxis controlAxis = y as ControlAxis;
                if (controlAxis != null)
                {
                    // get the role of the control
                    ControlProgrammable control;

                    // A DEFAULT role inherits, so the endpoint stored by UpdateFallbacks is
                    // checked instead. Run UpdateFallbacks after fallbacks change, or this reads a
                    // stale endpoint.
                    if (controlAxis.RoleType == PersistRole.EnumRoleType.DEFAULT)
                    {
                        control = controlAxis.RoleFallbackEndPoint;
                    }
                    else
                    {
                        control = controlAxis.RoleProgramming;
                    }
                    // if control isn't null, and it is a mouse axis
                    if ((control != null) && (mouseAxis == control.RoleType))
                    {
                        // the second time we find a role that is required
                        // return true immediately
                        if (gotOne) // got one already
                        {
                            // gotOne is shared with the hat branch below. One control on this
                            // mouse axis plus one mouse hat also counts as a clash. Hats are
                            // counted whichever axis is asked for.
                            return true; // got twice
                        }
                        gotOne = true;
                    }
                }
                else
                {
                    // is it a hat switch
                    ControlHat controlHat = y as ControlHat;
                    if (controlHat != null)
                    {
                        // get the role of the control
                        ControlProgrammable control;

                        if (controlHat.RoleType == PersistRole.EnumRoleType.DEFAULT)
                        {
                            control = controlHat.RoleFallbackEndPoint;
                        }
                        else
                        {
                            control = controlHat.RoleProgramming;
                        }

                        // if this hat contains a mouse hat
                        if ((control != null) &&
                            (control.RoleType == PersistRole.EnumRoleType.MOUSE_HAT))
                        {
                            // return true for the 2nd mouse hat
                            if (gotOne) // got one already
                            {
                                return true; // got twice
                            }
                            gotOne = true;
                        }
                    }
                }
            }

            // return false
            return false;
        }
        /// <summary>
        /// Finds a command stored in one of two sets of command lists
        /// </summary>
        /// <param name="commandList"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        static public Command FindCommand(CommandList commandList, Guid value)
        {
            Command command = null;

            // An empty Guid is never looked up and yields null.
            if (value != Guid.Empty)
            {
                if (commandList != null)
                {
                    command = commandList.GetCommand(value);
                }

                // When the profile's list has no such command, the current seed's built-in
                // commands are tried. The result is null when neither has it.
                if (command == null)
                {
                    // In some circumstances commands that are built into the device seed file
                    // may still be found in use here, this will help maintain selection of
                    // such commands until that can be cleaned up otherwise
                    DeviceSeeds.Seeds seeds = DeviceSeeds.Seeds.Instance;
                    if (seeds != null)
                    {
                        DeviceSeeds.Seed curSeed = seeds.CurSeed;
                        if (curSeed != null)
                        {
                            CommandList defaultCommandList = curSeed.CommandList;
                            if (defaultCommandList != null)
                            {
                                command = defaultCommandList.GetCommand(value);
                            }
                        }
                    }
                }
            }

            return command;
        }
        //---------------------------------------------------------------------
        static public List<UInt32> GetShiftSelectionButtonList(ShiftList shiftList)
        {
            // A null shift list gives null, not an empty list.
            if (shiftList == null)
                return null;

            List<UInt32> buttonList = new List<UInt32>();

            foreach (Base child in shiftList)
            {
                Shift shift = child as Shift;
                if (shift != null)
                {
                    // Only the first ButtonCombo found under each shift is read.
                    ButtonCombo buttonCombo = shift.FindChildRecursive(ButtonCombo.StaticTag) as ButtonCombo;
                    if (buttonCombo != null)
                    {
                        foreach (ButtonHid buttonHid in buttonCombo)
                        {
                            // Duplicates are dropped and the first-seen order is kept.
                            if (!buttonList.Contains(buttonHid.Value))
                            {
                                buttonList.Add(buttonHid.Value);
                            }
                        }
                    }
                }
            }
            return buttonList;
        }
    }
}
