using System.IO;
using System.Text;
using BraveRia;
using BraveRia.Schema;
using BraveRia.Schema.MD;
using BraveRia.Validator;
using Xunit;

namespace ProfileEditor.Tests
{
    public class BraveRiaTests
    {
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
            ValidatorInContext validator = new ValidatorInContext(new MemoryStream(Encoding.UTF8.GetBytes("[a [b [c]] [d]]")));
            QuickerSchema schema = new QuickerSchema(validator, delegate (QuickerSchema s)
            {
                foreach (string tag in new string[] { "a", "b", "c", "d" })
                {
                    string t = tag;
                    s.Register(t, delegate (Base parent) { return new BraveRia.Record(parent, t); });
                }
            });
            GenericSchemaReader reader = new GenericSchemaReader(schema);
            Assert.True(reader.Open(new MemoryStream(Encoding.UTF8.GetBytes("[a [b [c] [c]] [d] [b]]"))));
            Assert.False(reader.Open(new MemoryStream(Encoding.UTF8.GetBytes("[a [d [c]]]"))));
        }

        [Fact]
        public void WrittenTreeReadsBackTheSame()
        {
            bool opened;
            string text = "[model [unit background_y_degrees=0x5A [part hid=0x10030 res='it\\'s here.png']] [unit activeunit=true]]";
            GenericSchemaReader reader = Read(text, out opened);
            Assert.True(opened);
            string path = Path.GetTempFileName();
            try
            {
                reader.Save(path);
                GenericSchemaReader again = new GenericSchemaReader(BraveRia.Schema.MD.Schema.Instance);
                Assert.True(again.Open(path));
                Assert.Equal(SdSchemaTests.Dump(reader.Root), SdSchemaTests.Dump(again.Root));
                Assert.Equal("it's here.png", ((Part)again.Root.GetChild(0).GetChild(0)).Res);
            }
            finally { File.Delete(path); }
        }
    }
}
