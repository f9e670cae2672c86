// Stand-in for the maker's alignment-data backup and restore wizard:
// "isNewer <backup without .xml>" restores that backup as AlignData\CalInfo.xml beside it.
using System;
using System.IO;
using System.Linq;

namespace BackupRestoreAlignDataWizard
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string backup = string.Join(" ", args.Skip(1)) + ".xml";
            string current = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlignData", "CalInfo.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(current));
            File.Copy(backup, current, true);
            Console.WriteLine("Restored " + backup + " as " + current);
        }
    }
}
