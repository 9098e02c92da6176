/*
 * Replaces a server executable with its staged update and restarts it: the current file is renamed
 * to a timestamped backup, the "_Now" copy takes its name and is launched; if either file is
 * missing, both expected paths are logged instead.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace RestartServerFood
{
    class Program
    {
        /// <summary>
        /// Both paths come from the working directory, not the executable's folder, so the tool
        /// must be run from the server's folder.
        /// </summary>
        private static readonly string sCaminhoServer = Environment.CurrentDirectory + @"\ServerTelmeTro.exe";
        private static readonly string sCaminhoServerNow = Environment.CurrentDirectory + @"\ServerTelmeTro_Now.exe";

        static void Main(string[] args)
        {
            if (File.Exists(sCaminhoServer) && File.Exists(sCaminhoServerNow))
            {
                try
                {
                    // The backup name is relative, so it lands in the current directory and ends
                    // in ".e_x_e" plus a ddMMyyyyHHmmss stamp, e.g.
                    // "ServerTelmeTro.e_x_e25031430093015", so it cannot be run by mistake.
                    File.Move(sCaminhoServer, $"{ Path.GetFileNameWithoutExtension(sCaminhoServer)}.e_x_e{DateTime.Now:ddMMyyyyHHmmss}");
                    File.Move(sCaminhoServerNow, sCaminhoServer);
                }
                catch (IOException e)
                {
                    Console.WriteLine(e.ToString());
                    Console.ReadKey();
                }

                // If the first move succeeded but the second threw, this file no longer exists and
                // nothing is started.
                if (File.Exists(sCaminhoServer))
                {
                    Process.Start(sCaminhoServer);
                }

            }
            else
            {
                var sErro = new System.Text.StringBuilder("Erro ao encontrar arquivo.");
                sErro.AppendLine("");
                sErro.AppendLine(sCaminhoServer);
                sErro.AppendLine(sCaminhoServerNow);
                // WriteAllText replaces any earlier log rather than appending to it.
                File.WriteAllText(Environment.CurrentDirectory + @"\Log.log",sErro.ToString());
            }
        }
    }
}
