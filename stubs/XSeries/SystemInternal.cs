// Stand-in for the instrument framework's system internals: the service registry, the
// run-time diagnostics, product facts taken from the process configuration, the host
// display's exports, resources, and Inst Common Services (another program of the maker's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Reflection;
using System.Resources;

using Agilent.SA.BaseInterfaces;
using Agilent.SA.Utils;
using Xsa.InstConfiguration;

namespace Agilent.SA.SystemInternal
{
    public delegate void EmptyDelegate();

    public static class InstrumentServiceProvider
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void AddService<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        public static T GetService<T>() where T : class
        {
            object service;
            return _services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }

        public static void Clear()
        {
            _services.Clear();
        }
    }

    public class ExportsProvider : IExportsProvider
    {
        private readonly CompositionContainer _container;

        /// <summary>
        /// Composes the files beside the program that match hostDisplay.
        /// </summary>
        public ExportsProvider(string hostDisplay)
        {
            _container = new CompositionContainer(new DirectoryCatalog(System.Windows.Forms.Application.StartupPath, hostDisplay));
        }

        public T GetExport<T>()
        {
            return _container.GetExportedValue<T>();
        }
    }

    public class SAResourceManagerFactory : ISAResourceManagerFactory
    {
        public ISAResourceManager CreateResourceManager(string baseName, string assemblyPath)
        {
            return new SAResourceManager(baseName, Assembly.LoadFrom(assemblyPath));
        }

        private class SAResourceManager : ResourceManager, ISAResourceManager
        {
            public SAResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
            {
            }

            public string GetMessage(string key)
            {
                return GetString(key);
            }
        }
    }

    public class DataService
    {
        public DataService(string name, Hashtable dataDictionary)
        {
            DataDictionary = dataDictionary;
        }

        public Hashtable DataDictionary { get; private set; }
    }

    public enum DiagRuntimeCategory
    {
        Startup,
        PowerUp,
        Status
    }

    public interface IDiagRuntimeData
    {
        void AddElapsedMs(DiagRuntimeCategory category, string name, long milliseconds);
    }

    public class DiagRuntimeData : IDiagRuntimeData, IDisposable
    {
        public void AddElapsedMs(DiagRuntimeCategory category, string name, long milliseconds)
        {
            Trace.WriteLine(string.Format("{0}: {1}: {2} ms", category, name, milliseconds));
        }

        public void AddCodeMarker(DiagRuntimeCategory category, string marker, string detail = "")
        {
            Trace.WriteLine(string.Format("{0}: {1} {2}", category, marker, detail));
        }

        public void AddCodeMarkerIf(TraceLevel level, DiagRuntimeCategory category, string marker)
        {
            AddCodeMarker(category, marker);
        }

        public void Dispose()
        {
            Trace.Flush();
        }
    }

    public class DiagRuntimeIntervalTimer
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly string _name;
        private readonly DiagRuntimeCategory _category;

        public DiagRuntimeIntervalTimer(string name, DiagRuntimeCategory category, TraceLevel level = TraceLevel.Info, string startMessage = "")
        {
            _name = name;
            _category = category;
            if (startMessage.Length > 0)
                Trace.WriteLine(string.Format("{0}: {1} {2}", category, name, startMessage));
        }

        public void Stop(string message = "")
        {
            Trace.WriteLine(string.Format("{0}: {1} {2}: {3} ms", _category, _name, message, _stopwatch.ElapsedMilliseconds));
        }
    }

    public enum ProductFamily
    {
        PXA,
        MXA,
        EXA,
        CXA
    }

    [Flags]
    public enum XFamilyUsage
    {
        None = 0,
        EnforceProcess = 1
    }

    public static class ProductNames
    {
        private static readonly Dictionary<ProductFamily, XFamilyUsage> _usage = new Dictionary<ProductFamily, XFamilyUsage>
        {
            { ProductFamily.PXA, XFamilyUsage.EnforceProcess },
            { ProductFamily.MXA, XFamilyUsage.EnforceProcess },
            { ProductFamily.EXA, XFamilyUsage.EnforceProcess },
            { ProductFamily.CXA, XFamilyUsage.EnforceProcess }
        };

        public static bool ProductFamilyHasAnyAttribute(ProductFamily family, XFamilyUsage usage)
        {
            return (_usage[family] & usage) != XFamilyUsage.None;
        }
    }

    public static class SystemInfo
    {
        public static ProductFamily ProductFamily
        {
            get { return xSAConfiguration.Instance.CurrentProcessConfig.ProductFamily; }
        }

        public static string ModelDescription
        {
            get { return xSAConfiguration.Instance.CurrentProcessConfig.ModelDescription; }
        }
    }

    public static class LicenseUtil
    {
        /// <summary>
        /// There is no page file to configure here.
        /// </summary>
        public static bool IsPageFileStateCorrect
        {
            get { return true; }
        }

        /// <summary>
        /// The X-Series families, those that run the X process model, have the internal source.
        /// </summary>
        public static bool InstrumentSupportsInternalSource
        {
            get { return ProductNames.ProductFamilyHasAnyAttribute(SystemInfo.ProductFamily, XFamilyUsage.EnforceProcess); }
        }
    }

    public interface IInstCommonServices
    {
        void AnnounceStart(int processId, string processName);
        void AnnounceExit(int processId, string processName);
        void ForceExitIfRequired(int processId, string processName, int timeoutMs);
    }

    /// <summary>
    /// Inst Common Services is not here: each call is logged and nothing more.
    /// </summary>
    public class InstCommonServiceHelper : IInstCommonServices
    {
        public static IInstCommonServices InstCommonServices { get; } = new InstCommonServiceHelper();

        public void AnnounceStart(int processId, string processName)
        {
            Log("start announced", processId, processName);
        }

        public void AnnounceExit(int processId, string processName)
        {
            Log("exit announced", processId, processName);
        }

        public void ForceExitIfRequired(int processId, string processName, int timeoutMs)
        {
            Log("no forced exit", processId, processName);
        }

        private static void Log(string what, int processId, string processName)
        {
            MessageLogger.Instance.Publish(string.Format("Inst Common Services (not here): {0} for {1} ({2})", what, processName, processId), EventLogEntryType.Information);
        }
    }
}
