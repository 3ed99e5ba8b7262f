using System;
using System.Windows.Forms;

namespace GrantUserDBAccess {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main () {
            Application.EnableVisualStyles ();
            Application.SetCompatibleTextRenderingDefault (false);
            // Closing this form ends the message loop and the process.
            Application.Run (new GrantAccessFrm ());
        }
    }
}
