using System;
using System.Windows.Forms;

namespace ServerTelmeTro
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop on this STA thread until FrmPrincipal closes.
            Application.Run(new FrmPrincipal());
        }
    }
}
