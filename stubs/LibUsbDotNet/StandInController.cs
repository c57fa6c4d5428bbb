// Stand-in for the controller, a USB device that these machines lack. Plug it in on the
// replacement's bus under a vendor and product id; whoever plays its user gives it the report
// that a read on endpoint 0x82 returns, and it keeps the bytes last written to endpoint 0x01.
using System;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public class StandInController : UsbDevice, IUsbDevice
    {
        public StandInController(int vid, int pid)
            : base(vid, pid)
        {
            this.Report = new byte[0];
            this.Received = new byte[0];
        }

        public byte Configuration { get; private set; }
        public bool InterfaceClaimed { get; private set; }
        public byte[] Report { get; set; }
        public byte[] Received { get; private set; }

        public void SetConfiguration(byte config)
        {
            this.Configuration = config;
        }

        public void ClaimInterface(int interfaceID)
        {
            if (interfaceID == 0)
            {
                this.InterfaceClaimed = true;
            }
        }

        public void ReleaseInterface(int interfaceID)
        {
            if (interfaceID == 0)
            {
                this.InterfaceClaimed = false;
            }
        }

        protected internal override int TransferIn(byte endpoint, byte[] buffer)
        {
            if (endpoint != (byte)ReadEndpointID.Ep02)
            {
                return 0;
            }
            int count = Math.Min(this.Report.Length, buffer.Length);
            Array.Copy(this.Report, buffer, count);
            return count;
        }

        protected internal override int TransferOut(byte endpoint, byte[] buffer)
        {
            if (endpoint != (byte)WriteEndpointID.Ep01)
            {
                return 0;
            }
            this.Received = (byte[])buffer.Clone();
            return buffer.Length;
        }
    }
}
