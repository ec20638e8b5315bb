/*
 * Keeps a list of advertised products, each with a display text and a tracking link, and checks a
 * remote server at most about once a week for a new ad list and a new-version notice. InitAdList
 * reads the cached list and the last-check time from the current user's registry, falling back to
 * a built-in list, and fills the shared static arrays. CheckForUpdate copies the prompt text and
 * target URL, then runs CheckForUpdateAction on a background thread. When that thread gets a valid
 * response, it writes the response to the registry, rebuilds the arrays through InitAdList, and
 * may ask the user to open the update page.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using System.Management;
using System.Windows.Forms;

namespace Aldato
{
    // All Http and registry operations for getting ad information from the vendor's server
    public class Advertising:Component
    {
        /// <summary>
        /// Static, so every instance shares these arrays; m_AdText[i] and m_AdLink[i] describe the
        /// same ad because both are always grown together.
        /// </summary>
        public static string[] m_AdText=new string[0];
        public static string[] m_AdLink = new string[0];
        /// <summary>
        /// Once set by a failed request, it blocks every later server check in this process,
        /// because nothing resets it.
        /// </summary>
        public static bool m_bHttpError = false;

        private System.ComponentModel.Container components; 
        
        /// <summary>
        /// Time of the last successful check, read from the registry value "time" followed by the
        /// product id; 0 if absent.
        /// </summary>
        public int m_LastUpdate;
        public int m_prodId;
        public string m_sVersion;

        /// <summary>
        /// Set only by CheckForUpdate, so they are empty if CheckForUpdateAction is called
        /// directly.
        /// </summary>
        public string m_UpdateMessage;
        public string m_UpdateURL;
        /// <summary>
        /// Designer constructor: leaves the product id, version and ad arrays unset.
        /// </summary>
        public Advertising(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Loads the ad list at once, so the static arrays are filled before any update check.
        /// </summary>
        public Advertising(int prodId,string sVer)
        {
            m_prodId = prodId;
            m_sVersion = sVer;
            InitializeComponent();
            InitAdList();
        }
        #region Component Designer generated code
	    //Component overrides dispose to clean up the component list.
	    private void ReleaseResources() 
	    {
		    if (components != null) 
		    {
			    components.Dispose();
		    }
	    }

        /// <summary>
        /// Only an explicit dispose releases the container; a finalizer call goes straight to the
        /// base class.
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
        
	    //Required by the Component Designer
	    private void InitializeComponent() 
	    {
		    components = new System.ComponentModel.Container();
	    }
        #endregion
        /// <summary>
        /// Rebuilds both static arrays from scratch on each call and excludes this product's own
        /// ad.
        /// </summary>
        public void InitAdList()
        {
            string sAd=null;
            int nIndex;
            string sItem=null;
            object dValue=null;
            string sProdId=null;
            string sText=null;
            string sLink = null;
            dValue = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\PrivaRen\",
                "ad", "");
            // A missing value gives an empty string, which then falls through to the built-in
            // list.
            if (dValue != null)
                sAd = (string)dValue;
            else
                sAd="";
            dValue = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\PrivaRen\",
                "time"+string.Format("{0:D}",m_prodId), 0);
            if (dValue != null)
                m_LastUpdate = (int)dValue;
            else
                m_LastUpdate = 0;
            // Any stored value shorter than 10 characters counts as no list, and the built-in
            // entries are used.
            if (sAd.Length < 10)
            {
                sAd = "2,http://www.videotools.example/dvd-converter.html,DVD Converter - rips and converts your DVD video into avi, mpeg files\n";
                sAd = sAd + "18,http://www.videotools.example/converter.html,Movie Converter - converts and resizes Avi, Mpeg, Mov, etc. video\n";
                sAd = sAd + "14,http://www.videotools.example/3gp-converter.html,3gp Converter - converts video for you mobile\n";
                sAd = sAd + "13,http://www.videotools.example/downloader.html,Movie Downloader - searches and downloads video, music, pictures from the site\n";
                sAd = sAd + "8,http://www.videotools.example/splitter.html,Movie Splitter - helps you to split movie into small video clips\n";
                sAd = sAd + "12,http://www.videotools.example/photo-gallery.html,Photo Gallery - helps you to create photo and video album\n";
                sAd = sAd + "19,http://www.videotools.example/video-joiner.html,Movie Joiner - joins several video files into large one";
            }
            m_AdText = new string[0];
            m_AdLink = new string[0];
            // Each line is "productId,url,text". The last line may lack a trailing newline.
            while(sAd.Length>0)
            {
                nIndex = sAd.IndexOf("\n");
                if(nIndex>=0)
                {
                    sItem = sAd.Substring(0,nIndex);
                    sAd = sAd.Substring(nIndex+1);
                }
                else
                {
                    sItem = sAd;
                    sAd = "";
                }
                nIndex = sItem.IndexOf(",");
                // Lines without a comma, or starting with one, are dropped.
                if(nIndex>0)
                {
                    sProdId = sItem.Substring(0,nIndex);
                    // For example, with m_prodId 2 the DVD Converter line is skipped, so a product
                    // never advertises itself.
                    if(String.Compare(sProdId,string.Format("{0:D}",m_prodId))==0)
                        continue;
                    sItem = sItem.Substring(nIndex+1);
                    nIndex = sItem.IndexOf(",");
                    if(nIndex>0)
                    {
                        // For the line "18,url,text" the link becomes the click prefix plus
                        // "a=18&u=url". The text keeps any further commas, since only the first
                        // two are split.
                        sLink = "http://a.videotools.example/cgi-bin/c?a=" + 
                            sProdId + "&u=" + sItem.Substring(0,nIndex);
                        sText = sItem.Substring(nIndex+1);
                        Array.Resize(ref m_AdText,m_AdText.Length+1);
                        Array.Resize(ref m_AdLink, m_AdLink.Length + 1);

                        m_AdText.SetValue(sText,m_AdText.Length-1);
                        m_AdLink.SetValue(sLink,m_AdLink.Length-1);
                    }
                }
            }
        }
        
        public unsafe void CheckForUpdateAction()
        {
            string sProdMark=null;
            string sServer;
            string sData=null;
            WebRequest r = null;
            HttpWebResponse s=null;
            Stream iStream=null;
            StreamReader iReader=null;
            string sCmd=null;
            string sKey;
            bool bNewVersion=false;
            sData = "";
            // Checks only when more than 604800 clock units (7×24×60×60) have passed since the
            // stored time and no request has failed yet.
            if ((Clock.GetCurrentTime(0) - m_LastUpdate) > (24*60*60*7) && !m_bHttpError)
            {
                try
                {
                    sProdMark = "";
                    // Only the low 16 bits of the culture LCID are sent.
                    UInt16 cLcid = (UInt16)(CultureInfo.CurrentCulture.
                        LCID & 0xFFFF);
                    // For example, product 5, LCID 1033, OS 6.1 and version "2.0" give
                    // "5.1033.6.1.2.0".
                    sProdMark = m_prodId +"." + 
                        cLcid + "." + 
                        Environment.OSVersion.Version.Major + "." +
                        Environment.OSVersion.Version.Minor + "." +
                        m_sVersion;

                    sServer = @"http://a.videotools.example/cgi-bin/s?p=" + sProdMark;
                    try
                    {
                        r = HttpWebRequest.Create(sServer);
                        s = (HttpWebResponse)r.GetResponse();
                        iStream = s.GetResponseStream();
                        // The response body is decoded as UTF-16.
                        iReader = new StreamReader(iStream, Encoding.Unicode);
                        sData = iReader.ReadToEnd();
                        // Responses of 9 characters or fewer are ignored, leaving the registry and
                        // the last-check time unchanged.
                        if (sData.Length > 9)
                        {
                            sCmd = sData.Substring(0,10);
                            // Only a "NEWVERSION" prefix is removed; otherwise the whole body,
                            // first ten characters included, is stored as the ad list.
                            if (String.Compare(sCmd, "NEWVERSION") == 0)
                            {
                                sData = sData.Substring(10);
                                bNewVersion = true;
                            }
                            sKey = @"HKEY_CURRENT_USER\SOFTWARE\PrivaRen\";
                            Registry.SetValue(sKey,
                                "ad", sData);
                            Registry.SetValue(sKey,
                                "time" + string.Format("{0:D}", m_prodId),
                                Clock.GetCurrentTime(0),RegistryValueKind.DWord);
                            // Re-parses the just-stored list, so the static arrays change on this
                            // background thread.
                            InitAdList();
                        }
                    }
                    catch (WebException ex)
                    {
                        // Only a WebException is caught here; other exceptions leave the thread
                        // after the finally block closes the streams.
                        MessageBox.Show("Error occurred while trying to check for update: "+ex.Message);
                        m_bHttpError = true;
                    }
                }
                finally
                {
                    if (iReader != null)
                        iReader.Close();
                    if (iStream != null)
                        iStream.Close();
                    if (s != null)
                        s.Close();
                }
            }
            // Prompts only after a successful response that began with "NEWVERSION".
            if (bNewVersion)
            {
                if (MessageBox.Show(m_UpdateMessage, "Update", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) 
                    == DialogResult.Yes)
                    Process.Start(m_UpdateURL);
            }
        }

        /// <summary>
        /// Both pointers must point to null-terminated strings. They are copied into managed
        /// strings on the caller's thread before the background thread starts.
        /// </summary>
        public unsafe void CheckForUpdate(char* sMes,char* sURL)
        {
            Thread xThread=null;
            m_UpdateMessage = new string(sMes);
            m_UpdateURL = new string(sURL);
            xThread=new Thread(new ThreadStart(CheckForUpdateAction));
            // As a background thread, it does not keep the process alive if the application exits
            // during the check.
            xThread.IsBackground=true;
            xThread.Start();
        }
    }
}
