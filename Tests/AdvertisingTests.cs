/*
 * Tests the advertising list and the update check against the registry and a local HTTP stub. The
 * constructor clears the saved settings and the HTTP error flag, and the static lists are read
 * after each Advertising object is built. The update test starts a Python stub server and makes it
 * the default web proxy, so every request goes to it, whatever its host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Aldato;
using Microsoft.Win32;
using Xunit;

namespace IPodCopy.Tests
{
    public class AdvertisingTests
    {
        private const string Key = @"HKEY_CURRENT_USER\SOFTWARE\PrivaRen\";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the key deleted;
        /// false stops DeleteSubKeyTree from throwing when the key is absent.
        /// </summary>
        public AdvertisingTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PrivaRen", false);
            Advertising.m_bHttpError = false;
        }

        [Fact]
        public void StoredListIsParsedAndAShortOneFallsBackToTheBuiltInList()
        {
            // Each line holds an id, a link and a text. Only the first two commas split a line, so
            // the second text keeps its own comma. The line whose id equals the constructor's 24
            // is left out, and each kept link is wrapped with its id and target.
            Registry.SetValue(Key, "ad", "24,http://www.privaren.example/own.html,Own product\n" +
                "5,http://www.videotools.example/a.html,Tool A, with a comma\n" +
                "6,http://www.videotools.example/b.html,Tool B");
            new Advertising(24, "1.01");
            Assert.Equal(new[] { "Tool A, with a comma", "Tool B" }, Advertising.m_AdText);
            Assert.Equal(new[] {
                "http://a.videotools.example/cgi-bin/c?a=5&u=http://www.videotools.example/a.html",
                "http://a.videotools.example/cgi-bin/c?a=6&u=http://www.videotools.example/b.html" },
                Advertising.m_AdLink);

            // A one-entry list is not used; the built-in list of seven entries takes its place.
            Registry.SetValue(Key, "ad", "1,x,y");
            new Advertising(24, "1.01");
            Assert.Equal(7, Advertising.m_AdText.Length);
            Assert.Equal(7, Advertising.m_AdLink.Length);
            Assert.StartsWith("DVD Converter", Advertising.m_AdText[0]);
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port, which is read and then released for the
            // server to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitForPort(int port)
        {
            // Up to 100 tries 100 ms apart, about ten seconds in all; after that it returns
            // without error.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void UpdateCheckStoresTheServersListAndWaitsAWeek()
        {
            int port = FreePort();
            ProcessStartInfo start = new ProcessStartInfo("python3",
                "\"" + Path.Combine(Ui.Root, "stubs", "adserver.py") + "\" " + port);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            Process server = Process.Start(start);
            // Saved so the finally block can restore it for other tests.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            try
            {
                WaitForPort(port);
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
                Advertising ad = new Advertising(24, "1.01");
                ad.m_UpdateMessage = "Download the new version?";
                using (Dialogs dialogs = new Dialogs())
                {
                    ad.CheckForUpdateAction();
                    Assert.Equal(new[] { "Download the new version?" }, dialogs.Texts);
                }
                string list = File.ReadAllText(Path.Combine(Ui.Root, "stubs", "ads.txt"));
                // The stub's reply begins with NEWVERSION, which brings up the message; the text
                // after it is stored as the list.
                Assert.Equal(list.Substring("NEWVERSION".Length), Registry.GetValue(Key, "ad", ""));
                // time24 holds the time of the check in seconds since 1970, so it must lie within
                // the last minute.
                Assert.InRange((int)Registry.GetValue(Key, "time24", 0), Clock.GetCurrentTime(0) - 60, Clock.GetCurrentTime(0));
                Assert.Equal(new[] {
                    "Audio Extractor - saves the sound track of a movie as mp3",
                    "Slideshow Maker - turns your photos into a video, with music",
                    "DVD Burner - burns your movies to a DVD that plays on TV" }, Advertising.m_AdText);

                // Within the week no request is made: with the server gone, one would fail.
                server.Kill();
                server.WaitForExit();
                ad = new Advertising(24, "1.01");
                using (Dialogs dialogs = new Dialogs())
                {
                    ad.CheckForUpdateAction();
                    Assert.Empty(dialogs.Texts);
                }
                Assert.False(Advertising.m_bHttpError);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                // Kills the stub only when an assertion ended the test before the kill above.
                if (!server.HasExited)
                {
                    server.Kill();
                }
            }
        }
    }
}
