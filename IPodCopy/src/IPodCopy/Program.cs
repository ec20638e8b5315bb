/*
 * Registers the unhandled-exception handler, builds the main window, and starts the update check
 * with the message and address pinned as char pointers. It then runs the window.
 */
using System;
using System.Windows.Forms;

namespace IPodCopy
{
    static class Program
    {
        [STAThread]
        static unsafe void Main()
        {
            MainForm mainForm = null;

            // Registered before the form is built, so failures in its constructor reach the
            // handler too.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(MainForm.MyException);
            mainForm = new MainForm();
            // The two pointers stay valid only inside this block.
            fixed (char* sMes = "A new version of iPod Copy Tool is available. Do you want to download it?",
                sURL = "http://www.privaren.example")
            {
                MainForm.m_Ad.CheckForUpdate(sMes, sURL);
            }
            Application.Run(mainForm);
        }
    }
}
