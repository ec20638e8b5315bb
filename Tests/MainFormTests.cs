/*
 * Tests MainForm against the fixture device: the state it starts in, the lists a scan fills, the
 * filters, the rotating ads and the About item of the system menu. Private members are reached by
 * name through Ui's helpers. Dialogs records or answers the message boxes and dialogs the form
 * opens.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aldato;
using Xunit;

namespace IPodCopy.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Returns the text of one column for every item, sorted, so the asserts do not depend on
        /// the list's order.
        /// </summary>
        private static string[] Column(ListView list, int column)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void StartsCollapsedWithoutIPodAndAsksBeforeClosing()
        {
            MainForm form = new MainForm();
            try
            {
                // Show and DoEvents let the form's load handling run before the checks.
                form.Show();
                Application.DoEvents();
                Assert.Equal("iPod copy tool", form.Text);
                Assert.False(Ui.Get<TabControl>(form, "filesTab").Visible);
                Button ipodBtn = Ui.Get<Button>(form, "ipodBtn");
                Assert.False(ipodBtn.Enabled);
                // The trailing space is part of the button text.
                Assert.Equal("iPod not connected ", ipodBtn.Text);
                Assert.True(form.changeAdTimer.Enabled);

                using (Dialogs dialogs = new Dialogs())
                {
                    // Closing asks for confirmation first; the form is still open afterward, so
                    // the close was not carried out.
                    form.Close();
                    Ui.PumpUntil(() => dialogs.Texts.Count > 0);
                    Assert.Equal("Are you sure you want to exit?", dialogs.Texts[0]);
                }
                Assert.False(form.IsDisposed);
                Assert.True(form.Visible);
            }
            finally
            {
                // Disposed in finally because this form was built directly rather than through
                // Ui.NewForm.
                form.Dispose();
            }
        }

        [Fact]
        public void ScanListsSongsAndVideosByTheirTags()
        {
            using (MainForm form = Ui.NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                // Another program has the video open and lets others only read it.
                using (new FileStream(Path.Combine(Ui.Music, "F02", "CLIP.mp4"), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The scan runs while the clip is held open read-only, and it must still list
                    // the clip without showing any message.
                    Ui.Scan(form, Ui.IPod);
                }
                Assert.Empty(dialogs.Texts);

                ListView music = Ui.Get<ListView>(form, "musicFilesList");
                ListView video = Ui.Get<ListView>(form, "videoFilesList");
                ListViewItem untagged = Ui.Song(form, "NOTG.mp3");
                // An untagged song is named "song_" plus its one-based position in the list.
                Assert.Equal("song_" + (untagged.Index + 1), untagged.Text);
                Assert.Equal(new[] { "Alpha", "Beta", "Caf\u00E9 Noir", untagged.Text }.OrderBy(t => t), Column(music, 0));
                // Column 1 is the artist and column 2 the album; the untagged song gives the empty
                // strings.
                Assert.Equal(new[] { "", "Band", "Band", "Ensemble" }, Column(music, 1));
                Assert.Equal(new[] { "", "First", "First", "Second" }, Column(music, 2));
                Assert.True(music.Items.Cast<ListViewItem>().All(i => i.Checked));
                Assert.Equal(new[] { "Clip One" }, Column(video, 0));
                // The clip is tiny, so its size shows as 0.00 megabytes, with two decimals.
                Assert.Equal(new[] { "0.00 Mb" }, Column(video, 1));

                // Each filter box holds an empty entry followed by each distinct value once: Band
                // belongs to two songs but is listed once.
                Assert.Equal(new object[] { "", "Band", "Ensemble" }, Ui.Get<ComboBox>(form, "artistFilterCbx").Items.Cast<object>().ToArray());
                Assert.Equal(new object[] { "", "First", "Second" }, Ui.Get<ComboBox>(form, "albumFilterCbx").Items.Cast<object>().ToArray());
                Assert.Equal("5 files were found", Ui.Get<Label>(form, "status").Text);
                // Six files, the device's text file among them; the last one seen shows 100%.
                Assert.Equal(6, Ui.Get<int>(form, "numFiles"));
                Assert.Equal(6, Ui.Get<int>(form, "tempNumFiles"));
            }
        }

        [Fact]
        public void CountShowsFromTheFirstFileFound()
        {
            using (MainForm form = Ui.NewForm())
            {
                Ui.Scan(form, Path.Combine(Ui.Music, "F02"));
                // With only the clip under the scanned folder, the count reads 1.
                Assert.Equal("1 files were found", Ui.Get<Label>(form, "status").Text);
            }
        }

        [Fact]
        public void FiltersNarrowTheListsAndLooseningBringsItemsBack()
        {
            using (MainForm form = Ui.NewForm())
            {
                Ui.Scan(form, Ui.IPod);
                ListView music = Ui.Get<ListView>(form, "musicFilesList");
                ListView video = Ui.Get<ListView>(form, "videoFilesList");
                ComboBox artist = Ui.Get<ComboBox>(form, "artistFilterCbx");
                ComboBox album = Ui.Get<ComboBox>(form, "albumFilterCbx");
                TextBox title = Ui.Get<TextBox>(form, "titleFilter");
                TextBox videoTitle = Ui.Get<TextBox>(form, "videoTitleFilter");

                // The artist and album filters combine: Band and Second together match nothing,
                // and clearing the artist leaves the Second album alone.
                artist.Text = "Band";
                Assert.Equal(new[] { "Alpha", "Beta" }, Column(music, 0));
                album.Text = "Second";
                Assert.Empty(music.Items);
                artist.Text = "";
                Assert.Equal(new[] { "Caf\u00E9 Noir" }, Column(music, 0));
                album.Text = "";
                // The title filter matches part of a title regardless of case, so "CAF" finds Café
                // Noir.
                title.Text = "CAF";
                Assert.Equal(new[] { "Caf\u00E9 Noir" }, Column(music, 0));
                title.Text = "";
                Assert.Equal(4, music.Items.Count);

                // The video title filter also ignores case, so "one" matches "Clip One".
                videoTitle.Text = "one";
                Assert.Equal(new[] { "Clip One" }, Column(video, 0));
                videoTitle.Text = "two";
                Assert.Empty(video.Items);
                videoTitle.Text = "";
                Assert.Single(video.Items);
            }
        }

        [Fact]
        public void AdsRotateAndWrapWhenTheListShrinks()
        {
            using (MainForm form = Ui.NewForm())
            {
                LinkLabel ad = Ui.Get<LinkLabel>(form, "productAd");
                Advertising.m_AdText = new[] { "first", "second", "third" };
                MainForm.adIterator = 0;
                // Each tick moves to the next ad, so from index 0 it shows index 1, "second".
                Ui.Call(form, "changeAdTimer_Tick", null, EventArgs.Empty);
                Assert.Equal("second", ad.Text);
                // A list fetched later may be shorter than the index reached.
                MainForm.adIterator = 5;
                // With the index at 5, past the three entries, the tick wraps back to the first
                // ad.
                Ui.Call(form, "changeAdTimer_Tick", null, EventArgs.Empty);
                Assert.Equal("first", ad.Text);
            }
        }

        [Fact]
        public void SystemMenuAboutShowsNameVersionAndIcon()
        {
            using (MainForm form = Ui.NewForm())
            {
                string[] texts = null;
                Icon icon = null;
                using (new Dialogs(dialog =>
                {
                    // The callback records the dialog's control texts and icon, then closes the
                    // dialog with OK.
                    texts = dialog.Controls.Cast<Control>().Select(c => c.Text).ToArray();
                    icon = dialog.Icon;
                    dialog.AcceptButton.PerformClick();
                    return true;
                }))
                {
                    // 0x112 is WM_SYSCOMMAND, and 1001 in wParam is the command the form handles
                    // as its About item; WndProc is protected, so Ui.Call reaches it.
                    Message m = Message.Create(form.Handle, 0x112, (IntPtr)1001, IntPtr.Zero);
                    Ui.Call(form, "WndProc", m);
                }
                Assert.Contains("iPod Copy Tool", texts);
                Assert.Contains("Version 1.01", texts);
                // The dialog is given the form's own Icon object, not a copy.
                Assert.Same(form.Icon, icon);
            }
        }
    }
}
