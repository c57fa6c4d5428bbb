// Small working replacement of LibUsbDotNet, which no registry serves: only the members that
// VTCPluginNode calls. Its bus holds the devices that a caller plugs in (see StandInController).
using System.Collections.Generic;

namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            this.Vid = vid;
            this.Pid = pid;
        }

        public int Vid { get; private set; }
        public int Pid { get; private set; }
    }

    public enum ReadEndpointID : byte
    {
        Ep02 = 0x82
    }

    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01
    }
}

namespace LibUsbDotNet
{
    using LibUsbDotNet.Main;

    public interface IUsbDevice
    {
        void SetConfiguration(byte config);
        void ClaimInterface(int interfaceID);
        void ReleaseInterface(int interfaceID);
    }

    public abstract class UsbDevice
    {
        private static readonly List<UsbDevice> FBus = new List<UsbDevice>();

        protected UsbDevice(int vid, int pid)
        {
            this.Vid = vid;
            this.Pid = pid;
        }

        public int Vid { get; private set; }
        public int Pid { get; private set; }
        public bool IsOpen { get; private set; }

        public void Plug()
        {
            lock (FBus)
            {
                FBus.Add(this);
            }
        }

        public void Unplug()
        {
            lock (FBus)
            {
                FBus.Remove(this);
            }
        }

        /// <summary>
        /// Opens and returns the plugged-in device whose vendor and product id match, else null.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            lock (FBus)
            {
                UsbDevice device = FBus.Find(d => d.Vid == finder.Vid && d.Pid == finder.Pid);
                if (device != null)
                {
                    device.IsOpen = true;
                }
                return device;
            }
        }

        public void Close()
        {
            this.IsOpen = false;
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            return new UsbEndpointReader(this, (byte)readEndpointID);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            return new UsbEndpointWriter(this, (byte)writeEndpointID);
        }

        /// <summary>
        /// Moves data from the device's IN endpoint into buffer and gives the count.
        /// </summary>
        protected internal abstract int TransferIn(byte endpoint, byte[] buffer);

        /// <summary>
        /// Hands buffer to the device's OUT endpoint and gives the count taken.
        /// </summary>
        protected internal abstract int TransferOut(byte endpoint, byte[] buffer);
    }

    public class UsbEndpointReader
    {
        private readonly UsbDevice FDevice;
        private readonly byte FEndpoint;

        internal UsbEndpointReader(UsbDevice device, byte endpoint)
        {
            this.FDevice = device;
            this.FEndpoint = endpoint;
        }

        public void Read(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = this.FDevice.TransferIn(this.FEndpoint, buffer);
        }
    }

    public class UsbEndpointWriter
    {
        private readonly UsbDevice FDevice;
        private readonly byte FEndpoint;

        internal UsbEndpointWriter(UsbDevice device, byte endpoint)
        {
            this.FDevice = device;
            this.FEndpoint = endpoint;
        }

        public void Write(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = this.FDevice.TransferOut(this.FEndpoint, buffer);
        }
    }
}
