/*
 * Starts the startup program and runs frmWait as the main window until that window closes.
 */
using System;
using System.Windows.Forms;

namespace RalsaRio.StartUpApplication
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmWait());
        }
    }
}
