// Stand-in for the instrument framework's utilities: logging to Trace, timers, static
// reset handlers, the registry, the single-instance lock, processes, and the search for
// alignment-data backups (the AlignDataBackups folder beside the program stands for the
// drives that WMI searches).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Win32;

using Xsa.InstConfiguration;

namespace Agilent.SA.Utils
{
    public class MessageLogger
    {
        public static MessageLogger Instance { get; } = new MessageLogger();

        public void Publish(string message, EventLogEntryType type)
        {
            Trace.WriteLine(type + ": " + message);
        }

        public void PublishData(string message, EventLogEntryType type)
        {
            Publish(message, type);
        }

        public void PublishException(string source, Exception e)
        {
            Publish(source + ": " + e, EventLogEntryType.Error);
        }
    }

    public static class CodeTimer
    {
        public class Timer
        {
            private readonly Dictionary<string, Stopwatch> _running = new Dictionary<string, Stopwatch>();

            public void Start(string name)
            {
                _running[name] = Stopwatch.StartNew();
            }

            public void Stop(string name)
            {
                Stopwatch stopwatch;
                if (!_running.TryGetValue(name, out stopwatch))
                    return;
                _running.Remove(name);
                Trace.WriteLine(string.Format("{0}: {1} ms", name, stopwatch.ElapsedMilliseconds));
            }
        }
    }

    public static class StaticResetHandler
    {
        private static readonly Dictionary<Type, Action> _handlers = new Dictionary<Type, Action>();

        public static void Register(Type type, Action reset)
        {
            _handlers[type] = reset;
        }

        public static void Reset()
        {
            foreach (Action reset in _handlers.Values)
                reset();
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task while the user interface goes on handling its messages.
        /// </summary>
        public static void WaitNonblockingUI(this Task task)
        {
            while (!task.Wait(50))
                System.Windows.Forms.Application.DoEvents();
        }
    }

    public static class RegistryKeys
    {
        public const string AgilentSaH90xaHwConfig = @"SOFTWARE\Agilent\SA\H90xa\HwConfig";
    }

    public static class RegHelper
    {
        public static bool TryGetKeyValue<T>(string key, string valueName, out T value, T defaultValue)
        {
            return TryGetKeyValue(key, valueName, null, out value, defaultValue);
        }

        /// <summary>
        /// Reads valueName under HKLM\key\subKey; defaultValue when the key or the value is absent.
        /// </summary>
        public static bool TryGetKeyValue<T>(string key, string valueName, string subKey, out T value, T defaultValue)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKey == null ? key : key + @"\" + subKey))
            {
                object raw = regKey == null ? null : regKey.GetValue(valueName);
                value = raw == null ? defaultValue : (T)Convert.ChangeType(raw, typeof(T));
                return raw != null;
            }
        }
    }

    /// <summary>
    /// One instance per process name and configuration: a lock file in the temp folder holds the owner's pid.
    /// </summary>
    public static class SingleApplication
    {
        private static string _heldLockFile;

        public static string GetProcConfigName()
        {
            return xSAConfiguration.Instance.CurrentProcessConfig.Name;
        }

        public static bool IsAlreadyRunning(string processName, string configName, bool allSessions, bool takeOwnership)
        {
            string lockFile = LockFile(processName, configName);
            int owner;
            if (File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile), out owner) && owner != CurrentId && IsAlive(owner))
                return true;
            File.WriteAllText(lockFile, CurrentId.ToString());
            _heldLockFile = lockFile;
            return false;
        }

        public static void ReleaseSingleInstance(string processName, string configName)
        {
            Release(LockFile(processName, configName));
        }

        public static void ReleaseSingleInstance()
        {
            if (_heldLockFile != null)
                Release(_heldLockFile);
            _heldLockFile = null;
        }

        private static int CurrentId
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        private static string LockFile(string processName, string configName)
        {
            return Path.Combine(Path.GetTempPath(), processName + "." + configName + ".lock");
        }

        private static bool IsAlive(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static void Release(string lockFile)
        {
            if (File.Exists(lockFile) && File.ReadAllText(lockFile) == CurrentId.ToString())
                File.Delete(lockFile);
        }
    }

    public static class ProcessControl
    {
        public static bool IsProcessRunning(string exeName)
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)).Length > 0;
        }
    }
}

namespace Agilent.SA.WindowsAPI
{
    public class WMIQuery
    {
        public static WMIQuery Instance { get; } = new WMIQuery();

        public List<string> FindAllAlignDataBackups()
        {
            string folder = Path.Combine(System.Windows.Forms.Application.StartupPath, "AlignDataBackups");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").ToList() : new List<string>();
        }
    }

    public class CalBackupInfoFile
    {
        public DateTime CalTimeDate { get; private set; }

        /// <summary>
        /// The time of the current alignment data; DateTime.MinValue when there is none.
        /// </summary>
        public static DateTime GetCalTimeStamp()
        {
            string current = Path.Combine(System.Windows.Forms.Application.StartupPath, "AlignData", "CalInfo.xml");
            return File.Exists(current) ? ReadCalInfoXml(current).CalTimeDate : DateTime.MinValue;
        }

        public static CalBackupInfoFile ReadCalInfoXml(string path)
        {
            return new CalBackupInfoFile { CalTimeDate = (DateTime)XDocument.Load(path).Root.Element("CalTimeDate") };
        }
    }
}
