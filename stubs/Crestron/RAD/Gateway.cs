// Stand-in for Crestron's Crestron Home (RAD) SDK, which no registry serves: only the members this
// project calls, playing the host's side plainly.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.Common.Transports
{
    public interface ISerialTransport
    {
    }

    /// <summary>
    /// A gateway's connection: Start and Stop it, and it tells the gateway of each change of its
    /// connection through ConnectionChanged.
    /// </summary>
    public abstract class ATransportDriver : ISerialTransport, IDisposable
    {
        internal Action<bool> ConnectionChangedCallback;

        public bool EnableLogging { get; set; }

        public void Log(string message)
        {
            if (this.EnableLogging) Console.WriteLine("[{0}] {1}", this.GetType().Name, message);
        }

        protected void ConnectionChanged(bool connection)
        {
            Action<bool> callback = this.ConnectionChangedCallback;
            if (callback != null) callback(connection);
        }

        public abstract void SendMethod(string message, object[] paramaters);

        public abstract void Start();

        public abstract void Stop();

        public void Dispose()
        {
        }
    }
}

namespace Crestron.RAD.DeviceTypes.Gateway
{
    public class GatewayPairedDeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string DeviceType { get; private set; }
        public string DeviceSubType { get; private set; }

        public GatewayPairedDeviceInformation(string id, string name, string description, string manufacturer, string model, string deviceType, string deviceSubType)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Manufacturer = manufacturer;
            this.Model = model;
            this.DeviceType = deviceType;
            this.DeviceSubType = deviceSubType;
        }
    }

    /// <summary>
    /// A gateway's device protocol: it keeps the paired devices and tells the host of each one added.
    /// </summary>
    public abstract class AGatewayProtocol : IDisposable
    {
        private List<ABasicDriver> pairedDevices = new List<ABasicDriver>();

        internal Action<GatewayPairedDeviceInformation, ABasicDriver> PairedDeviceAddedCallback;

        public bool EnableLogging { get; set; }

        protected AGatewayProtocol(ISerialTransport transport, byte id)
        {
        }

        public void Log(string message)
        {
            if (this.EnableLogging) Console.WriteLine("[{0}] {1}", this.GetType().Name, message);
        }

        protected void AddPairedDevice(GatewayPairedDeviceInformation pairedDeviceInfo, ABasicDriver instance)
        {
            lock (this.pairedDevices) { this.pairedDevices.Add(instance); }
            Action<GatewayPairedDeviceInformation, ABasicDriver> callback = this.PairedDeviceAddedCallback;
            if (callback != null) callback(pairedDeviceInfo, instance);
        }

        public virtual void Dispose()
        {
            lock (this.pairedDevices) { this.pairedDevices.Clear(); }
        }
    }

    /// <summary>
    /// A gateway driver. The host connects and disconnects it, reads its connection state and is
    /// told of each change of it and of each paired device added.
    /// </summary>
    public abstract class AGateway : ABasicDriver
    {
        private ATransportDriver transport;
        private AGatewayProtocol protocol;

        public event Action<bool> ConnectedChanged;
        public event Action<GatewayPairedDeviceInformation, ABasicDriver> PairedDeviceAdded;

        public int Port { get; protected set; }

        public byte Id { get; set; }

        public bool Connected { get; private set; }

        protected ATransportDriver ConnectionTransport
        {
            get { return this.transport; }
            set
            {
                this.transport = value;
                this.transport.ConnectionChangedCallback = this.OnConnectionChanged;
            }
        }

        protected AGatewayProtocol DeviceProtocol
        {
            get { return this.protocol; }
            set
            {
                this.protocol = value;
                this.protocol.PairedDeviceAddedCallback = this.OnPairedDeviceAdded;
            }
        }

        public void Connect()
        {
            this.transport.Start();
        }

        public void Disconnect()
        {
            this.transport.Stop();
        }

        private void OnConnectionChanged(bool connection)
        {
            this.Connected = connection;
            Action<bool> handler = this.ConnectedChanged;
            if (handler != null) handler(connection);
        }

        private void OnPairedDeviceAdded(GatewayPairedDeviceInformation pairedDeviceInfo, ABasicDriver instance)
        {
            Action<GatewayPairedDeviceInformation, ABasicDriver> handler = this.PairedDeviceAdded;
            if (handler != null) handler(pairedDeviceInfo, instance);
        }

        public override void Dispose()
        {
            if (this.protocol != null) this.protocol.Dispose();
            if (this.transport != null) this.transport.Dispose();
        }
    }
}
