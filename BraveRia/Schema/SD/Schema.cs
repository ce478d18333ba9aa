/*
 * Builds the single SD schema object and the enum-name tables that node Persist methods use. A
 * static QuickerSchema is created with a callback, RegisterNodes, that maps each element tag to
 * the CreateNode factory of its node class. Instance hands that object to the Schema property of
 * every SD node. EnumNames<T> builds a value-to-name table for an enum once per enum type.
 */
using System;

namespace BraveRia.Schema.SD
{
    /// <summary>
    /// The profile schema. Profiles and device seed files are read through the one shared
    /// instance; there is no validation definition, so any registered tag may appear anywhere.
    /// </summary>
    public sealed class Schema
    {
        /// <summary>
        /// Created in the static initializer, so every node class that returns Instance shares the
        /// same tag registry.
        /// </summary>
        private static readonly QuickerSchema s = new QuickerSchema(null, new RegisterNodeHandler(RegisterNodes));

        /// <summary>
        /// The private constructor leaves the class as a holder of the static instance; no Schema
        /// object is ever created.
        /// </summary>
        private Schema() { }

        public static ISchema Instance { get { return s; } }

        /// <summary>
        /// Registers each tag with the factory that builds its node, for example "action" with
        /// CommandAction.CreateNode. Abstract bases such as Command, NodeControl and
        /// SensitivityNode have no tag and are not registered; only their concrete subclasses are.
        /// </summary>
        private static void RegisterNodes(QuickerSchema sc)
        {
            sc.Register(Profile.StaticTag, new CreateHandler(Profile.CreateNode));
            sc.Register(DeviceSeed.StaticTag, new CreateHandler(DeviceSeed.CreateNode));
            sc.Register(Controllers.StaticTag, new CreateHandler(Controllers.CreateNode));
            sc.Register(Controller.StaticTag, new CreateHandler(Controller.CreateNode));
            sc.Register(CommandList.StaticTag, new CreateHandler(CommandList.CreateNode));
            sc.Register(CommandAction.StaticTag, new CreateHandler(CommandAction.CreateNode));
            sc.Register(CommandCycle.StaticTag, new CreateHandler(CommandCycle.CreateNode));
            sc.Register(CommandTemporal.StaticTag, new CreateHandler(CommandTemporal.CreateNode));
            sc.Register(ActionBlock.StaticTag, new CreateHandler(ActionBlock.CreateNode));
            sc.Register(ControlList.StaticTag, new CreateHandler(ControlList.CreateNode));
            sc.Register(ControlButton.StaticTag, new CreateHandler(ControlButton.CreateNode));
            sc.Register(ControlAxis.StaticTag, new CreateHandler(ControlAxis.CreateNode));
            sc.Register(ControlHat.StaticTag, new CreateHandler(ControlHat.CreateNode));
            sc.Register(ControlSlider.StaticTag, new CreateHandler(ControlSlider.CreateNode));
            sc.Register(ControlMiniStick.StaticTag, new CreateHandler(ControlMiniStick.CreateNode));
            sc.Register(ControlMousePointer.StaticTag, new CreateHandler(ControlMousePointer.CreateNode));
            sc.Register(ShiftList.StaticTag, new CreateHandler(ShiftList.CreateNode));
            sc.Register(Shift.StaticTag, new CreateHandler(Shift.CreateNode));
            sc.Register(ShiftCommand.StaticTag, new CreateHandler(ShiftCommand.CreateNode));
            sc.Register(SelectionSet.StaticTag, new CreateHandler(SelectionSet.CreateNode));
            sc.Register(ButtonCombo.StaticTag, new CreateHandler(ButtonCombo.CreateNode));
            sc.Register(ButtonHid.StaticTag, new CreateHandler(ButtonHid.CreateNode));
            sc.Register(AssignmentList.StaticTag, new CreateHandler(AssignmentList.CreateNode));
            sc.Register(Bands.StaticTag, new CreateHandler(Bands.CreateNode));
            sc.Register(Band.StaticTag, new CreateHandler(Band.CreateNode));
            sc.Register(Directional.StaticTag, new CreateHandler(Directional.CreateNode));
            sc.Register(MouseX.StaticTag, new CreateHandler(MouseX.CreateNode));
            sc.Register(MouseY.StaticTag, new CreateHandler(MouseY.CreateNode));
        }
    }

    /// <summary>
    /// Persists the values of an enum by their names.
    /// </summary>
    internal sealed class EnumNames<T> : ValidUInt32StringPairs where T : struct
    {
        /// <summary>
        /// Each closed type, such as EnumNames&lt;EnumBlockType&gt;, has its own Instance, built
        /// once and shared by every node that persists that enum.
        /// </summary>
        internal static readonly EnumNames<T> Instance = new EnumNames<T>();

        private EnumNames()
        {
            // Enum.GetValues lists each value of T, so for EnumBlockType the table gets 0 with
            // "KeyBlock" and 1 with "DelayBlock".
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                // Convert.ToUInt32 turns the boxed value into its number and ToString gives its
                // member name.
                Add(Convert.ToUInt32(value), value.ToString());
            }
        }
    }
}
