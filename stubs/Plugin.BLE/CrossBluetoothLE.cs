// Stand-in for Plugin.BLE (not served here): the phone's Bluetooth adapter, with the wind-meter
// receiver as a plain stand-in device, since these machines have no Bluetooth and no receiver.
// The receiver is there only when the setting BLE_RECEIVER names it (for example WMR1); without
// it a scan finds nothing. Its id is worked out from its name, so a saved id finds it again. It
// offers the UART service and its receive characteristic only. After StartUpdatesAsync it sends
// the lines of the file that BLE_FRAMES names, one notification a line, its bytes in hex, one
// line every BLE_FRAME_MS milliseconds (1000 unless set); a line "disconnect" drops the link and
// the next connect goes on after it. It makes up no frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<IBluetoothLE> current = new Lazy<IBluetoothLE>(() => new BluetoothLE());

        public static IBluetoothLE Current => current.Value;
    }

    class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter(Environment.GetEnvironmentVariable("BLE_RECEIVER"));
    }

    class Adapter : IAdapter
    {
        readonly Receiver receiver;

        public Adapter(string receiverName)
        {
            if (!string.IsNullOrEmpty(receiverName))
                receiver = new Receiver(receiverName, this);
        }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        /// <summary>
        /// The stand-in's link is only dropped (DeviceDisconnected), never lost in error.
        /// </summary>
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost { add { } remove { } }

        public IReadOnlyList<IDevice> ConnectedDevices =>
            receiver != null && receiver.State == DeviceState.Connected ? new IDevice[] { receiver } : new IDevice[0];

        public Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            // A connected device no longer advertises, so a scan does not report it.
            if (receiver != null && receiver.State == DeviceState.Disconnected)
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = receiver });
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (device != receiver || receiver == null)
                throw new InvalidOperationException("Device is out of reach");
            receiver.State = DeviceState.Connected;
            return Task.CompletedTask;
        }

        public Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (receiver == null || receiver.Id != deviceGuid)
                throw new InvalidOperationException("No device with id " + deviceGuid);
            receiver.State = DeviceState.Connected;
            return Task.FromResult<IDevice>(receiver);
        }

        internal void Drop(Receiver device)
        {
            device.State = DeviceState.Disconnected;
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }
    }

    class Receiver : IDevice
    {
        readonly Adapter adapter;
        internal readonly object Gate = new object();
        internal string[] Lines;
        internal int NextLine;
        Link link;

        public Receiver(string name, Adapter adapter)
        {
            Name = name;
            this.adapter = adapter;
            using (MD5 md5 = MD5.Create())
                Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
        }

        public Guid Id { get; }

        public string Name { get; }

        DeviceState state;

        /// <summary>
        /// Each new connection gets its own service and characteristic objects, as on a phone.
        /// </summary>
        public DeviceState State
        {
            get => state;
            set
            {
                if (value == DeviceState.Connected && state != DeviceState.Connected)
                    link = new Link(this);
                state = value;
            }
        }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
            => Task.FromResult<IService>(id == Link.UartServiceId && State == DeviceState.Connected ? link : null);

        internal void Drop() => adapter.Drop(this);
    }

    /// <summary>
    /// The UART service and its receive characteristic, for one connection.
    /// </summary>
    class Link : IService, ICharacteristic
    {
        internal static readonly Guid UartServiceId = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        static readonly Guid ReceiveId = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");

        readonly Receiver receiver;
        bool updating;

        public Link(Receiver receiver)
        {
            this.receiver = receiver;
        }

        public byte[] Value { get; private set; } = new byte[0];

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
            => Task.FromResult<ICharacteristic>(id == ReceiveId ? this : null);

        public Task<IReadOnlyList<IDescriptor>> GetDescriptorsAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<IDescriptor>>(new IDescriptor[0]);

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            lock (receiver.Gate)
            {
                if (updating)
                    return Task.CompletedTask;
                updating = true;
                if (receiver.Lines == null)
                {
                    string path = Environment.GetEnvironmentVariable("BLE_FRAMES");
                    receiver.Lines = string.IsNullOrEmpty(path) ? new string[0] : File.ReadAllLines(path);
                }
            }
            int interval;
            if (!int.TryParse(Environment.GetEnvironmentVariable("BLE_FRAME_MS"), out interval))
                interval = 1000;
            new Thread(() => Send(interval)) { IsBackground = true, Name = "receiver" }.Start();
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            lock (receiver.Gate)
                updating = false;
            return Task.CompletedTask;
        }

        void Send(int interval)
        {
            while (true)
            {
                Thread.Sleep(interval);
                string line;
                lock (receiver.Gate)
                {
                    if (!updating || receiver.State != DeviceState.Connected || receiver.NextLine >= receiver.Lines.Length)
                        return;
                    line = receiver.Lines[receiver.NextLine++].Trim();
                }
                if (line == "")
                    continue;
                if (line == "disconnect")
                {
                    receiver.Drop();
                    return;
                }
                string hex = new string(line.Where(c => !char.IsWhiteSpace(c)).ToArray());
                Value = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
