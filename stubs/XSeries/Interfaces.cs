// Stand-in for the instrument framework's interfaces: the members the host program calls.
using System;

using Agilent.SA.SystemInternal;

namespace Agilent.SA.BaseInterfaces
{
    public interface IHostPresentation
    {
        void Run();
    }

    public interface IContainerForm
    {
        event EventHandler Activated;
    }

    public interface ISystemExit
    {
        event EventHandler PrepareForExit;
    }

    public interface IHostLifeCycle
    {
        bool IsExiting { get; }
        bool WaitForExitComplete(int milliseconds);
    }

    public interface IExportsProvider
    {
        T GetExport<T>();
    }

    public interface IStateManager
    {
    }

    public interface IMessageService
    {
    }

    public interface ISAResourceManager
    {
        string GetMessage(string key);
    }

    public interface ISAResourceManagerFactory
    {
        ISAResourceManager CreateResourceManager(string baseName, string assemblyPath);
    }
}

namespace Agilent.SA.InstInterfaces
{
    public interface IInternalSourceCtrl
    {
    }

    public interface IPhysicsResourceLockProvider
    {
    }

    public interface IEqualizerResponseContainer
    {
    }

    public interface IDpdReferenceVectorContainer
    {
    }
}

namespace Keysight.SA.InstConfInterfaces
{
    public interface IxSAConfiguration
    {
        bool AllowMultiInstance { get; }
        IxSAProcessConfiguration CurrentProcessConfig { get; }
        string PhysicsImplementation { get; }
        string[] GetEnabledConfigurationNames(string physicsImplementation);
    }

    public interface IxSAProcessConfiguration
    {
        string Name { get; }
        bool Enabled { get; }
        ProductFamily ProductFamily { get; }
        string PhysicsImplementation { get; }
        string ModelDescription { get; }
        int SocketPort { get; }
        int TelnetPort { get; }
    }
}
