/*
 * Tests the bracket-text tree library. They cover reading text into schema-typed nodes, rejecting
 * malformed or schema-breaking input, and validating against a definition written in the same
 * bracket syntax. They also cover lenient building that only flags unknown tags, path selection
 * and node moves, and a save-and-reopen round trip. Read is the shared helper: it wraps text in a
 * UTF-8 memory stream and reports whether Open accepted it, so each test can check both the
 * outcome and the resulting tree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using BraveRia;
using BraveRia.Schema;
using BraveRia.Schema.MD;
using BraveRia.TreeBuilder;
using BraveRia.Validator;
using Xunit;
using Record = BraveRia.Record;

namespace ProfileEditor.Tests
{
    public class BraveRiaTests
    {
        /// <summary>
        /// Builds a reader over the MD schema singleton and returns it even when Open failed, so
        /// callers must check opened before relying on Root.
        /// </summary>
        static GenericSchemaReader Read(string text, out bool opened)
        {
            GenericSchemaReader reader = new GenericSchemaReader(BraveRia.Schema.MD.Schema.Instance);
            opened = reader.Open(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            return reader;
        }

        [Fact]
        public void BracketTextReadsIntoTypedNodes()
        {
            bool opened;
            // foreground_x_degrees=1E is expected to come back as 0x1E (30), so a bare number here
            // is read as hexadecimal. hid shows that an 0x prefix is accepted too, and the
            // single-quoted res value keeps its inner space.
            GenericSchemaReader reader = Read("[model [unit foreground_x_degrees=1E activeunit=true [part hid=0x90001 res='a b.png']]]", out opened);
            Assert.True(opened);
            Model model = Assert.IsType<Model>(reader.Root);
            Unit unit = Assert.IsType<Unit>(model.GetChild(0));
            Assert.Equal(0x1Eu, unit.ForegroundXDegrees);
            Assert.True(unit.Activeunit);
            Part part = Assert.IsType<Part>(unit.GetChild(0));
            Assert.Equal(0x90001u, part.Hid);
            Assert.Equal("a b.png", part.Res);
        }

        /// <summary>
        /// Each case must make Open return false rather than throw, including a document that
        /// merely ends early and a known tag placed under the wrong parent.
        /// </summary>
        [Theory]
        [InlineData("[model [unit]")]        // bracket left open
        [InlineData("[model [unit x]]")]     // attribute without a value
        [InlineData("[model [bogus]]")]      // tag the schema does not know
        [InlineData("[model [part]]")]       // known tag in the wrong place
        [InlineData("[unit]")]               // wrong root
        public void BadDocumentsAreRejected(string text)
        {
            bool opened;
            Read(text, out opened);
            Assert.False(opened);
        }

        [Fact]
        public void ValidatorFollowsItsDefinition()
        {
            // The validator's own definition is a bracket tree: a may hold b and d, b may hold c,
            // and c and d hold nothing.
            ValidatorInContext validator = new ValidatorInContext(new MemoryStream(Encoding.UTF8.GetBytes("[a [b [c]] [d]]")));
            // Every tag gets a plain Record factory, so the schema knows all four names and only
            // the validator decides where each may appear.
            QuickerSchema schema = new QuickerSchema(validator, delegate (QuickerSchema s)
            {
                foreach (string tag in new string[] { "a", "b", "c", "d" })
                {
                    // Each delegate captures its own copy of the tag, so every Record it builds is
                    // named after the tag it was registered for.
                    string t = tag;
                    s.Register(t, delegate (Base parent) { return new BraveRia.Record(parent, t); });
                }
            });
            GenericSchemaReader reader = new GenericSchemaReader(schema);
            // Accepted even though c repeats and b appears after d: a child is allowed by being
            // listed under its parent's tag, whatever its count or order.
            Assert.True(reader.Open(new MemoryStream(Encoding.UTF8.GetBytes("[a [b [c] [c]] [d] [b]]"))));
            // Rejected because the definition gives d no children, so c under d is out of place.
            Assert.False(reader.Open(new MemoryStream(Encoding.UTF8.GetBytes("[a [d [c]]]"))));
        }

        [Fact]
        public void LenientBuilderFlagsOnlyUnknownElements()
        {
            // One valid document and one holding an unknown tag: Read succeeds for both, and the
            // flag is set only for the second.
            foreach (string text in new string[] { "[model [unit [part]]]", "[model [bogus]]" })
            {
                BasicTreeBuilder builder = new BasicTreeBuilder();
                builder.LoadSchemaProperties(BraveRia.Schema.MD.Schema.Instance);
                Assert.True(new Read_Pr0().Read(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))), builder));
                Assert.Equal(text.Contains("bogus"), builder.UnknownElementsEncountered);
            }
        }

        [Fact]
        public void PathsReachEveryMatchingSiblingAndMovesKeepTheTreeWhole()
        {
            // [r (comment) [a [b [x]]] [a] [a [b [y]]]] under an invisible parent
            Base top = new InvisibleParent(null);
            Record r = new Record(top, "r");
            new Comment(r, "note");
            // Constructing a Record with a parent appends it as that parent's last child; the
            // order assertions below rely on this.
            Record b1 = new Record(new Record(r, "a"), "b"), x = new Record(b1, "x");
            Record a2 = new Record(r, "a");
            Record b2 = new Record(new Record(r, "a"), "b"), y = new Record(b2, "y");
            Collection<Base> found = new Collection<Base>();
            // Gives the children of every a under r, so the middle a, which has none, adds
            // nothing, and the comment node is not matched.
            r.SelectChildren("a", null, found);
            Assert.Equal(new Base[] { b1, b2 }, found);
            found.Clear();
            // Gives the children of the nodes reached by the path, so the leaf records x and y
            // rather than the b nodes.
            r.SelectChildren2("a/b", null, found);
            Assert.Equal(new Base[] { x, y }, found);
            List<Base> seen = new List<Base>();
            // Unlike SelectChildren2, the callback gets the nodes at the end of the path
            // themselves: both b records, in document order.
            r.ProcessPathImmediate("a/b", delegate (Base n) { seen.Add(n); });
            Assert.Equal(new Base[] { b1, b2 }, seen);
            seen.Clear();
            // Enumerates from the invisible top down the path r/a and reports every node on the
            // way: r first, then each a including the childless one.
            new EnumNodes().Enum(top, delegate (Base n) { seen.Add(n); return EnumNodesState.Continue; }, "r/a");
            Assert.Equal(new Base[] { r, b1.Parent, a2, b2.Parent }, seen);
            // x leaves b1 and is placed under y's parent just before y, so b1 is left empty and b2
            // holds x then y.
            x.InsertBefore(y);
            Assert.Same(b2, x.Parent);
            Assert.False(b1.HasChildren);
            Assert.Equal(new Base[] { x, y }, new Base[] { b2.GetChild(0), b2.GetChild(1) });
        }

        [Fact]
        public void WrittenTreeReadsBackTheSame()
        {
            bool opened;
            // Uses an 0x-prefixed number and a backslash-escaped quote inside res, so that the
            // writer has to re-escape the quote for the text to read back.
            string text = "[model [unit background_y_degrees=0x5A [part hid=0x10030 res='it\\'s here.png']] [unit activeunit=true]]";
            GenericSchemaReader reader = Read(text, out opened);
            Assert.True(opened);
            // A real temporary file, deleted in finally whether or not the assertions pass.
            string path = Path.GetTempFileName();
            try
            {
                reader.Save(path);
                GenericSchemaReader again = new GenericSchemaReader(BraveRia.Schema.MD.Schema.Instance);
                Assert.True(again.Open(path));
                // The dumps of both trees must match in full, and the escaped quote must come back
                // as a plain apostrophe.
                Assert.Equal(SdSchemaTests.Dump(reader.Root), SdSchemaTests.Dump(again.Root));
                Assert.Equal("it's here.png", ((Part)again.Root.GetChild(0).GetChild(0)).Res);
            }
            finally { File.Delete(path); }
        }
    }
}
