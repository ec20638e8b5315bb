/*
 * Builds the folder dialog in code and hands its results back through public fields. The
 * constructor puts the caller's values both in those fields and in the controls. Only okBtn_Click
 * copies the edited controls back, and it adds a trailing backslash to each non-empty folder
 * through AsFolder. Cancel closes through its DialogResult alone, so the fields keep what the
 * caller passed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPodCopy
{
    /// <summary>
    /// Asks for the music, pictures and video folders and whether songs go into artist and album
    /// folders. The fields change only when the dialog closes with OK.
    /// </summary>
    public class OutputFoldersForm : Form
    {
        /// <summary>
        /// Read by the caller after ShowDialog returns; they equal the constructor arguments unless
        /// OK was pressed.
        /// </summary>
        public string musicFolder;
        public string picturesFolder;
        public string videoFolder;
        public bool createDirForArtist;
        public bool createDirForAlbum;

        private TextBox musicFolderTxt;
        private TextBox picturesFolderTxt;
        private TextBox videoFolderTxt;
        private CheckBox artistDirChk;
        private CheckBox albumDirChk;
        private Button okBtn;
        private Button cancelBtn;

        public OutputFoldersForm(string musicFolder, string picturesFolder, string videoFolder,
            bool createDirForArtist, bool createDirForAlbum)
        {
            this.musicFolder = musicFolder;
            this.picturesFolder = picturesFolder;
            this.videoFolder = videoFolder;
            this.createDirForArtist = createDirForArtist;
            this.createDirForAlbum = createDirForAlbum;

            SuspendLayout();
            // Each folder takes 46 pixels: the caption at top and the text box 20 below it, so the
            // tops run 12, 58 and 104. The two options follow at 150 and 174, above the buttons at
            // 206.
            musicFolderTxt = AddFolder("Music folder", 12, musicFolder);
            picturesFolderTxt = AddFolder("Pictures folder", 58, picturesFolder);
            videoFolderTxt = AddFolder("Video folder", 104, videoFolder);
            artistDirChk = AddOption("Create a folder for each artist", 150, createDirForArtist);
            albumDirChk = AddOption("Create a folder for each album", 174, createDirForAlbum);

            okBtn = new Button();
            okBtn.Location = new Point(216, 206);
            okBtn.Size = new Size(75, 23);
            okBtn.Text = "OK";
            // OK has no DialogResult of its own; its handler sets one after saving the fields, and
            // AcceptButton sends Enter to the same handler.
            okBtn.Click += new EventHandler(okBtn_Click);
            cancelBtn = new Button();
            cancelBtn.Location = new Point(297, 206);
            cancelBtn.Size = new Size(75, 23);
            cancelBtn.Text = "Cancel";
            // Cancel needs no handler: its DialogResult closes the dialog, and CancelButton maps
            // Escape to it.
            cancelBtn.DialogResult = DialogResult.Cancel;
            Controls.Add(okBtn);
            Controls.Add(cancelBtn);

            AcceptButton = okBtn;
            CancelButton = cancelBtn;
            ClientSize = new Size(384, 241);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Destination folders";
            ResumeLayout(false);
        }

        /// <summary>
        /// Adds a caption and a text box at the given top and returns the text box so the
        /// constructor can keep it.
        /// </summary>
        private TextBox AddFolder(string caption, int top, string folder)
        {
            Label label = new Label();
            TextBox text = new TextBox();
            label.Location = new Point(12, top);
            label.Size = new Size(360, 17);
            label.Text = caption;
            text.Location = new Point(12, top + 20);
            text.Size = new Size(360, 20);
            text.Text = folder;
            Controls.Add(label);
            Controls.Add(text);
            return text;
        }

        private CheckBox AddOption(string caption, int top, bool value)
        {
            CheckBox check = new CheckBox();
            check.Location = new Point(12, top);
            check.Size = new Size(360, 20);
            check.Text = caption;
            check.Checked = value;
            Controls.Add(check);
            return check;
        }

        // The copy appends file names straight to the folders, so each one that is set ends in a
        // backslash.
        private static string AsFolder(string folder)
        {
            // Surrounding spaces are dropped first, and an empty or all-space entry stays "" with
            // no backslash. For example, " C:\My iPod\Music " becomes "C:\My iPod\Music\", while
            // "D:\Video\" is left as it is.
            folder = folder.Trim();
            if (folder.Length > 0 && !folder.EndsWith("\\"))
            {
                folder = folder + "\\";
            }
            return folder;
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            musicFolder = AsFolder(musicFolderTxt.Text);
            picturesFolder = AsFolder(picturesFolderTxt.Text);
            videoFolder = AsFolder(videoFolderTxt.Text);
            createDirForArtist = artistDirChk.Checked;
            createDirForAlbum = albumDirChk.Checked;
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
