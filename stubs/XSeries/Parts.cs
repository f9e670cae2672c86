// Stand-ins for the parts of the instrument that drive the analyzer hardware or are
// other libraries of the maker's: plain objects the host program creates and registers,
// each writing one log line where it would have worked.
using System;
using System.Collections;
using System.Diagnostics;

using Agilent.Physics;
using Agilent.SA.BaseInterfaces;
using Agilent.SA.InstInterfaces;
using Agilent.SA.SystemInternal;
using Agilent.SA.Utils;
using Keysight.Ccl.Api.UI.Scpi;

namespace Agilent.Physics
{
    /// <summary>
    /// Builds requests to the analyzer hardware, which is not here.
    /// </summary>
    public class PhysicsRequestFactory
    {
    }
}

namespace Agilent.SA.Instrument.Shared
{
    public class EqualizerResponseContainer : IEqualizerResponseContainer
    {
    }

    public class DpdReferenceVectorContainer : IDpdReferenceVectorContainer
    {
    }
}

namespace Agilent.SA.IACUI
{
    public static class StartupErrors
    {
        public static void Clear()
        {
            // Nothing here collects start-up errors.
        }
    }

    public class ServerCreator
    {
        public static ServerCreator Instance { get; } = new ServerCreator();

        public ApplicationContainer IAC
        {
            get { return new ApplicationContainer(); }
        }
    }

    /// <summary>
    /// Holds the measurement applications, none of which is here, and their state.
    /// </summary>
    public class ApplicationContainer : IStateManager
    {
        public ApplicationContainer()
        {
            InstrumentServiceProvider.AddService<IStateManager>(this);
        }
    }
}

namespace Agilent.SA.InternalSource
{
    public interface IInternalSourceCtrlDataService
    {
    }

    public class InternalSourceCtrl : IInternalSourceCtrl
    {
        public InternalSourceCtrl(PhysicsRequestFactory factory, Hashtable platformDataDictionary)
        {
            MessageLogger.Instance.Publish("Internal source controller created (the source hardware is not here)", EventLogEntryType.Information);
            DataDictionary = new Hashtable();
        }

        public Hashtable DataDictionary { get; private set; }
    }

    public class InternalSourceDataService : DataService, IInternalSourceCtrlDataService
    {
        public InternalSourceDataService(string name, Hashtable dataDictionary) : base(name, dataDictionary)
        {
        }
    }
}

namespace Agilent.SA.MessageService
{
    public class MessageService : IMessageService
    {
        public MessageService(ScpiStatusSystem statusSystem)
        {
        }
    }
}

namespace Agilent.SA.ScpiServer
{
    public interface IScpiInfo
    {
        int SocketPort { get; }
        int TelnetPort { get; }
    }

    /// <summary>
    /// The SCPI ports; new ScpiInfo() has the default ones.
    /// </summary>
    public class ScpiInfo : IScpiInfo
    {
        public ScpiInfo()
        {
            SocketPort = 5025;
            TelnetPort = 5023;
        }

        public int SocketPort { get; set; }
        public int TelnetPort { get; set; }
    }
}

namespace Agilent.SA.SystemApplication
{
    public class PhysicsResourceLockProvider : IPhysicsResourceLockProvider
    {
        public static PhysicsResourceLockProvider Instance { get; } = new PhysicsResourceLockProvider();
    }

    public class ApplicationFinder
    {
        public void Initilaize()
        {
            MessageLogger.Instance.Publish("Not here: measurement applications to find", EventLogEntryType.Information);
        }
    }
}

namespace Agilent.SA.Application.ResourceCatalog.files.Common
{
    /// <summary>
    /// The message catalog of the common resources.
    /// </summary>
    public class CommonResources
    {
    }
}

namespace FrameworkCore.Lxi
{
    public static class MdnsMediatorShim
    {
        public static void Dispose()
        {
            MessageLogger.Instance.Publish("Not here: LXI mDNS mediator", EventLogEntryType.Information);
        }
    }
}

namespace Keysight.SA.Data
{
    public static class IdGenerator
    {
        public static void Reset()
        {
            // No unique ids are handed out without the measurement data layer.
        }
    }
}

namespace Keysight.Ccl.Api
{
    public static class StatusSystem
    {
        public static void RegisterMessageCatalog(Type catalog)
        {
            MessageLogger.Instance.Publish("Not here: SCPI status system for " + catalog.Name, EventLogEntryType.Information);
        }
    }
}

namespace Keysight.Ccl.Api.UI.Scpi
{
    public class ScpiStatusSystem
    {
        public ScpiStatusSystem(bool first, bool second)
        {
        }
    }
}
