// Stand-in for SiclLanD.exe, the maker's LAN server that starts the analyzer program
// in its own process: its arguments, joined by spaces, go to InstrumentMain.EntryPoint.
using System;
using System.Diagnostics;

using Agilent.SA.xSA;

namespace SiclLanD
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            return InstrumentMain.EntryPoint(string.Join(" ", args));
        }
    }
}
