using System;
using System.IO;
using System.Xml;
using Dravovex.DataProcess;
using Xunit;

namespace Dravovex.Tests
{
    public class MRUInfoTests
    {
        private static XmlTextReader ReaderAt(string xml)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            reader.ReadToFollowing("InfoEntity");
            return reader;
        }

        [Fact]
        public void Serialize_ThenDeserialize_GivesTheEntryBack()
        {
            DateTime when = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Local);
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            new MRUInfo(@"C:\docs\a.txt", 3, when).Serialize(writer);
            writer.Flush();

            MRUInfo back = MRUInfo.Deserialize(ReaderAt(text.ToString()));

            Assert.Equal(@"C:\docs\a.txt", back.FilePath);
            Assert.Equal(3, back.AccessCount);
            Assert.Equal(when, back.LastAccessTime);
        }

        [Theory]
        [InlineData("<InfoEntity AccessCount=\"1\" LastAccessTime=\"0\"/>")]
        [InlineData("<InfoEntity Path=\"a.txt\" LastAccessTime=\"0\"/>")]
        [InlineData("<InfoEntity Path=\"a.txt\" AccessCount=\"1\"/>")]
        public void Deserialize_AnEntryMissingAnAttribute_GivesNull(string xml)
        {
            Assert.Null(MRUInfo.Deserialize(ReaderAt(xml)));
        }
    }
}
