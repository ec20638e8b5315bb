/*
 * Tests the destination-folder dialog and copying from the fixture device into folders under a
 * temporary directory. MainForm's folder settings are static fields, set through Ui.Set with a
 * null target before each copy. Copy presses the copy button, waits for the worker thread while
 * pumping messages, and checks that the form has returned to its idle state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace IPodCopy.Tests
{
    public class CopyTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance; "N" gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ipodcopy-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit calls this after each test, and the tree is deleted with every file copied into
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FoldersSetInTheDialogAreSavedAndLoadedAgain()
        {
            // Removes saved options so earlier runs do not change what LoadOptions reads.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PrivaRen\iPod Copy", false);
            using (MainForm form = Ui.NewForm())
            {
                using (new Dialogs(dialog =>
                {
                    // The text boxes come in the order they were added (music, pictures, video),
                    // and the check boxes come as artist, then album.
                    TextBox[] folders = dialog.Controls.OfType<TextBox>().ToArray();
                    CheckBox[] options = dialog.Controls.OfType<CheckBox>().ToArray();
                    folders[0].Text = @"C:\My iPod\Music";
                    folders[2].Text = @"D:\Video\";
                    options[0].Checked = true;
                    options[1].Checked = false;
                    dialog.AcceptButton.PerformClick();
                    return true;
                }))
                {
                    // Opens the folder dialog; the callback above fills it and presses OK.
                    Ui.Call(form, "pcBtn_Click", null, EventArgs.Empty);
                }
                // The statics are cleared so the asserts below can pass only if LoadOptions reads
                // the values back from the registry.
                Ui.Set(null, "musicFolder", "");
                Ui.Set(null, "videoFolder", "");
                Ui.Set(null, "createDirForArtist", false);
                Ui.Set(null, "createDirForAlbum", true);

                Ui.Call(form, "LoadOptions");
                // AsFolder added the trailing backslash; the video folder already had one and
                // keeps just that one.
                Assert.Equal(@"C:\My iPod\Music\", Ui.Get<string>(null, "musicFolder"));
                Assert.Equal(@"D:\Video\", Ui.Get<string>(null, "videoFolder"));
                Assert.True(Ui.Get<bool>(null, "createDirForArtist"));
                Assert.False(Ui.Get<bool>(null, "createDirForAlbum"));
            }
        }

        private static void SetFolders(string music, string video, bool artistAndAlbumDirs)
        {
            // The backslash is added here as the dialog would add it.
            Ui.Set(null, "musicFolder", music + "\\");
            Ui.Set(null, "videoFolder", video + "\\");
            Ui.Set(null, "createDirForArtist", artistAndAlbumDirs);
            Ui.Set(null, "createDirForAlbum", artistAndAlbumDirs);
        }

        private static void Copy(MainForm form)
        {
            Ui.Call(form, "copyBtn_Click", null, EventArgs.Empty);
            Thread copy = Ui.Get<Thread>(form, "threadToStart");
            // Messages are pumped while waiting, so updates the worker posts to the form are
            // handled.
            Ui.PumpUntil(() => !copy.IsAlive);
            Assert.Equal("Copy files to PC", Ui.Get<Button>(form, "copyBtn").Text);
            Assert.False(Ui.Get<PictureBox>(form, "noteGreen").Visible);
        }

        [Fact]
        public void CopyIntoArtistAndAlbumFoldersStopsAfterThreeFiles()
        {
            string music = Path.Combine(dir, "music");
            string video = Path.Combine(dir, "video");
            // A file already sits at the target path of the Café Noir song; it still reads "kept"
            // after the copy, so it is not overwritten.
            string cafe = Path.Combine(music, "Ensemble", "Second", "Caf\u00E9 Noir.m4a");
            Directory.CreateDirectory(Path.GetDirectoryName(cafe));
            File.WriteAllText(cafe, "kept");

            using (MainForm form = Ui.NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                SetFolders(music, video, true);
                Ui.Scan(form, Ui.IPod);
                // Each of ? / : * in the title becomes '.': "Why? A/B: C*" gives "Why. A.B. C."
                // plus ".mp3".
                Ui.Song(form, "ALPH.mp3").Text = "Why? A/B: C*";
                Ui.Song(form, "BETA.mp3").Checked = false;
                // The untagged song has no artist or album, so it lands directly in the music
                // folder under its list text.
                ListViewItem untagged = Ui.Song(form, "NOTG.mp3");
                Copy(form);

                Assert.Equal(File.ReadAllBytes(Path.Combine(Ui.Music, "F00", "ALPH.mp3")),
                    File.ReadAllBytes(Path.Combine(music, "Band", "First", "Why. A.B. C..mp3")));
                Assert.Equal("kept", File.ReadAllText(cafe));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Ui.Music, "F01", "NOTG.mp3")),
                    File.ReadAllBytes(Path.Combine(music, untagged.Text + ".mp3")));
                // The video is the fourth checked file.
                Assert.False(Directory.Exists(video));
                // Alpha, Café Noir and the untagged song use up the three allowed files, with the
                // skipped Café Noir counted among them. So the video is never copied, and this
                // single message appears.
                Assert.Equal(new[] { "Unregistered version copies only 3 files. Please, register." }, dialogs.Texts);
            }
        }

        [Fact]
        public void CopyWithoutFoldersNamesSongsByArtistAlbumAndTitle()
        {
            string music = Path.Combine(dir, "music");
            string video = Path.Combine(dir, "video");

            using (MainForm form = Ui.NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                SetFolders(music, video, false);
                Ui.Scan(form, Ui.IPod);
                Ui.Song(form, "NOTG.mp3").Checked = false;
                Ui.Song(form, "BETA.mp3").Checked = false;
                Copy(form);

                // Without artist or album folders, a song is named artist_album_title. With only
                // three files checked, the limit is not reached, so no message appears.
                Assert.Equal(new[] { "Band_First_Alpha.mp3", "Ensemble_Second_Caf\u00E9 Noir.m4a" },
                    Directory.GetFiles(music).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Ui.Music, "F02", "CLIP.mp4")),
                    File.ReadAllBytes(Path.Combine(video, "Clip One.mp4")));
                Assert.Empty(dialogs.Texts);

                // A copy stopped in the middle of a file, then started again, copies all of it.
                string big = Path.Combine(dir, "big.mp4");
                File.WriteAllBytes(big, new byte[10000]);
                Ui.Set(null, "stopRequest", true);
                // The static stopRequest halts this copy midway; it is cleared so the second call
                // runs to the end and replaces the partial file with all 10000 bytes.
                Ui.Call(form, "SafeCopyFile", big, video + "\\big.mp4");
                Ui.Set(null, "stopRequest", false);
                Ui.Call(form, "SafeCopyFile", big, video + "\\big.mp4");
                Assert.Equal(10000, new FileInfo(Path.Combine(video, "big.mp4")).Length);
            }
        }
    }
}
