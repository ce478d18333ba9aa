/*
 * Tests the profile schema through the Pr0file reader and writer. Each test opens either the
 * sample file from the data folder or text written to a temporary file, then checks the typed node
 * tree, its attributes and the lookups it offers. Dump renders a subtree as bracketed text with
 * every attribute, so two trees compare as strings, and saving then reopening through a temporary
 * file checks that writing and reading agree. The tests reach the sample's shifts, commands and
 * templates by position, so they depend on the order the sample file holds them in.
 */
using System;
using System.IO;
using System.Text;
using BraveRia;
using BraveRia.Schema.SD;
using RalroRo;
using Xunit;

namespace ProfileEditor.Tests
{
    public class SdSchemaTests
    {
        /// <summary>
        /// Command guids present in the sample file; the theory rows below spell the Fire guid out
        /// as text.
        /// </summary>
        static readonly Guid Fire = new Guid("1b4e28ba-2fa1-11d2-883f-0016d3cca427");
        static readonly Guid Macro = new Guid("2c5f39cb-3fb2-42e3-994f-1127e4ddb538");

        /// <summary>CodeBase, not Location: the runner runs a shadow copy without the data folder.</summary>
        static string SamplePath
        {
            // Uri turns the file URL that CodeBase gives into a local path, and the data folder is
            // looked for beside the test assembly.
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(SdSchemaTests).Assembly.CodeBase).LocalPath), "data", "sample.pr0"); }
        }

        /// <summary>
        /// Returns null when Open reports failure, so callers can assert on null for input that
        /// must not open.
        /// </summary>
        static Pr0file Open(string path)
        {
            Pr0file file = new Pr0file();
            return file.Open(path) ? file : null;
        }

        /// <summary>
        /// IsType fails the test at once if the sample does not open, instead of a null surfacing
        /// in a later step.
        /// </summary>
        static Pr0file OpenSample() { return Assert.IsType<Pr0file>(Open(SamplePath)); }

        /// <summary>Writes the text (or saves the file) to a temporary file and opens that.</summary>
        static Pr0file Reopen(string text, Pr0file file)
        {
            // GetTempFileName creates the file; the finally removes it after Open returns, and
            // also when Save or Open throws.
            string path = Path.GetTempFileName();
            try
            {
                // A null file means the text is the content to read; otherwise the file writes
                // itself, and the test fails if Save reports false.
                if (file == null) File.WriteAllText(path, text); else Assert.True(file.Save(path));
                return Open(path);
            }
            finally { File.Delete(path); }
        }

        /// <summary>
        /// Gives null instead of throwing when the text does not open, which BadProfilesDoNotOpen
        /// depends on.
        /// </summary>
        static Base OpenText(string text) { Pr0file file = Reopen(text, null); return file == null ? null : file.Root; }
        static Base SaveAndReopen(Pr0file file) { return Reopen(null, file).Root; }

        /// <summary>
        /// Searches recursively because the shift list and the control list sit under the
        /// controller, not directly under the root.
        /// </summary>
        static ShiftList Shifts(Base profile) { return (ShiftList)profile.FindChildRecursive(ShiftList.StaticTag); }
        static ControlList Templates(Base profile) { return (ControlList)profile.FindChildRecursive(ControlList.StaticTag); }
        static Shift ShiftAt(Base profile, int i) { return (Shift)Shifts(profile).GetChild(i); }

        /// <summary>
        /// Renders a node as an opening bracket and its tag, then its attributes as key=value, then
        /// each child's dump, then a closing bracket; a leaf becomes [tag k=v], and a differing
        /// attribute or child order makes two dumps unequal.
        /// </summary>
        internal static string Dump(Base node)
        {
            StringBuilder sb = new StringBuilder("[" + node.Tag);
            // WriteDefaults includes attributes that still hold their default, so a value the
            // writer leaves out and the reader restores appears in both dumps.
            foreach (var kv in node.GetAttributes(PersistAttributes.Flag.WriteDefaults, false))
                sb.Append(" " + kv.Key + "=" + kv.Value);
            foreach (Base child in node) sb.Append(Dump(child));
            return sb.Append("]").ToString();
        }

        [Fact]
        public void SampleOpensIntoTypedNodes()
        {
            // The checks that follow pin which node type the reader builds for each element, by
            // its position in the sample.
            Base profile = Assert.IsType<Profile>(OpenSample().Root);
            Base commands = profile.FindChild(CommandList.StaticTag);
            Assert.Equal(new[] { typeof(CommandAction), typeof(CommandAction), typeof(CommandCycle), typeof(CommandTemporal), typeof(CommandAction), typeof(CommandAction) },
                TypesOf(commands));
            // The block type comes from an attribute rather than the tag, as the delay block in
            // the second command shows.
            Assert.Equal(ActionBlock.EnumBlockType.DelayBlock, ((ActionBlock)commands.GetChild(1).GetChild(1)).BlockType);
            Assert.Equal(new[] { typeof(ControlButton), typeof(ControlButton), typeof(ControlAxis), typeof(ControlAxis), typeof(ControlHat), typeof(ControlSlider), typeof(ControlMiniStick), typeof(ControlMousePointer) },
                TypesOf(Templates(profile)));
            // The seventh template is the ministick, and it holds two axes and a button of its
            // own.
            Assert.Equal(new[] { typeof(ControlAxis), typeof(ControlAxis), typeof(ControlButton) }, TypesOf(Templates(profile).GetChild(6)));
            Shift normal = ShiftAt(profile, 0);
            Assert.Equal(new[] { typeof(SelectionSet), typeof(ShiftCommand), typeof(AssignmentList) }, TypesOf(normal));
            // The role read from an assigned control decides its child's type: the mouse role
            // gives MouseX, and the next control gets a Directional.
            Assert.Equal(PersistRole.EnumRoleType.Mouse, ((ControlAxis)normal.GetChildControl(2)).RoleType);
            Assert.IsType<MouseX>(normal.GetChildControl(2).GetChild(0));
            Assert.IsType<Directional>(normal.GetChildControl(3).GetChild(0));
            Assert.IsType<Band>(normal.GetChildControl(4).GetChild(0).GetChild(1));
            Assert.IsType<ButtonHid>(ShiftAt(profile, 1).GetChild(0).GetChild(0).GetChild(0));
            Assert.True(profile.Save && normal.Save); // the reader marks what it reads to be saved
        }

        static Type[] TypesOf(Base parent)
        {
            // Sized by NChildren and filled through GetChild, so the types come out in child
            // order, and Assert.Equal compares them position by position.
            Type[] types = new Type[parent.NChildren];
            for (int i = 0; i < types.Length; i++) types[i] = parent.GetChild(i).GetType();
            return types;
        }

        [Fact]
        public void SeedFileOpensWithTheSameSchema()
        {
            // A seed root goes through the same reader as a profile; plugin is read without
            // quotes, and the command list and controller keep their order.
            DeviceSeed seed = Assert.IsType<DeviceSeed>(OpenText(
                "[seed guid=a3bb189e-8bf9-3888-9912-ace4e6543002 name='Test Stick' plugin=Stick.dll [commands [action name=A]] [controller [controls [button hid=0x90001]] [shifts]]]"));
            Assert.Equal("Stick.dll", seed.Plugin);
            Assert.IsType<CommandList>(seed.GetChild(0));
            Assert.IsType<Controller>(seed.GetChild(1));
        }

        [Fact]
        public void SavedSampleReopensEqual()
        {
            Pr0file file = OpenSample();
            // Equal dumps mean every attribute and every child survived the write and read, in the
            // same order.
            Assert.Equal(Dump(file.Root), Dump(SaveAndReopen(file)));
        }

        [Fact]
        public void OnlyNodesMarkedToBeSavedAreWritten()
        {
            Pr0file file = OpenSample();
            // A shift created under the shift list starts unmarked, so the reopened list still
            // holds only the sample's two shifts.
            Assert.False(Shift.CreateNode(Shifts(file.Root)).Save);
            CommandList commands = (CommandList)file.Root.FindChild(CommandList.StaticTag);
            // Unmarking the third command drops it from the written file, leaving five of the six.
            commands.GetChild(2).Save = false;
            Base reopened = SaveAndReopen(file);
            Assert.Equal(2, Shifts(reopened).NChildren);
            Assert.Equal(5, reopened.FindChild(CommandList.StaticTag).NChildren);
        }

        [Theory]
        [InlineData("[profile [bogus]]")]               // unknown tag
        [InlineData("[profile [commands]")]             // bracket left open
        [InlineData("[profile [axis role=Sideways]]")]  // role the schema does not name
        public void BadProfilesDoNotOpen(string text)
        {
            // An unknown tag, an unclosed bracket and a role name the schema lacks each make Open
            // fail, so OpenText returns null.
            Assert.Null(OpenText(text));
        }

        [Fact]
        public void NegativeDecimalWrapsAround()
        {
            // A decimal -1 in an unsigned attribute keeps its two's-complement bits, so the value
            // reads as 0xFFFFFFFF.
            Assert.Equal(0xFFFFFFFFu, ((Band)OpenText("[band value=-1]")).Value);
        }

        [Fact]
        public void ClonedControlKeepsItsAttributesAndChildren()
        {
            Base profile = OpenSample().Root;
            ControlButton template = (ControlButton)Templates(profile).GetChild(1);
            // CloneNoSave copies attributes and children but leaves the copy unmarked; Latchable
            // carries over like any other attribute.
            ControlButton copy = Assert.IsType<ControlButton>(template.CloneNoSave(null));
            Assert.Equal(Dump(template), Dump(copy));
            Assert.True(copy.Latchable && !copy.Save);
            Base assigned = ShiftAt(profile, 1).GetChildControl(3);
            Assert.Equal(Dump(assigned), Dump(assigned.Clone(null)));
        }

        [Fact]
        public void NameFallsBackToTheTemplate()
        {
            Base profile = OpenSample().Root;
            NodeControl control = ShiftAt(profile, 0).GetChildControl(0);
            // The first assigned control has no name of its own; linked to the first template, it
            // reads the template's name, until a name set on the control takes over.
            Assert.Null(control.Name);
            control.Template = (NodeControl)Templates(profile).GetChild(0);
            Assert.Equal("Trigger", control.Name);
            control.Name = "Own";
            Assert.Equal("Own", control.Name);
        }

        [Theory]
        [InlineData("[axis]", true, true, true)]
        [InlineData("[axis role=Unprogrammed]", false, false, false)]
        [InlineData("[axis role=Bands]", false, true, true)]
        [InlineData("[axis role=Bands [bands [band value=100]]]", false, false, true)]
        [InlineData("[axis role=Bands [bands [band value=100 command=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]]", false, false, false)]
        [InlineData("[axis role=Directional [directional]]", false, false, true)]
        [InlineData("[axis role=Directional [directional down=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]", false, false, false)]
        public void RoleEnvelopeAndMappingFallBackOnTheirOwn(string text, bool role, bool envelope, bool mapping)
        {
            // Each row reads one axis and checks the three fallbacks separately. A bare axis falls
            // back on all three, and any role stops the role fallback. A bands or directional
            // child stops the envelope fallback, and naming a command in it stops the mapping
            // fallback.
            ControlAxis axis = (ControlAxis)OpenText(text);
            Assert.Equal(role, ControlProgrammable.RoleFallback(axis));
            Assert.Equal(envelope, ControlProgrammable.EnvelopeFallback(axis));
            Assert.Equal(mapping, ControlProgrammable.MappingFallback(axis));
        }

        [Fact]
        public void ShiftsFallBackByGuid()
        {
            Base profile = OpenSample().Root;
            ShiftList shifts = Shifts(profile);
            Shift shifted = ShiftAt(profile, 1);
            // FindShift maps the second shift's fallback guid to the first shift, and GotFallback
            // holds only for the shift that has one.
            Assert.Same(ShiftAt(profile, 0), shifts.FindShift(shifted.Fallback));
            Assert.True(shifted.GotFallback);
            Assert.False(ShiftAt(profile, 0).GotFallback);
            // A shift kept under a NotSavedNode is not found by FindShift, and naming its own guid
            // as fallback does not count as having one.
            Shift hidden = Shift.CreateNode(new NotSavedNode(shifts));
            hidden.Guid = Guid.NewGuid();
            hidden.Fallback = hidden.Guid;
            Assert.False(hidden.GotFallback);
            Assert.Null(shifts.FindShift(hidden.Guid));
        }

        [Fact]
        public void RoleProgrammingIsTheEndPointWhileFallingBack()
        {
            Base profile = OpenSample().Root;
            ControlProgrammable programmed = (ControlProgrammable)ShiftAt(profile, 0).GetChildControl(1);
            ControlProgrammable falling = (ControlProgrammable)ShiftAt(profile, 1).GetChildControl(1);
            // Without an end point the control has no role programming; once end points are linked
            // both ways, both controls resolve to the programmed one, because a control that is
            // programmed itself ignores its end point.
            Assert.Null(falling.RoleProgramming);
            falling.RoleFallbackEndPoint = programmed;
            programmed.RoleFallbackEndPoint = falling;
            Assert.Same(programmed, falling.RoleProgramming);
            Assert.Same(programmed, programmed.RoleProgramming);
        }

        [Fact]
        public void ShiftsClashWhenSelectedByTheSameButtons()
        {
            Base profile = OpenSample().Root;
            ShiftList shifts = Shifts(profile);
            // The second shift's buttons match no other shift's. A new shift with no buttons
            // clashes with the first shift, and once it is selected by the second shift's button,
            // it clashes with that shift instead.
            Assert.Null(shifts.ClashesWithSelectionSet(ShiftAt(profile, 1)));
            Shift bare = Shift.CreateNode(shifts);
            Assert.Same(ShiftAt(profile, 0), shifts.ClashesWithSelectionSet(bare));
            // The button read from text is parented to a combo inside a new selection set of the
            // bare shift.
            ButtonCombo combo = ButtonCombo.CreateNode(SelectionSet.CreateNode(bare));
            ((ButtonHid)OpenText("[buttonhid hid=0x90002]")).Parent = combo;
            Assert.Same(ShiftAt(profile, 1), shifts.ClashesWithSelectionSet(bare));
        }

        [Theory]
        [InlineData(0x00010033u, typeof(ControlAxis), typeof(ControlMiniStick))] // ministick shares its axis's hid
        [InlineData(0x00090012u, typeof(ControlButton), typeof(ControlButton))]  // nested control
        [InlineData(0x00090099u, null, null)]
        public void ControlsAreFoundByHid(uint hid, Type programmable, Type assigned)
        {
            Base profile = OpenSample().Root;
            // The template search gives the programmable control for a hid, and FindControl gives
            // the control assigned in a shift; for a ministick's axis these differ.
            NodeControl template = ControlProgrammable.FindProgrammableControl(hid, Templates(profile));
            NodeControl control = ShiftAt(profile, 0).FindControl(hid);
            Assert.Equal(programmable, template == null ? null : template.GetType());
            Assert.Equal(assigned, control == null ? null : control.GetType());
        }

        [Fact]
        public void CommandsAreFoundByGuid()
        {
            CommandList commands = (CommandList)OpenSample().Root.FindChild(CommandList.StaticTag);
            // GetCommand returns null for an unknown guid instead of throwing.
            Assert.Equal("Jump Macro", commands.GetCommand(Macro).Name);
            Assert.Null(commands.GetCommand(Guid.NewGuid()));
        }

        [Fact]
        public void GetChildControlIndexesTheAssignments()
        {
            Base profile = OpenSample().Root;
            // GetChildControl indexes the shift's assignments; an index past the end gives null,
            // and so does any index on a new shift without a parent.
            Assert.Equal(0x00010039u, ShiftAt(profile, 0).GetChildControl(4).Hid);
            Assert.Null(ShiftAt(profile, 0).GetChildControl(8));
            Assert.Null(Shift.CreateNode(null).GetChildControl(0));
        }

        [Fact]
        public void AssignShiftCommandReusesTheShiftCommandAndSavesIt()
        {
            Pr0file file = OpenSample();
            CommandAction action = (CommandAction)((CommandList)file.Root.FindChild(CommandList.StaticTag)).GetCommand(Fire);
            // The sample's first shift already holds a ShiftCommand; after the save, both shifts
            // hold exactly one naming Fire, so the existing node is reused and a new one is marked
            // to be saved.
            ShiftAt(file.Root, 0).AssignShiftCommand(action);
            ShiftAt(file.Root, 1).AssignShiftCommand(action);
            Base reopened = SaveAndReopen(file);
            foreach (int i in new[] { 0, 1 })
            {
                Shift shift = ShiftAt(reopened, i);
                // Single with a value counts the child types equal to ShiftCommand and requires
                // exactly one.
                Assert.Single(TypesOf(shift), typeof(ShiftCommand));
                Assert.Equal(Fire, ((ShiftCommand)shift.FindChild(ShiftCommand.StaticTag)).Command);
            }
        }

        [Theory]
        [InlineData("[button role=Bands [bands [band value=1 command=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]]", 1, true, true)]
        [InlineData("[button role=Bands [bands [band value=1 command=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]]", 0, true, false)]
        [InlineData("[hat role=Bands [bands [band] [band value=5 command=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]]", 5, true, true)]
        [InlineData("[button [bands [band value=1 command=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]]", 1, false, false)]
        [InlineData("[axis role=Directional [bands [band value=1 command=1b4e28ba-2fa1-11d2-883f-0016d3cca427]]]", 1, true, false)]
        public void CommandSlotsAreTheBandValuesOfABandedControl(string text, int slot, bool programmed, bool found)
        {
            // Command(slot) matches the slot against band values: slot 1 finds the band of value
            // 1, and slot 0 finds none. A band without a value does not hide a later one. A button
            // without a role is not programmed and gives Guid.Empty, and a directional role
            // ignores a bands child.
            ControlProgrammable control = (ControlProgrammable)OpenText(text);
            Assert.Equal(programmed, control.Programmed);
            Assert.Equal(found ? Fire : Guid.Empty, control.Command(slot));
        }
    }
}
