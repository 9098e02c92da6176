// Stand-in for CylaliaAtualiza.exe, the database updater of the shop's system (another program).
// It only records that it ran, with its arguments, in CylaliaAtualiza.log in the folder it runs in, and exits.
using System;
using System.IO;

namespace CylaliaAtualiza
{
    class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText("CylaliaAtualiza.log", string.Join(" ", args) + Environment.NewLine);
        }
    }
}
