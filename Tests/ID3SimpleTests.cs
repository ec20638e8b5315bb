/*
 * Reads tags from the fixture files through ID3Simple and compares title, artist, album, year and
 * genre with the expected values.
 */
using System.IO;
using ID3Tag;
using Xunit;

namespace IPodCopy.Tests
{
    public class ID3SimpleTests
    {
        public ID3SimpleTests()
        {
            // Runs before every test, since xUnit builds a new instance for each.
            ID3Simple.InitQT();
        }

        private static string[] Tags(string path)
        {
            ID3Simple tag = new ID3Simple(path);
            return new[] { tag.getTitle(), tag.getArtist(), tag.getAlbum(), tag.getYear(), tag.getGenre() };
        }

        [Fact]
        public void Mp3TagsReadBack()
        {
            Assert.Equal(new[] { "Alpha", "Band", "First", "2004", "Rock" },
                Tags(Path.Combine(Ui.Music, "F00", "ALPH.mp3")));
        }

        [Fact]
        public void M4aNonAsciiTitleReadsBackUnchanged()
        {
            // The é must come back as the same single character.
            Assert.Equal(new[] { "Caf\u00E9 Noir", "Ensemble", "Second", "2006", "Jazz" },
                Tags(Path.Combine(Ui.Music, "F00", "CAFE.m4a")));
        }

        [Fact]
        public void UntaggedNonMediaAndMissingFilesGiveEmptyTags()
        {
            string[] empty = { "", "", "", "", "" };
            Assert.Equal(empty, Tags(Path.Combine(Ui.Music, "F01", "NOTG.mp3")));
            // A device file that holds no media, and a path that does not exist, both give five
            // empty strings.
            Assert.Equal(empty, Tags(Path.Combine(Ui.IPod, "iPod_Control", "Device", "SysInfo")));
            Assert.Equal(empty, Tags(Path.Combine(Ui.Music, "missing.mp3")));
        }
    }
}
