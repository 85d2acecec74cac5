/*
 * Starts the Windows Forms app: sets ApiService.ServerBaseUrl from saved settings, then runs Form1
 * with the first command-line argument as the user id, or null when none is given.
 */
using System;
using System.Windows.Forms;

namespace PDF_Overlay
{
    internal static class Program
    {
        /// <summary>
        /// 해당 애플리케이션의 주 진입점입니다. 인수: [userId]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ApiService.ServerBaseUrl = Properties.Settings.Default.ServerUrl;
            Application.Run(new Form1(args.Length > 0 ? args[0] : null));
        }
    }
}
