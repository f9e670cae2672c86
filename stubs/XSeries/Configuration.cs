// Stand-in for the instrument framework's start-up inputs: the command line, the
// HostDisplay entry of Agilent.SA.xSA.exe.config and xSAConfiguration.xml beside the program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Agilent.SA.SystemInternal;
using Keysight.SA.InstConfInterfaces;

namespace Agilent.Sa.SystemBase
{
    /// <summary>
    /// The command line: /Name:Value or /Name, names in any case.
    /// </summary>
    public class Arguments
    {
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Arguments(string[] args)
        {
            foreach (string arg in args.Where(a => a.StartsWith("/")))
            {
                int colon = arg.IndexOf(':');
                if (colon < 0)
                    _arguments[arg.Substring(1)] = string.Empty;
                else
                    _arguments[arg.Substring(1, colon - 1)] = arg.Substring(colon + 1);
            }
        }

        public string this[string name]
        {
            get
            {
                string value;
                return _arguments.TryGetValue(name, out value) ? value : null;
            }
        }

        public int LaunchDelay
        {
            get
            {
                int milliseconds;
                int.TryParse(this["LaunchDelay"], out milliseconds);
                return milliseconds;
            }
        }

        public string ProcessConfig
        {
            get { return this["ProcessConfig"]; }
        }

        public string PowerupConfig
        {
            get { return this["PowerupConfig"]; }
        }

        public bool Debug
        {
            get { return this["Debug"] != null; }
        }

        /// <summary>
        /// The argument, else the HostDisplay appSetting of Agilent.SA.xSA.exe.config beside the program.
        /// </summary>
        public string HostDisplay
        {
            get
            {
                if (this["HostDisplay"] != null)
                    return this["HostDisplay"];
                XDocument config = XDocument.Load(Path.Combine(System.Windows.Forms.Application.StartupPath, "Agilent.SA.xSA.exe.config"));
                return config.Descendants("add").Where(a => (string)a.Attribute("key") == "HostDisplay").Select(a => (string)a.Attribute("value")).FirstOrDefault();
            }
        }
    }

    public class RequiredServicesMissingException : Exception
    {
    }

    public static class RequiredServicesChecker
    {
        public static void WaitUntilReady()
        {
            // No Windows service that the instrument needs runs here: nothing to wait for.
        }

        public static bool EnsureInstCommonServicesRunning(int timeoutSeconds, EventLogEntryType failureEntryType, string firmwarePath)
        {
            return InstCommonServiceHelper.InstCommonServices != null;
        }
    }
}

namespace Xsa.InstConfiguration
{
    /// <summary>
    /// The process configurations of xSAConfiguration.xml, and the one this process runs.
    /// </summary>
    public class xSAConfiguration : IxSAConfiguration
    {
        private readonly List<xSAProcessConfiguration> _processConfigs;

        public static xSAConfiguration Instance { get; set; }

        /// <summary>
        /// Loads file; the current configuration is the one named, the first one when no name is given, else null.
        /// </summary>
        public xSAConfiguration(string file, string processConfigName)
        {
            XElement root = XDocument.Load(file).Root;
            AllowMultiInstance = (bool)root.Attribute("AllowMultiInstance");
            _processConfigs = root.Elements("ProcessConfig").Select(e => new xSAProcessConfiguration(e)).ToList();
            CurrentProcessConfig = _processConfigs.FirstOrDefault(c => processConfigName == null || c.Name == processConfigName);
        }

        public bool AllowMultiInstance { get; private set; }

        public IxSAProcessConfiguration CurrentProcessConfig { get; private set; }

        public string PhysicsImplementation
        {
            get { return CurrentProcessConfig.PhysicsImplementation; }
        }

        public string[] GetEnabledConfigurationNames(string physicsImplementation)
        {
            return _processConfigs.Where(c => c.Enabled && c.PhysicsImplementation == physicsImplementation).Select(c => c.Name).ToArray();
        }

        private class xSAProcessConfiguration : IxSAProcessConfiguration
        {
            public xSAProcessConfiguration(XElement element)
            {
                Name = (string)element.Attribute("Name");
                Enabled = (bool)element.Attribute("Enabled");
                ProductFamily = (ProductFamily)Enum.Parse(typeof(ProductFamily), (string)element.Attribute("ProductFamily"));
                PhysicsImplementation = (string)element.Attribute("PhysicsImplementation");
                ModelDescription = (string)element.Attribute("ModelDescription");
                SocketPort = (int)element.Attribute("SocketPort");
                TelnetPort = (int)element.Attribute("TelnetPort");
            }

            public string Name { get; private set; }
            public bool Enabled { get; private set; }
            public ProductFamily ProductFamily { get; private set; }
            public string PhysicsImplementation { get; private set; }
            public string ModelDescription { get; private set; }
            public int SocketPort { get; private set; }
            public int TelnetPort { get; private set; }
        }
    }
}
