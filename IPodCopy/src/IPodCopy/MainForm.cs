/*
 * Finds a connected iPod by polling the drives for an iPod_Control folder, lists the music and
 * video files on it with their tag data, and copies the checked ones to folders on the PC. When
 * the drive appears, a timer tick counts its files on the UI thread. The iPod button then starts a
 * worker thread that walks the drive, and each file it finds is marshalled back through Invoke
 * into the visible lists and into the foundFiles and foundVideoFiles arrays that the filters
 * rebuild those lists from. The copy button turns the checked rows into parallel source and target
 * path arrays and hands them to a second worker thread. Both workers share the static
 * threadRunning and stopRequest flags, which block new work, stop a running loop and let closing
 * the window wait for it to end. Output folders and folder-layout options persist under a key in
 * the current user's registry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using ID3Tag;
using Aldato;

namespace IPodCopy
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl filesTab;
		private System.Windows.Forms.TabPage tabMusic;
		private System.Windows.Forms.Button deselectAllBtn;
		private System.Windows.Forms.Button selectAllBtn;
		private System.Windows.Forms.TextBox titleFilter;
		private System.Windows.Forms.ImageList switchButtonImages;
		private System.Windows.Forms.LinkLabel aldatoLink;
		private System.Windows.Forms.LinkLabel productAd;
		private System.Windows.Forms.Timer colorBubblesTimer;
		private System.Windows.Forms.PictureBox noteGreen;
		public System.Windows.Forms.Timer changeAdTimer;
		private System.Windows.Forms.TabPage tabVideo;
		private System.Windows.Forms.ListView videoFilesList;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button deselectAllVideoBtn;
		private System.Windows.Forms.Button selectAllVideoBtn;
		private System.Windows.Forms.TextBox videoTitleFilter;
        private Button switchDetails;
        /// <summary>
        /// Root of the detected iPod drive, or empty while none is found; ipodBtn_Click does
        /// nothing unless this directory exists.
        /// </summary>
        static string ipodDiskName = "";
		/// <summary>
		/// The output folders are joined directly to the file names in copyBtn_Click, so each one
		/// is expected to end with a backslash, as the defaults in LoadOptions do.
		/// </summary>
		static string musicFolder = "";
		static string picturesFolder = "";
		static string videoFolder = "";
		static string searchFolder = "";
		/// <summary>
		/// When true, the artist or album becomes a subfolder of the target path; when false, it is
		/// prefixed to the file name instead.
		/// </summary>
		static bool createDirForArtist = true;
		static bool createDirForAlbum = true;
		/// <summary>
		/// Set by the UI to end a running scan or copy; the scan loop, the copy loop and MyCopy's
		/// read loop check it between steps, and the worker clears it when it finishes.
		/// </summary>
		static bool stopRequest = false;
		/// <summary>
		/// True while a count, scan or copy runs; copyBtn_Click reads it to turn a click into a
		/// stop, and the drive timer keeps the iPod button disabled while it is set.
		/// </summary>
		static bool threadRunning = false;
		static bool customRunning = false;
		private Thread threadToStart;
		public static Advertising m_Ad;
        public bool registered = false;
		public static int adIterator = 0;

		public static int m_ProductId = 24;
		public static string m_sVersion = "1.01";
        private SearchPathForm spf;

        /// <summary>
        /// Number of files on the iPod as counted by countFiles; it is -1 until the first count,
        /// and ipodBtn_Click refuses to scan while it is zero or less, which also keeps the
        /// progress division in scanForFiles from dividing by zero.
        /// </summary>
        private int numFiles;
        /// <summary>
        /// Index into the 27-point arc that colorBubblesTimer_Tick moves the note picture along.
        /// </summary>
        private int bubblesPos;
        /// <summary>
        /// Running count of files visited by the current scan, the numerator of the scan progress.
        /// </summary>
        private int tempNumFiles;
        /// <summary>
        /// Parallel arrays filled by copyBtn_Click: entry i of targetFiles is the destination for
        /// entry i of sourceFiles. Slots past the checked items stay null and are skipped.
        /// </summary>
        private string[] sourceFiles;
        private string[] targetFiles;
        /// <summary>
        /// Every item the last scan added, in the order found; the filters rebuild the visible
        /// lists from these, so an item hidden by a filter stays in this array and comes back when
        /// the filter is cleared.
        /// </summary>
        private ListViewItem[] foundFiles;
        private ListViewItem[] foundVideoFiles;
		/// <summary>
		/// Delegate types used with Invoke so that the worker threads can update the controls on
		/// the UI thread.
		/// </summary>
		private delegate void DoShowProgress(int progress);
		private delegate void DoAddObject(string path, sbyte type);
		private delegate void DoShowMessage(string message);
        

		/// <summary>
		/// Codes passed with each found path to tell addObjectUI which list it belongs in.
		/// </summary>
		private class MediaFileType
		{
			public static sbyte Music;
			public static sbyte Picture;
			public static sbyte Video;
			/// <summary>
			/// Sets the three codes to Music 0, Picture 1 and Video 2; addObjectUI acts only on
			/// Music and Video, so a Picture path adds nothing.
			/// </summary>
			static MediaFileType()
			{
				Video = 2;
				Picture = 1;
				Music = 0;
			}
		}

        private System.Windows.Forms.ListView musicFilesListHidden;
        private Button ipodBtn;
        private Button pcBtn;
        private ProgressBar progressBar;
        private Label status;
        private ListView musicFilesList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private GroupBox groupBox1;
        private ComboBox albumFilterCbx;
        private ComboBox artistFilterCbx;
        private Button copyBtn;
        private System.Windows.Forms.Timer scanForIpodTimer;

		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Gets the window's system menu so that MainForm_Load can add Help and About entries to
        /// it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        //Creates a new item to be insert to system menu
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool InsertMenuW(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);
		
		/// <summary>
		/// Builds the controls, loads the saved options and starts the form collapsed. If any step
		/// throws, initialized stays false and the finally block disposes the base form before the
		/// exception leaves the constructor.
		/// </summary>
		public MainForm()
		{   bool initialized = false;

            try
            {
                //
                // Required for Windows Form Designer support
                //

                InitializeComponent();
                LoadOptions();
                // -1 marks the files as not counted yet; it keeps the iPod button from scanning
                // until scanForIpodTimer_Tick has counted the drive.
                numFiles = -1;
                LoadOptions();
                // The search form is given the search folder that LoadOptions has just read.
                spf = new SearchPathForm(searchFolder);
                bubblesPos = 0;//0-27
                switchDetails.ImageIndex = 1;
                // The form starts in the collapsed state, matching ImageIndex 1, which
                // switchDetails_Click treats as collapsed. It shrinks before the tab is hidden:
                // Mono moves only visible anchored controls.
                this.Size = new Size(Size.Width, Size.Height - filesTab.Size.Height);
                filesTab.Visible = false;

                m_Ad = new Advertising(m_ProductId, m_sVersion);
                // Only with at least one ad link does the starting ad index come from the time
                // value modulo the link count, which keeps the modulo from dividing by zero;
                // otherwise it stays at 0.
                if (Advertising.m_AdLink.Length > 0)
                {
                    adIterator = Clock.GetCurrentTime(0) % Advertising.m_AdLink.Length;
                }
                ID3Simple.InitQT();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Handler for unhandled exceptions that shows the exception's message in a message box.
        /// </summary>
        public static void MyException(Object sender, UnhandledExceptionEventArgs args)
        {
            //Cast the value of the ExceptionObject property to an
            //exception object.
            System.Exception e = args.ExceptionObject as System.Exception;
			MessageBox.Show(e.Message);
        } // MyException

		/// <summary>
		/// Clean up any resources being used
		/// </summary>
        private void ReleaseResources()
        {
            ID3Simple.DisposeQT();

            if (components != null)
            {

                components.Dispose();
            }
        }

        /// <summary>
        /// On explicit disposal, releases the tag library and the components first; the finally
        /// block still disposes the base form if that release throws. A finalizer call only
        /// disposes the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. switchButtonImages holds less_details.png at index 0 and
        /// more_details.png at index 1, so the switchDetails image index doubles as the expanded or
        /// collapsed flag. The drive, progress and ad timers tick every 500, 500 and 15000 ms.
        /// filesTab is anchored to the bottom so that it follows the form's height changes.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ColumnHeader[] musicColumns = null;
            System.Windows.Forms.ColumnHeader[] videoColumns = null;
            System.ComponentModel.ComponentResourceManager resources = null;
            System.Windows.Forms.Label label1 = null;
            System.Windows.Forms.Label label2 = null;
            System.Windows.Forms.Label label3 = null;
            System.Windows.Forms.Label label4 = null;

            components = new System.ComponentModel.Container();
            resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            label4 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            switchDetails = new System.Windows.Forms.Button();
            switchButtonImages = new System.Windows.Forms.ImageList(components);
            musicFilesList = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            columnHeader3 = new System.Windows.Forms.ColumnHeader();
            ipodBtn = new System.Windows.Forms.Button();
            pcBtn = new System.Windows.Forms.Button();
            progressBar = new System.Windows.Forms.ProgressBar();
            status = new System.Windows.Forms.Label();
            groupBox1 = new System.Windows.Forms.GroupBox();
            deselectAllBtn = new System.Windows.Forms.Button();
            selectAllBtn = new System.Windows.Forms.Button();
            titleFilter = new System.Windows.Forms.TextBox();
            albumFilterCbx = new System.Windows.Forms.ComboBox();
            artistFilterCbx = new System.Windows.Forms.ComboBox();
            copyBtn = new System.Windows.Forms.Button();
            scanForIpodTimer = new System.Windows.Forms.Timer(this.components);
            filesTab = new System.Windows.Forms.TabControl();
            tabMusic = new System.Windows.Forms.TabPage();
            tabVideo = new System.Windows.Forms.TabPage();
            groupBox2 = new System.Windows.Forms.GroupBox();
            deselectAllVideoBtn = new System.Windows.Forms.Button();
            selectAllVideoBtn = new System.Windows.Forms.Button();
            videoTitleFilter = new System.Windows.Forms.TextBox();
            videoFilesList = new System.Windows.Forms.ListView();
            columnHeader4 = new System.Windows.Forms.ColumnHeader();
            columnHeader6 = new System.Windows.Forms.ColumnHeader();
            aldatoLink = new System.Windows.Forms.LinkLabel();
            productAd = new System.Windows.Forms.LinkLabel();
            colorBubblesTimer = new System.Windows.Forms.Timer(this.components);
            noteGreen = new System.Windows.Forms.PictureBox();
            changeAdTimer = new System.Windows.Forms.Timer(this.components);
            groupBox1.SuspendLayout();
            filesTab.SuspendLayout();
            tabMusic.SuspendLayout();
            tabVideo.SuspendLayout();
            groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(noteGreen)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
			// 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 26);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(70, 13);
            label4.TabIndex = 4;
            label4.Text = "Title contains";
            // 
            // label3
			// 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 118);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(70, 13);
            label3.TabIndex = 4;
            label3.Text = "Title contains";
            // 
            // label2
			// 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(6, 68);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(36, 13);
            label2.TabIndex = 3;
            label2.Text = "Album";
            // 
            // label1
			// 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(6, 19);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(30, 13);
            label1.TabIndex = 1;
            label1.Text = "Artist";
            // 
            // switchDetails
			// 
            switchDetails.ImageIndex = 0;
            switchDetails.ImageList = this.switchButtonImages;
            switchDetails.Location = new System.Drawing.Point(772, 182);
            switchDetails.Name = "switchDetails";
            switchDetails.Size = new System.Drawing.Size(26, 26);
            switchDetails.TabIndex = 8;
            switchDetails.UseVisualStyleBackColor = true;
            switchDetails.Click += new EventHandler(this.switchDetails_Click);
            // 
            // switchButtonImages
			// 
            this.switchButtonImages.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("switchButtonImages.ImageStream"));
            this.switchButtonImages.TransparentColor = System.Drawing.Color.Transparent;
            this.switchButtonImages.Images.SetKeyName(0, "less_details.png");
            this.switchButtonImages.Images.SetKeyName(1, "more_details.png");
            // 
            // musicFilesList
			// 
            musicFilesList.CheckBoxes = true;
            musicColumns = new System.Windows.Forms.ColumnHeader[3];
            musicColumns[0] = columnHeader1;
            musicColumns[1] = columnHeader2;
            musicColumns[2] = columnHeader3;
            musicFilesList.Columns.AddRange(musicColumns);
            musicFilesList.GridLines = true;
            musicFilesList.Location = new System.Drawing.Point(6, 6);
            musicFilesList.Name = "musicFilesList";
            musicFilesList.Size = new System.Drawing.Size(600, 240);
            musicFilesList.TabIndex = 4;
            musicFilesList.UseCompatibleStateImageBehavior = false;
            musicFilesList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
			// 
            columnHeader1.Text = "Title";
            columnHeader1.Width = 200;
            // 
            // columnHeader2
			// 
            columnHeader2.Text = "Artist";
            columnHeader2.Width = 180;
            // 
            // columnHeader3
			// 
            columnHeader3.Text = "Album";
            columnHeader3.Width = 180;
            // 
            // ipodBtn
			// 
            this.ipodBtn.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.ipodBtn.Enabled = false;
            this.ipodBtn.Image = (System.Drawing.Image)(resources.GetObject("ipodBtn.Image"));
            this.ipodBtn.Location = new System.Drawing.Point(12, 12);
            this.ipodBtn.Name = "ipodBtn";
            this.ipodBtn.Size = new System.Drawing.Size(165, 165);
            this.ipodBtn.TabIndex = 0;
            this.ipodBtn.Text = "iPod not connected ";
            this.ipodBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.ipodBtn.UseVisualStyleBackColor = false;
            this.ipodBtn.Click += new System.EventHandler(this.ipodBtn_Click);
            // 
            // pcBtn
			// 
            this.pcBtn.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.pcBtn.Image = (System.Drawing.Image)(resources.GetObject("pcBtn.Image"));
            this.pcBtn.Location = new System.Drawing.Point(634, 12);
            this.pcBtn.Name = "pcBtn";
            this.pcBtn.Size = new System.Drawing.Size(165, 165);
            this.pcBtn.TabIndex = 1;
            this.pcBtn.Text = "Set desctination folder";
            this.pcBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.pcBtn.UseVisualStyleBackColor = false;
            this.pcBtn.Click += new System.EventHandler(this.pcBtn_Click);
            // 
            // progressBar
			// 
            this.progressBar.Location = new System.Drawing.Point(191, 136);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(431, 18);
            this.progressBar.TabIndex = 2;
            // 
            // status
			// 
            this.status.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.status.Location = new System.Drawing.Point(191, 160);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(431, 17);
            this.status.TabIndex = 3;
            this.status.Text = "Ready...";
            // 
            // groupBox1
			// 
            groupBox1.Controls.Add(deselectAllBtn);
            groupBox1.Controls.Add(selectAllBtn);
            groupBox1.Controls.Add(titleFilter);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(albumFilterCbx);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(artistFilterCbx);
            groupBox1.Location = new System.Drawing.Point(615, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(158, 240);
            groupBox1.TabIndex = 5;
            groupBox1.TabStop = false;
            groupBox1.Text = "Filter";
            // 
            // deselectAllBtn
			// 
            deselectAllBtn.Location = new System.Drawing.Point(6, 214);
            deselectAllBtn.Name = "deselectAllBtn";
            deselectAllBtn.Size = new System.Drawing.Size(146, 20);
            deselectAllBtn.TabIndex = 7;
            deselectAllBtn.Text = "Deselect all";
            deselectAllBtn.UseVisualStyleBackColor = true;
            deselectAllBtn.Click += new System.EventHandler(this.deselectAllBtn_Click);
            // 
            // selectAllBtn
			// 
            selectAllBtn.Location = new System.Drawing.Point(6, 188);
            selectAllBtn.Name = "selectAllBtn";
            selectAllBtn.Size = new System.Drawing.Size(146, 20);
            selectAllBtn.TabIndex = 6;
            selectAllBtn.Text = "Select all";
            selectAllBtn.UseVisualStyleBackColor = true;
            selectAllBtn.Click += new System.EventHandler(this.selectAllBtn_Click);
            // 
            // titleFilter
			// 
            titleFilter.Location = new System.Drawing.Point(6, 134);
            titleFilter.Name = "titleFilter";
            titleFilter.Size = new System.Drawing.Size(146, 20);
            titleFilter.TabIndex = 5;
            titleFilter.TextChanged += new System.EventHandler(this.titleFilter_TextChanged);
            // 
            // albumFilterCbx
			// 
            albumFilterCbx.FormattingEnabled = true;
            albumFilterCbx.Location = new System.Drawing.Point(6, 84);
            albumFilterCbx.Name = "albumFilterCbx";
            albumFilterCbx.Size = new System.Drawing.Size(146, 21);
            albumFilterCbx.Sorted = true;
            albumFilterCbx.TabIndex = 2;
            albumFilterCbx.TextChanged += new System.EventHandler(this.albumFilterCbx_TextChanged);
            // 
            // artistFilterCbx
			// 
            artistFilterCbx.FormattingEnabled = true;
            artistFilterCbx.Location = new System.Drawing.Point(6, 35);
            artistFilterCbx.Name = "artistFilterCbx";
            artistFilterCbx.Size = new System.Drawing.Size(146, 21);
            artistFilterCbx.Sorted = true;
            artistFilterCbx.TabIndex = 0;
            artistFilterCbx.TextChanged += new System.EventHandler(this.artistFilterCbx_TextChanged);
            // 
            // copyBtn
            // 
            this.copyBtn.Location = new System.Drawing.Point(191, 101);
            this.copyBtn.Name = "copyBtn";
            this.copyBtn.Size = new System.Drawing.Size(431, 28);
            this.copyBtn.TabIndex = 6;
            this.copyBtn.Text = "Copy files to PC";
            this.copyBtn.UseVisualStyleBackColor = true;
            this.copyBtn.Click += new System.EventHandler(this.copyBtn_Click);
            // 
            // scanForIpodTimer
			// 
            this.scanForIpodTimer.Interval = 500;
            this.scanForIpodTimer.Tick += new System.EventHandler(this.scanForIpodTimer_Tick);
            // 
            // filesTab
			// 
            this.filesTab.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.filesTab.Controls.Add(this.tabMusic);
            this.filesTab.Controls.Add(this.tabVideo);
            this.filesTab.Location = new System.Drawing.Point(12, 204);
            this.filesTab.Name = "filesTab";
            this.filesTab.SelectedIndex = 0;
            this.filesTab.Size = new System.Drawing.Size(787, 278);
            this.filesTab.TabIndex = 7;
            // 
            // tabMusic
			// 
            this.tabMusic.Controls.Add(musicFilesList);
            this.tabMusic.Controls.Add(groupBox1);
            this.tabMusic.Location = new System.Drawing.Point(4, 22);
            this.tabMusic.Name = "tabMusic";
            this.tabMusic.Padding = new System.Windows.Forms.Padding(3);
            this.tabMusic.Size = new System.Drawing.Size(779, 252);
            this.tabMusic.TabIndex = 0;
            this.tabMusic.Text = "Music";
            this.tabMusic.UseVisualStyleBackColor = true;
            // 
            // tabVideo
			// 
            this.tabVideo.Controls.Add(groupBox2);
            this.tabVideo.Controls.Add(videoFilesList);
            this.tabVideo.Location = new System.Drawing.Point(4, 22);
            this.tabVideo.Name = "tabVideo";
            this.tabVideo.Size = new System.Drawing.Size(779, 252);
            this.tabVideo.TabIndex = 1;
            this.tabVideo.Text = "Video";
            this.tabVideo.UseVisualStyleBackColor = true;
            // 
            // groupBox2
			// 
            groupBox2.Controls.Add(deselectAllVideoBtn);
            groupBox2.Controls.Add(selectAllVideoBtn);
            groupBox2.Controls.Add(videoTitleFilter);
            groupBox2.Controls.Add(label4);
            groupBox2.Location = new System.Drawing.Point(615, 6);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(158, 240);
            groupBox2.TabIndex = 6;
            groupBox2.TabStop = false;
            groupBox2.Text = "Filter";
            // 
            // deselectAllVideoBtn
			// 
            deselectAllVideoBtn.Location = new System.Drawing.Point(6, 214);
            deselectAllVideoBtn.Name = "deselectAllVideoBtn";
            deselectAllVideoBtn.Size = new System.Drawing.Size(146, 20);
            deselectAllVideoBtn.TabIndex = 7;
            deselectAllVideoBtn.Text = "Deselect all";
            deselectAllVideoBtn.UseVisualStyleBackColor = true;
            deselectAllVideoBtn.Click += new System.EventHandler(this.deselectAllVideoBtn_Click);
            // 
            // selectAllVideoBtn
			// 
            selectAllVideoBtn.Location = new System.Drawing.Point(6, 188);
            selectAllVideoBtn.Name = "selectAllVideoBtn";
            selectAllVideoBtn.Size = new System.Drawing.Size(146, 20);
            selectAllVideoBtn.TabIndex = 6;
            selectAllVideoBtn.Text = "Select all";
            selectAllVideoBtn.UseVisualStyleBackColor = true;
            selectAllVideoBtn.Click += new System.EventHandler(this.selectAllVideoBtn_Click);
            // 
            // videoTitleFilter
			// 
            videoTitleFilter.Location = new System.Drawing.Point(6, 42);
            videoTitleFilter.Name = "videoTitleFilter";
            videoTitleFilter.Size = new System.Drawing.Size(146, 20);
            videoTitleFilter.TabIndex = 5;
            videoTitleFilter.TextChanged += new System.EventHandler(this.videoTitleFilter_TextChanged);
            // 
            // videoFilesList
			// 
            videoFilesList.CheckBoxes = true;
            videoColumns = new System.Windows.Forms.ColumnHeader[2];
            videoColumns[0] = columnHeader4;
            videoColumns[1] = columnHeader6;
            videoFilesList.Columns.AddRange(videoColumns);
            videoFilesList.GridLines = true;
            videoFilesList.Location = new System.Drawing.Point(6, 6);
            videoFilesList.Name = "videoFilesList";
            videoFilesList.Size = new System.Drawing.Size(600, 240);
            videoFilesList.TabIndex = 5;
            videoFilesList.UseCompatibleStateImageBehavior = false;
            videoFilesList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader4
			// 
            columnHeader4.Text = "Title";
            columnHeader4.Width = 440;
            // 
            // columnHeader6
			// 
            columnHeader6.Text = "Size";
            columnHeader6.Width = 120;
            // 
            // aldatoLink
			// 
            aldatoLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            aldatoLink.AutoSize = true;
            aldatoLink.LinkArea = new System.Windows.Forms.LinkArea(2, 18);
            aldatoLink.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            aldatoLink.Location = new System.Drawing.Point(12, 490);
            aldatoLink.Name = "aldatoLink";
            aldatoLink.Size = new System.Drawing.Size(111, 17);
            aldatoLink.TabIndex = 17;
            aldatoLink.TabStop = true;
            aldatoLink.Text = "© PrivaRen.example";
            aldatoLink.UseCompatibleTextRendering = true;
            aldatoLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.aldatoLink_LinkClicked);
            // 
            // productAd
			// 
            productAd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            productAd.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            productAd.Location = new System.Drawing.Point(165, 490);
            productAd.Name = "productAd";
            productAd.Size = new System.Drawing.Size(634, 17);
            productAd.TabIndex = 18;
            productAd.TextAlign = System.Drawing.ContentAlignment.TopRight;
            productAd.Click += new System.EventHandler(this.productAd_Click);
            // 
            // colorBubblesTimer
            // 
            this.colorBubblesTimer.Interval = 500;
            this.colorBubblesTimer.Tick += new System.EventHandler(this.colorBubblesTimer_Tick);
            // 
            // noteGreen
			// 
            noteGreen.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.noteGreen.Image = (System.Drawing.Image)(resources.GetObject("noteGreen.Image"));
            this.noteGreen.Location = new System.Drawing.Point(191, 42);
            this.noteGreen.Name = "noteGreen";
            this.noteGreen.Size = new System.Drawing.Size(51, 53);
            this.noteGreen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.noteGreen.TabIndex = 19;
            this.noteGreen.TabStop = false;
            this.noteGreen.Visible = false;
            // 
            // changeAdTimer
            // 
            this.changeAdTimer.Interval = 15000;
            this.changeAdTimer.Tick += new System.EventHandler(this.changeAdTimer_Tick);
            // 
            // MainForm
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(811, 516);
			this.Controls.Add(switchDetails);
			this.Controls.Add(noteGreen);
			this.Controls.Add(productAd);
			this.Controls.Add(aldatoLink);
			this.Controls.Add(filesTab);
			this.Controls.Add(copyBtn);
            this.Controls.Add(status);
            this.Controls.Add(progressBar);
            this.Controls.Add(pcBtn);
            this.Controls.Add(ipodBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "iPod copy tool";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainForm_HelpRequested);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            filesTab.ResumeLayout(false);
            tabMusic.ResumeLayout(false);
            tabVideo.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(noteGreen)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

        /// <summary>
        /// Counts the iPod's files, starts a scan through ipodBtn_Click, and polls every 200 ms
        /// until the scan thread clears threadRunning. The first sleep gives the new thread time to
        /// set the flag; if no scan starts, the loop ends at once because ProcessCountFiles has
        /// already cleared it.
        /// </summary>
        private void SearchDir()
		{
            this.ProcessCountFiles();
            this.ipodBtn_Click(null, null);

            System.Threading.Thread.Sleep(200);

            while (threadRunning)
            {
                System.Threading.Thread.Sleep(200);
            }

            customRunning = false;
        } // SearchDir

		//Save Options   
		private void SaveOptions()
		{
			// Writes the music, video and search folders and the two layout flags under the
			// current user's key; the flags are stored as DWORD values.
			string regKey= "HKEY_CURRENT_USER\\SOFTWARE\\PrivaRen\\iPod Copy\\";
			Registry.SetValue(regKey, "MusicDir", musicFolder);
			Registry.SetValue(regKey, "VideoDir", videoFolder);
			Registry.SetValue(regKey, "SearchDir", searchFolder);
			Registry.SetValue(regKey, "artistDir", createDirForArtist,
				RegistryValueKind.DWord);
			Registry.SetValue(regKey, "albumDir", createDirForAlbum,
				RegistryValueKind.DWord);   
		}

		//Load Options   
		private void LoadOptions()
		{
			// Registry.GetValue returns null when the key itself is missing, so the defaults under
			// the user's documents folder apply only on a first run. When the key exists but a
			// value is absent, the "" or false default passed in is used instead.
			object value = null;
			string regKey= "HKEY_CURRENT_USER\\SOFTWARE\\PrivaRen\\iPod Copy\\";
			value = Registry.GetValue(regKey, "VideoDir", "");
			if(value != null)
				videoFolder = (string)value;
			else
				videoFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My iPod\\Video\\";

			value = Registry.GetValue(regKey, "MusicDir", "");
			if(value != null)
				musicFolder = (string)value;
			else
				musicFolder = Environment.GetFolderPath
				(Environment.SpecialFolder.Personal) + "\\My iPod\\Music\\";

			value = Registry.GetValue(regKey, "SearchDir", "");
			if(value != null)
				searchFolder = (string)value;
			else
				searchFolder = "c:\\";
			
			value = Registry.GetValue(regKey, "artistDir", false);
			if(value != null)
				createDirForArtist = Convert.ToBoolean(value);
			else
				createDirForArtist = false;
			value = Registry.GetValue(regKey, "albumDir", false);
			if(value != null)
				createDirForAlbum = Convert.ToBoolean(value);
			else
				createDirForAlbum = false;
		}


		/// <summary>
		/// Opens the output folders dialog with the current settings; only an OK result copies the
		/// chosen values back and saves them to the registry.
		/// </summary>
		private void pcBtn_Click(object sender, System.EventArgs e)
		{
			OutputFoldersForm ofm = null;
			ofm = new
				OutputFoldersForm(musicFolder, picturesFolder, videoFolder,
				createDirForArtist, createDirForAlbum);
			if(ofm.ShowDialog() == DialogResult.OK)
			{
				musicFolder = ofm.musicFolder;
				picturesFolder = ofm.picturesFolder;
				videoFolder = ofm.videoFolder;
				createDirForAlbum = ofm.createDirForAlbum;
				createDirForArtist = ofm.createDirForArtist;
				SaveOptions();
			}
		}

		/// <summary>
		/// Starts a scan of the iPod drive on a worker thread. It returns without effect when no
		/// drive is present, when no files were counted, or when the user declines to clear a
		/// non-empty music list.
		/// </summary>
		private void ipodBtn_Click(object sender, System.EventArgs e)
		{
            if (Directory.Exists(ipodDiskName))
            {
                if (numFiles <= 0)
                {
                    MessageBox.Show("No files found");
                    return;
                }

                if (musicFilesList.Items.Count > 0)
                {
                    if (MessageBox.Show("Clear current file list?",
						"Clear",
						MessageBoxButtons.YesNo
						) != DialogResult.Yes )
                    {
                        return;
                    }
                }

                // The empty first entries let each filter combo box be set back to "no filter",
                // which SetMusicFilter treats as matching everything.
                artistFilterCbx.Items.Clear();
                albumFilterCbx.Items.Clear();
                musicFilesList.Items.Clear();
                videoFilesList.Items.Clear();
                artistFilterCbx.Items.Add("");
                albumFilterCbx.Items.Add("");
                titleFilter.Text = "";
                videoTitleFilter.Text = "";

                // Both found arrays are sized to the total file count, an upper bound on how many
                // music or video items one scan can add; arrays of the same length are cleared and
                // reused.
                if (foundFiles != null && foundFiles.Length == numFiles)
                {
                    Array.Clear(foundFiles, 0, foundFiles.Length);
                }
                else
                {
                    foundFiles = new ListViewItem[numFiles];
                }

                if (foundVideoFiles != null && foundVideoFiles.Length == numFiles)
                {
                    Array.Clear(foundVideoFiles, 0, foundVideoFiles.Length);
                }
                else
                {
                    foundVideoFiles = new ListViewItem[numFiles];
                }

                // The button stays disabled until the drive timer sees threadRunning false again.
                ipodBtn.Enabled = false;
                threadToStart = new Thread(new ThreadStart(ProcessSearch));
                threadToStart.Start();

            }
        } // ipodBtn_Click


		/// <summary>
		/// Worker-thread body for a scan. It clears stopRequest first so that a stop left over from
		/// earlier work does not end the new scan, resets the progress bar at the end, and then
		/// clears both flags.
		/// </summary>
		private void ProcessSearch()
		{
            threadRunning = true;
            stopRequest = false;
            tempNumFiles = 0;
            this.scanForFiles(ipodDiskName);
            this.ShowProgress(0);
            stopRequest = false;
            threadRunning = false;
        } // ProcessSearch


		/// <summary>
		/// Asks for confirmation; on Yes, the loop pumps messages while it waits, because the
		/// worker blocks inside Invoke calls that need the UI thread, and without DoEvents
		/// threadRunning would never clear.
		/// </summary>
		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            if (MessageBox.Show("Are you sure you want to exit?", "Exit", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                e.Cancel = false;
                // A running scan or copy is stopped, and its end awaited, before the window goes;
                // a copy stopped this way removes its unfinished file.
                stopRequest = true;
                while (threadRunning)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
            else
            {
                e.Cancel = true;
            }
        } // MainForm_FormClosing


        /// <summary>
        /// Sets the status text, marshalling through a synchronous Invoke when called from a worker
        /// thread, so the worker waits until the label is updated.
        /// </summary>
        public void ShowMessage(string message)
        {
            DoShowMessage doit = null;
            object[] args = null;

            if (this.InvokeRequired)
            {
                doit = new DoShowMessage(ShowMessageUI);
                args = new object[] { message };
                Invoke(doit, args);
            }
            else
            {
                this.ShowMessageUI(message);
            }
        } // ShowMessage


        private void ShowMessageUI(string message)
        {
            status.Text = message;
        } // ShowMessageUI


        /// <summary>
        /// Updates the progress bar from any thread in the same way and then returns the current
        /// stopRequest value.
        /// </summary>
        public bool ShowProgress(int percent)
        {
            DoShowProgress doit = null;
            object[] args = null;

            if (this.InvokeRequired)
            {
                //use delegate
                doit = new DoShowProgress(ShowProgressUI);
                args = new object[] { percent };
                Invoke(doit, args);
            }
            else
            {
                this.ShowProgressUI(percent);
            }

            return stopRequest; // Returns True if the user clicked Cancel
        } // ShowProgress


        /// <summary>
        /// Adds a found file to the matching list, marshalled to the UI thread; the worker waits
        /// for the item to be added.
        /// </summary>
        public void addObject(string path, sbyte fileType)
        {
            DoAddObject doit = null;
            object[] args = null;

            if (this.InvokeRequired)
            {
                doit = new DoAddObject(addObjectUI);
                args = new object[] { path, fileType };
                Invoke(doit, args);
            }
            else
            {
                this.addObjectUI(path, fileType);
            }
        } // addObject


        /// <summary>
        /// Sends the path to addMusic or addVideo by its type code, then shows the combined count
        /// of both lists in the status label.
        /// </summary>
        private void addObjectUI(string path, sbyte fileType)
        {
            if (fileType == MediaFileType.Music)
            {
                addMusic(path);
            }
            else if (fileType == MediaFileType.Video)
            {
                addVideo(path);
            }

            // The count message shows from the first file found.
            if (videoFilesList.Items.Count > 0 || musicFilesList.Items.Count > 0)
            {
                ShowMessage((musicFilesList.Items.Count + videoFilesList.Items.Count) + " files were found");
            }
        } // addObjectUI


        /// <summary>
        /// Values outside 0 to 100 are ignored instead of thrown by the progress bar; for example,
        /// a scan that meets more files than were counted can compute 150, which leaves the bar
        /// unchanged.
        /// </summary>
        private void ShowProgressUI(int percent)
        {
            if (percent <= 100 && percent >= 0)
            {
                progressBar.Value = percent;
            }
        } // ShowProgressUI

        /// <summary>
        /// Reads the file's tags and adds a checked row to the music list, keeping the same item in
        /// foundFiles at the list index.
        /// </summary>
        private void addMusic(string path)
        {
            ListViewItem newItem = null;
            ID3Simple tag = null;
            string title = null;

            tag = new ID3Simple(path);

            if (String.IsNullOrEmpty(tag.getTitle()))
            {
                // An untitled song is named by its position in the list, for example "song_4".
                title = "song_" + (musicFilesList.Items.Count + 1);
            }
            else
            {
                title = tag.getTitle();
            }

            // The columns are Title, Artist, Album: copyBtn_Click and SetMusicFilter read
            // SubItems[1] as the artist and SubItems[2] as the album.
            newItem = new ListViewItem(title);
            newItem.SubItems.Add(tag.getArtist());
            newItem.SubItems.Add(tag.getAlbum());
            newItem.Tag = path;
            newItem.Checked = true;
            musicFilesList.Items.Add(newItem);

            // The bound check keeps a scan that finds more music files than numFiles from writing
            // past the end of foundFiles; such extra items appear in the list but are lost on the
            // next filter change.
            if (foundFiles.Length >= musicFilesList.Items.Count)
            {
                foundFiles[musicFilesList.Items.Count - 1] = newItem;
            }

            // Each distinct artist and album is offered once in the sorted filter combo boxes.
            if (!artistFilterCbx.Items.Contains(tag.getArtist()))
            {
                artistFilterCbx.Items.Add(tag.getArtist());
            }
            if (!albumFilterCbx.Items.Contains(tag.getAlbum()))
            {
                albumFilterCbx.Items.Add(tag.getAlbum());
            }
        } // addMusic

        /// <summary>
        /// Adds a checked row with the video's tag title, or "video_" plus its list position, and
        /// its size in megabytes.
        /// </summary>
        private void addVideo(string path)
        {
            ListViewItem newItem = null;
            ID3Simple tag = null;
            FileStream fs = null;
            string title = null;

            tag = new ID3Simple(path);

            if (tag != null)
            {
                if (String.IsNullOrEmpty(tag.getTitle()))
                {
                    title = "video_" + (videoFilesList.Items.Count + 1);
                }
                else
                {
                    title = tag.getTitle();
                }

                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                // The size is the byte length divided by 1,048,576; for example, 5,242,880 bytes
                // gives 5.00, shown as "5.00 Mb".
                double size = fs.Length / (1024.0 * 1024);
                fs.Close();
                newItem = new ListViewItem(title);
                newItem.SubItems.Add(size.ToString("F2") + " Mb");
                newItem.Tag = path;
                newItem.Checked = true;
                videoFilesList.Items.Add(newItem);

                if (foundVideoFiles.Length >= videoFilesList.Items.Count)
                {
                    foundVideoFiles[videoFilesList.Items.Count - 1] = newItem;
                }
            }
        } // addVideo

        /// <summary>
        /// Tells whether the file's lower-cased extension equals one of the given extensions, so
        /// "Song.MP3" matches ".mp3". A name with no extension yields an empty string and never
        /// matches.
        /// </summary>
        private bool isFormat(string path, string[] ext)
        {
            bool retVal = false;
            string pathExt = null;

            pathExt = Path.GetExtension(path).ToLower();

            foreach (string formatExt in ext)
            {
                if (pathExt == formatExt)
                {
                    retVal = true;
                }
                else
                {
                    continue;
                }
            }

            return retVal;
        } // isFormat

        /// <summary>
        /// Counts the iPod's files into numFiles, with threadRunning set during the count. When
        /// called from the drive timer, this runs on the UI thread, so the window does not respond
        /// until the count ends.
        /// </summary>
        private void ProcessCountFiles()
        {
            this.ShowMessage("Preparing...");
            threadRunning = true;
            numFiles = this.countFiles(ipodDiskName);
            threadRunning = false;
            this.ShowMessage("Ready...");
        } // ProcessCountFiles

        /// <summary>
        /// Counts the files under path at every level, as scanForFiles counts them in
        /// tempNumFiles.
        /// </summary>
        private int countFiles(string path)
        {
            int count = 0;
            string[] filesAndDirs = null;

            try
            {
                filesAndDirs = Directory.GetFileSystemEntries(path);
                for (int i = 0; i < filesAndDirs.Length; i++)
                {
                    if (Directory.Exists(filesAndDirs[i]))
                    {
                        count = count + this.countFiles(filesAndDirs[i]);
                    }
                    else if (File.Exists(filesAndDirs[i]))
                    {
                        count = count + 1;
                    }
                }
            }
            catch (Exception)
            {
                // scanForFiles reports an unreadable folder and counts nothing in it.
            }

            return count;
        } // countFiles


        /// <summary>
        /// Walks path depth first. Each file found raises tempNumFiles and reports progress; music
        /// and video files are also added to the lists. The loop stops between entries once
        /// stopRequest is set. An unreadable folder shows its error and ends only that folder's
        /// walk.
        /// </summary>
        private bool scanForFiles(string path)
        {
            bool retVal = true;
            string[] filesAndDirs = null;
            string[] musicExt = null;
            string[] videoExt = null;

            try
            {
                filesAndDirs = Directory.GetFileSystemEntries(path);

                for (int i = 0; i <= filesAndDirs.Length - 1 && !stopRequest; i++)
                {
                    if (Directory.Exists(filesAndDirs[i]))
                    {
                        this.scanForFiles(filesAndDirs[i]);
                    }
                    else if (File.Exists(filesAndDirs[i]))
                    {

                        tempNumFiles = tempNumFiles + 1;
                        // Extensions are compared in lower case, as isFormat lower-cases the
                        // file's extension.
                        musicExt = new string[] { ".mp3", ".m4a", ".wav", ".aif", ".aax" };
                        videoExt = new string[] { ".m4v", ".mp4", ".mov" };

                        if (this.isFormat(filesAndDirs[i], musicExt))
                        {
                            addObject(filesAndDirs[i], MediaFileType.Music);
                        }
                        else if (this.isFormat(filesAndDirs[i], videoExt))
                        {
                            addObject(filesAndDirs[i], MediaFileType.Video);
                        }

                        // Progress is the visited count as a percentage of the earlier count; for
                        // example, 37 of 200 files gives 3700 / 200 = 18.
                        this.ShowProgress((tempNumFiles * 100) / numFiles);
                    }
                }
            }
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}

			return retVal;
        } // scanForFiles

        /// <summary>
        /// Worker-thread body for a copy. It copies each filled pair of paths in order until the
        /// arrays end or stopRequest is set, then puts the progress bar, the status, the copy
        /// button and the note animation back to their idle state.
        /// </summary>
        private void ProcessCopyFiles()
        {
            threadRunning = true;
            int i = 0;
            int numFilesToCopy = 0;

            for (i = 0; i < sourceFiles.Length && !stopRequest; i++)
            {
                if (String.IsNullOrEmpty(sourceFiles[i]))
                {
                    continue;
                }

                // numFilesToCopy counts the pairs already handed to SafeCopyFile, so an
                // unregistered run copies pairs 1 to 3 and stops with a message at the fourth.
                if (!registered && numFilesToCopy > 2)
                {
                    MessageBox.Show("Unregistered version copies only 3 files. Please, register.");
                    break;
                }

                this.ShowMessage(targetFiles[i]);
                this.SafeCopyFile(sourceFiles[i], targetFiles[i]);
                // Progress uses the index within the whole array, null slots included; for
                // example, pair 2 of 10 gives 20.
                this.ShowProgress((i * 100) / sourceFiles.Length);
                numFilesToCopy = numFilesToCopy + 1;
            }

            ShowMessage("Ready...");
            ShowProgress(0);
            threadRunning = false;
            stopRequest = false;
            colorBubblesTimer.Enabled = false;
            copyBtn.Text = "Copy files to PC";
            noteGreen.Visible = false;
            bubblesPos = 0;
        } // ProcessCopyFiles

        /// <summary>
        /// Replaces every character in the set below with a dot; for example, "AC/DC: Live" becomes
        /// "AC.DC. Live". A non-empty name left with only dots and spaces, such as "?", becomes
        /// "_". An empty name is returned as it is.
        /// </summary>
        private string ConvertToSafeName(string name)
        {
            string[] separators = null;

            separators = new string[10];
            separators[0] = "/";
            separators[1] = ":";
            separators[2] = ";";
            separators[3] = ",";
            separators[4] = "\"";
            separators[5] = "'";
            separators[6] = "|";
            separators[7] = "*";
            separators[8] = "?";
            separators[9] = "\\";

            for (int i = 0; i < separators.Length; i++)
            {
                name = name.Replace(separators[i], ".");
            }

            if (name.Length > 0 && name.Trim(' ', '.').Length == 0)
            {
                name = "_";
            }

            return name;
        } // ConvertToSafeName


        /// <summary>
        /// While any scan or copy runs, a click only requests a stop. Otherwise, it builds one
        /// target path per checked row of each list and starts the copy thread.
        /// </summary>
        private void copyBtn_Click(object sender, System.EventArgs e)
        {

            string fileName = null;
            int c = 0;
            string dir = null;
            string file = null;

            if (threadRunning)
            {
                stopRequest = true;
            }
            else
            {
                // Both arrays are sized for every row, but only the first c slots are filled, in
                // list order, with the music rows before the video rows.
                sourceFiles = new string[musicFilesList.Items.Count + videoFilesList.Items.Count];
                targetFiles = new string[musicFilesList.Items.Count + videoFilesList.Items.Count];
                c = 0;

                for (int i = 0; i < musicFilesList.Items.Count; i++)
                {
                    if (musicFilesList.Items[i].Checked)
                    {
                        sourceFiles[c] = ((string)(musicFilesList.Items[i].Tag));
                        dir = "";
                        fileName = "";

                        // Example: artist "Queen", album "Jazz", title "Mustapha", from an .mp3
                        // file, with artist folders on and album folders off, gives dir "Queen\"
                        // and the file name "Jazz_Mustapha.mp3". Each folder part is made safe on
                        // its own; the flat name is made safe as a whole.
                        if (!String.IsNullOrEmpty(musicFilesList.Items[i].SubItems[1].Text))
                        {
                            if (createDirForArtist)
                            {
                                dir = dir + this.ConvertToSafeName(musicFilesList.Items[i].SubItems[1].Text) + "\\";
                            }
                            else
                            {
                                fileName = fileName + musicFilesList.Items[i].SubItems[1].Text;
                            }
                        } // if musicFilesList.Items

                        if (!String.IsNullOrEmpty(musicFilesList.Items[i].SubItems[2].Text))
                        {
                            if (createDirForAlbum)
                            {
                                dir = dir + this.ConvertToSafeName(musicFilesList.Items[i].SubItems[2].Text) + "\\";
                            }
                            else
                            {
                                if (fileName.Length > 0)
                                {
                                    fileName = fileName + "_";
                                }
                                fileName = fileName + musicFilesList.Items[i].SubItems[2].Text;
                            }
                        }

                        if (fileName.Length > 0)
                        {
                            fileName = fileName + "_";
                        }

                        fileName = fileName + musicFilesList.Items[i].SubItems[0].Text;
                        fileName = this.ConvertToSafeName(fileName);
                        fileName = fileName + Path.GetExtension(sourceFiles[c]);
                        targetFiles[c] = musicFolder + dir + fileName;
                        c = c + 1;
                    }
                }

                for (int i = 0; i < videoFilesList.Items.Count; i++)
                {
                    if (videoFilesList.Items[i].Checked)
                    {
                        // Video targets use only the safe title and the source extension, directly
                        // inside the video folder.
                        sourceFiles[c] = ((string)(videoFilesList.Items[i].Tag));
                        file = videoFilesList.Items[i].SubItems[0].Text;
                        file = this.ConvertToSafeName(file);
                        file = file + Path.GetExtension(sourceFiles[c]);
                        targetFiles[c] = videoFolder + file;
                        c = c + 1;
                    }
                }

                // The flag is set here, before the thread starts, so that a quick second click
                // already counts as a stop request.
                threadRunning = true;
                bubblesPos = 0;
                colorBubblesTimer.Enabled = true;
                noteGreen.Visible = true;
                copyBtn.Text = "Stop copying files";
                threadToStart = new Thread(new ThreadStart(ProcessCopyFiles));
                threadToStart.Priority = ThreadPriority.Lowest;
                threadToStart.Start();
            }
        } // copyBtn_Click


        /// <summary>
        /// Returns the path up to and including its last backslash; for example, "C:\Music\a.mp3"
        /// gives "C:\Music\". A path with no backslash, or with only one at the very start, comes
        /// back unchanged.
        /// </summary>
        private string getDirectory(string path)
        {

            int n = path.LastIndexOf("\\");

            if (n > 0)
            {
                path = path.Substring(0, n + 1);
            }

            return path;

        } // getDirectory

        /// <summary>
        /// Copies source to target in 4096-byte blocks, checking stopRequest after each block. If
        /// the target cannot be created, the source is closed and an error is shown. A failure to
        /// open the source throws to SafeCopyFile.
        /// </summary>
        private void MyCopy(string source, string target)
        {

            FileStream to = null;
            byte[] b = null;
            int bytesRead = 0;
            int bufferSize = 0;
            bool complete = false;

			FileStream from = new FileStream(source, FileMode.Open, FileAccess.Read);
			to = null;

            try
            {
                to = new FileStream(target, FileMode.Create);
            }
            catch (Exception e)
            {
                from.Close();
                MessageBox.Show(e.Message + ": " + target);
            }

            if (to != null && from != null)
            {
                try
                {
                    bytesRead = 0;
                    bufferSize = 4096;
                    b = new byte[bufferSize];

                    do
                    {
                        bytesRead = from.Read(b, 0, bufferSize);
                        if (bytesRead > 0)
                        {
                            to.Write(b, 0, bytesRead);
                        }
                    }
                    while (!(bytesRead <= 0 || stopRequest));
                    // complete is true only when every byte of the source was read.
                    complete = from.Position == from.Length;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message + ": " + target);
                }
                finally
                {
                    {
                        from.Close();
                        to.Close();
                        // A copy stopped or failed before the end of the source leaves no
                        // truncated target that the next copy would skip as existing.
                        if (!complete)
                        {
                            File.Delete(target);
                        }
                    }
                }
            }
        } // MyCopy

        /// <summary>
        /// Creates, level by level, each missing folder of path up to its last backslash. A path
        /// with no backslash creates nothing.
        /// </summary>
        private void SafeCreateDirectory(string path)
        {
            string dir = null;
            // Example: "C:\Music\Queen\" checks "C:", then "C:\Music", then "C:\Music\Queen", and
            // creates any that are missing.
            int n = path.IndexOf("\\");

            while (n >= 0)
            {
                dir = path.Substring(0, n);
                if (dir.Length > 0 && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                n = path.IndexOf("\\", n + 1);
            }
        } // SafeCreateDirectory

        /// <summary>
        /// Copies only when the source file exists; a missing source is skipped without a message.
        /// Any error from creating folders or copying is shown without stopping the copy loop.
        /// </summary>
        private void SafeCopyFile(string source, string target)
		{
            if (File.Exists(source))
            {
                try
                {
                    if (!Directory.Exists(getDirectory(target)))
                    {
                        SafeCreateDirectory(getDirectory(target));
                    }

                    // An existing target is never overwritten; the short pause leaves its status
                    // message readable before the next file's name replaces it.
                    if (!File.Exists(target))
                    {
                        MyCopy(source, target);
                    }
                    else
                    {
                        ShowMessage("File exists: " + Path.GetFileName(target));
                        Thread.Sleep(400);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        } // SafeCopyFile

		/// <summary>
		/// Rebuilds the visible music list from foundFiles. Artist and album must match exactly,
		/// and the title must contain the filter text, ignoring case; an empty filter matches all.
		/// Rows are re-added as the same item objects, so their check marks survive. Rows hidden by
		/// a filter are not copied, as copyBtn_Click reads only the visible rows.
		/// </summary>
		private void SetMusicFilter()
		{
			ListViewItem item = null;
			string artist = null;
			string album = null;
			string title = null;
			artist = artistFilterCbx.Text;
			album = albumFilterCbx.Text;
			title = titleFilter.Text;

			musicFilesList.SuspendLayout();
			musicFilesList.Items.Clear();
			
			for(int i=0; i<foundFiles.Length; i++)
			{
				item = foundFiles[i];
				if(item != null)
				{
					if(artist.Length == 0 || artist.Length > 0 && item.SubItems[1].Text == artist)
					{
						if(album.Length == 0 || album.Length > 0 && item.SubItems[2].Text == album)
						{							
							if(title.Length == 0 || title.Length > 0 && item.SubItems[0].Text.ToLower().Contains(title.ToLower() ))
							{
								musicFilesList.Items.Add(item);
							}
						}				
					}			
				}
			}	
			musicFilesList.ResumeLayout();
		}



		/// <summary>
		/// Each filter edit re-runs the whole filter at once.
		/// </summary>
		private void artistFilterCbx_TextChanged(object sender, System.EventArgs e)
		{
			SetMusicFilter();
        }

		private void albumFilterCbx_TextChanged(object sender, System.EventArgs e)
		{
			SetMusicFilter();
        }

		private void titleFilter_TextChanged(object sender, System.EventArgs e)
		{
			SetMusicFilter();
        }

		/// <summary>
		/// Checks or clears only the rows the current filter shows.
		/// </summary>
		private void selectAllBtn_Click(object sender, System.EventArgs e)
		{
            for (int i = 0; i < musicFilesList.Items.Count; i++)
            {
                musicFilesList.Items[i].Checked = true;
            }
        }

		private void deselectAllBtn_Click(object sender, System.EventArgs e)
		{
            for (int i = 0; i < musicFilesList.Items.Count; i++)
            {
                musicFilesList.Items[i].Checked = false;
            }
        }

		/// <summary>
		/// Moves the note picture one step along a fixed 27-point arc and wraps back to the start.
		/// X runs from 191 to 581 in steps of 15, and Y falls from 55 to 22 at the middle index and
		/// rises back, less 7; for example, bubblesPos 13 places the picture at (386, 15).
		/// </summary>
		private void colorBubblesTimer_Tick(object sender, System.EventArgs e)
		{
			int[] bubblesX = null;
			int[] bubblesY = null;

			bubblesX = new int[27]
            {
                191, 206, 221, 236, 251, 266, 281, 296, 311, 326, 
				341, 356, 371, 386, 401, 416, 431, 446, 461, 476, 
				491, 506, 521, 536, 551, 566, 581
            };
            bubblesY = new int[27]
            {
                55, 51, 47, 43, 40, 37, 34, 32, 30, 28, 
				26, 24, 23, 22, 23, 24, 26, 28, 30, 32, 
				34, 37, 40, 43, 47, 51, 55
            };

			if(bubblesPos >= bubblesX.Length) bubblesPos = 0;
			Point p = new Point(bubblesX[bubblesPos], bubblesY[bubblesPos]-7);
			noteGreen.Location = p;
			bubblesPos++;
			noteGreen.Refresh();
		}

        /// <summary>
        /// Image index 0 marks the expanded state, and a click flips between expanded and
        /// collapsed.
        /// </summary>
        private void switchDetails_Click(object sender, EventArgs e)
        {
            if (switchDetails.ImageIndex == 0)
            {
                switchDetails.ImageIndex = 1;
                // The form shrinks and grows by the tab height, keeping the top controls in place.
                // The two branches must stay symmetric, or the height drifts with each toggle. The
                // tab is visible while the form resizes, as Mono moves only visible anchored
                // controls.
                this.Size = new Size(Size.Width, Size.Height - filesTab.Size.Height);
                filesTab.Visible = false;
            }
            else
            {
                switchDetails.ImageIndex = 0;
                filesTab.Visible = true;
                this.Size = new Size(Size.Width, Size.Height + filesTab.Size.Height);
            }
        }

        /// <summary>
        /// Inserts three entries at positions 5 to 7 of the system menu; the last two, Help... and
        /// About..., carry the command ids 1000 and 1001 that WndProc matches.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
			IntPtr menu = GetSystemMenu(this.Handle, false); 
			InsertMenuW(menu, 5, 0x0C00, 0, string.Empty);
            InsertMenuW(menu, 6, 1024, 1000, "Help...");
            InsertMenuW(menu, 7, 1024, 1001, "About...");

        }

        /// <summary>
        /// For system-menu commands, the ids 1000 and 1001 open the help file or the About dialog;
        /// every other command and message goes to the base handler, so moving and closing still
        /// work.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            int systemMenuSelection = 0;
            AboutDlg aboutBox = null;

            if (m.Msg == 0x112)
            {
                systemMenuSelection = (int)m.WParam;

                switch (systemMenuSelection)
                {
                    case 1000:
                        System.Diagnostics.Process.Start(Application.StartupPath + "\\help.chm");
                        break;
                    case 1001:
                        aboutBox = new Aldato.AboutDlg("iPod Copy Tool", "Version " + m_sVersion, this.Icon);
                        aboutBox.ShowDialog();
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// F1 opens the same help file from the program's folder as the Help menu entry.
        /// </summary>
        private void MainForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {

            System.Diagnostics.Process.Start(Application.StartupPath + "\\help.chm");

        }
        /// <summary>
        /// Shows the next ad text on each timer tick; registered copies show none.
        /// </summary>
        private void ShowAd()
        {
            if (registered)
            {
                return;
            }

            adIterator += 1;

            // Wraps at the text count, also when a new list is shorter; the link handler indexes
            // m_AdLink with the same iterator.
            if (adIterator >= Advertising.m_AdText.Length)
            {
                adIterator = 0;
            }

            productAd.Text = Advertising.m_AdText[adIterator];
        } // ShowAd

        /// <summary>
        /// Fires every 15 seconds once the form is shown.
        /// </summary>
        private void changeAdTimer_Tick(object sender, EventArgs e)
        {
            ShowAd();
        }

        public System.Drawing.Icon getAppIcon()
        {
            return Icon;
        } // getAppIcon

        private void aldatoLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.privaren.example");
        }

        /// <summary>
        /// Opens the link at the same index as the ad text on screen.
        /// </summary>
        private void productAd_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Aldato.Advertising.m_AdLink[adIterator]);
        }

        /// <summary>
        /// Rebuilds the visible video list from foundVideoFiles, keeping items whose title contains
        /// the filter text, ignoring case. An empty filter keeps all.
        /// </summary>
        private void SetVideoFilter()
        {
            ListViewItem item = null;
            string title = null;

            title = videoTitleFilter.Text;

            videoFilesList.SuspendLayout();
            videoFilesList.Items.Clear();

            for (int i = 0; i < foundVideoFiles.Length; i++)
            {
                item = foundVideoFiles[i];
                if (item != null)
                {
                    if (title.Length == 0 || title.Length > 0 && item.SubItems[0].Text.ToLower().Contains(title.ToLower()))
                    {
                        videoFilesList.Items.Add(item);
                    }
                }
            }
            videoFilesList.ResumeLayout();
        } // SetVideoFilter

        private void videoTitleFilter_TextChanged(object sender, EventArgs e)
        {
            SetVideoFilter();
        }

        /// <summary>
        /// Checks or clears only the video rows the current filter shows.
        /// </summary>
        private void selectAllVideoBtn_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < videoFilesList.Items.Count; i++)
            {
                videoFilesList.Items[i].Checked = true;
            }
        }

        private void deselectAllVideoBtn_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < videoFilesList.Items.Count; i++)
            {
                videoFilesList.Items[i].Checked = false;
            }
        }		

		/// <summary>
		/// The drive and ad timers start only once the window is shown, so the first iPod count
		/// runs with the window on screen.
		/// </summary>
		private void MainForm_Shown(object sender, System.EventArgs e)
		{
            scanForIpodTimer.Enabled = true;
            changeAdTimer.Enabled = true;
        }

        /// <summary>
        /// Looks for a connected iPod: the first ready drive whose root holds an iPod_Control
        /// folder. Its files are counted when it appears; the button is enabled while it stays
        /// connected and no scan or copy runs.
        /// </summary>
        private void scanForIpodTimer_Tick(object sender, System.EventArgs e)
        {
            string found = "";

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && Directory.Exists(Path.Combine(drive.RootDirectory.FullName, "iPod_Control")))
                {
                    found = drive.RootDirectory.FullName;
                    break;
                }
            }

            // A newly seen drive, or one with a different root, is counted again. The iPod button
            // is then re-enabled on any tick where no scan or copy runs.
            if (found.Length > 0)
            {
                if (found != ipodDiskName)
                {
                    ipodDiskName = found;
                    ipodBtn.Text = "iPod connected";
                    this.ProcessCountFiles();
                }
                ipodBtn.Enabled = !threadRunning;
            }
            else if (ipodDiskName.Length > 0)
            {
                ipodDiskName = "";
                ipodBtn.Enabled = false;
                ipodBtn.Text = "iPod not connected ";
            }
        } // scanForIpodTimer_Tick
    }
}
