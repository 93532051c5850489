// Stand-in for Crestron's Crestron Home (RAD) SDK, which no registry serves: only the members this
// project calls, playing the host's side plainly.
using System;

namespace Crestron.RAD.Common.Enums
{
    public enum DevicePropertyType
    {
        String,
        UShort
    }

    public enum OperationResultCode
    {
        Success,
        Error
    }

    public enum Unit
    {
        Percentage
    }

    public enum DeviceTypes
    {
        Shade = 0x21
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    using System.Net;
    using Crestron.RAD.Common.Enums;

    /// <summary>
    /// A device the host initializes once it is added.
    /// </summary>
    public interface ICloudConnected
    {
        void Initialize();
    }

    public interface ISerial
    {
    }

    /// <summary>
    /// A driver the host reaches over TCP: it hands it the address and port.
    /// </summary>
    public interface ITcp
    {
        int Port { get; }

        void Initialize(IPAddress ipAddress, int port);
    }

    public interface IOperationResult
    {
        OperationResultCode Code { get; }

        string Message { get; }
    }

    public class OperationResult : IOperationResult
    {
        public OperationResultCode Code { get; private set; }

        public string Message { get; private set; }

        public OperationResult(OperationResultCode code) : this(code, string.Empty)
        {
        }

        public OperationResult(OperationResultCode code, string message)
        {
            this.Code = code;
            this.Message = message;
        }
    }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    using Crestron.RAD.Common.Enums;

    /// <summary>
    /// Marks a driver method the host offers as a programmable operation under this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ProgrammableOperationAttribute : Attribute
    {
        public string Name { get; private set; }

        public ProgrammableOperationAttribute(string name)
        {
            this.Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class UnitAttribute : Attribute
    {
        public UnitAttribute(Unit unit)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class MinAttribute : Attribute
    {
        public MinAttribute(int value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class MaxAttribute : Attribute
    {
        public MaxAttribute(int value)
        {
        }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    /// <summary>
    /// A driver the host loads. Log writes to the host's console while EnableLogging is set.
    /// </summary>
    public abstract class ABasicDriver : IDisposable
    {
        public bool EnableLogging { get; set; }

        public void Log(string message)
        {
            if (this.EnableLogging) Console.WriteLine("[{0}] {1}", this.GetType().Name, message);
        }

        public virtual void Dispose()
        {
        }
    }
}
