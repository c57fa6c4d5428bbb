/*
 * Bridges a vvvv node to a USB game controller through LibUsbDotNet. While the Enable pin is 1,
 * each frame packs the light input pins into a 22-byte report and writes it to endpoint 1. It then
 * reads a 26-byte report from endpoint 2 and decodes it into button, axis, gear, tuner dial and
 * pedal output pins. The host calls SetPluginHost to create the pins and then Evaluate every
 * frame. Evaluate opens the device when Enable changes to 1 and releases and closes it when Enable
 * changes to anything else. The device handle and finder are static, so all instances share one
 * device, while the endpoints and the dial's last value belong to each instance.
 */
namespace VVVV.Nodes
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using LibUsbDotNet;
    using LibUsbDotNet.Main;
    using System.Threading;
    using System.Runtime.InteropServices;

    using VVVV.PluginInterfaces.V1;
    
    
    
    /// <summary>
    /// Implements the vvvv V1 plugin interface: the host reads the static PluginInfo, calls
    /// SetPluginHost to build the pins, then calls Evaluate every frame because AutoEvaluate
    /// returns true. Both IDisposable and the finalizer route into Dispose(bool).
    /// </summary>
    public class VTCPluginNode : IPlugin, IDisposable
    {
        #region HEX converter methods
        /// <summary>
        /// Copies the bytes of rawData into a new boxed instance of overlayType. The array is
        /// pinned so the garbage collector cannot move it while Marshal.PtrToStructure reads from
        /// its address, and the handle is freed in finally even if marshalling throws. Evaluate
        /// calls this only after a full 26-byte read, and the caller must cast the result.
        /// </summary>
        public static Object RawDataToObject(ref byte[] rawData, Type overlayType)
        {
            Object outObject = null;
            GCHandle pinMemoryHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            try
            {
                IntPtr pinnedObjectAddress = pinMemoryHandle.AddrOfPinnedObject();
                outObject = Marshal.PtrToStructure(pinnedObjectAddress, overlayType);
            }
            finally
            {
                pinMemoryHandle.Free();
            }
            return outObject;
        }

        /// <summary>
        /// Scales a 0 to 1 value to a 0 to 15 nibble. Convert.ToByte rounds to nearest with ties to
        /// even, so 0.5 gives 7.5, which becomes 8. A value below about -0.034 or above about 17
        /// throws OverflowException.
        /// </summary>
        public byte doubleToNibble(Double d) // for one nibble
        {
            return Convert.ToByte(d * 15);
        }

        /// <summary>
        /// Packs two 0 to 1 values into one byte, with d1 in the low nibble and d2 in the high
        /// nibble, each scaled and rounded as in doubleToNibble. For example, d1 = 1 and d2 = 0.5
        /// give 15 | 8 &lt;&lt; 4 = 0x8F, or 143. The light pins declare a 0 to 1 range, which
        /// keeps each half within 0 to 15 so the two halves do not overlap.
        /// </summary>
        public byte vtcLightNibbleToByte(Double d1, Double d2)// for a full byte
        {
            return Convert.ToByte(Convert.ToByte(d2 * 15) << 4 | Convert.ToByte(d1 * 15));
        }

        /// <summary>
        /// Treats the byte as a signed 8-bit axis. XOR with 127 flips the low seven bits, and
        /// subtracting 127 then yields minus the signed value, divided by 127. Traced: 0 gives 0, 1
        /// gives -1/127, 127 gives -1, 255 gives 1/127 and 128 gives 128/127. invertResult negates
        /// the result, so with it set the output is the signed value over 127.
        /// </summary>
        public Double vtcAxisToDouble(byte b, bool invertResult) // for axis
        {
            Double d = 0;
            if (invertResult == false)
            {
                d = (Convert.ToDouble(b ^ 127) - 127) / 127;
            }
            else
            {
                d = ((Convert.ToDouble(b ^ 127) - 127) / 127) * -1;
            }
            return d;
        }

        /// <summary>
        /// Returns 1 when any bit of checkBit is set in b, otherwise 0. The result is a double so
        /// it can go straight into a value pin. Callers pass single-bit masks such as 4 or 128.
        /// </summary>
        public Double vtcButtonDecode(byte b, byte checkBit) // for buttons
        {
            Double d = 0;
            if ((b & checkBit) != 0)
            {
                d = 1;
            }
            return d;
        }
        #endregion HEX converter methods
        #region USB device Inits
        /// <summary>
        /// Static finder matching the controller's vendor and product id. UsbDevice.OpenUsbDevice
        /// in Evaluate uses it and returns null when no matching device is attached.
        /// </summary>
        public static LibUsbDotNet.Main.UsbDeviceFinder MyUsbFinder = new LibUsbDotNet.Main.UsbDeviceFinder(0xA7B, 0xD000); 
        /// <summary>
        /// Shared handle to the opened device, or null when closed. Both Evaluate and Dispose close
        /// it and set it back to null.
        /// </summary>
        public static UsbDevice MyUsbDevice;
        /// <summary>
        /// Per-instance endpoints, opened in Evaluate each time Enable changes to 1. They are used
        /// only in frames where Enable is 1 and the shared device is not null.
        /// </summary>
        public UsbEndpointReader reader;
        public UsbEndpointWriter writer;
        #endregion USB device Inits
        
        #region constructor/destructor

        /// <summary>
        /// Does nothing. The pins do not exist until the host calls SetPluginHost, so Evaluate must
        /// not run before that.
        /// </summary>
        public VTCPluginNode()
        {
        }       
        

        #region IDisposable Members

        /// <summary>
        /// Runs Dispose(true), the only path on which the Enable pin is read and the device can be
        /// closed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logs and marks the node disposed. A node deleted while Enable is 1 releases and closes the
        /// USB device, as Enable turning off does.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // statements.
            if (!this.FDisposed && this.FHost != null)
            {
                // Only the first call with a host set logs. FDisposed is set at the end, so later
                // calls skip both the log and the Enable read.
                this.FHost.Log(TLogType.Debug, "PluginTemplateNode is being deleted");
            }
            // Stays 0 when called from the finalizer (disposing is false), so finalization never
            // touches the pins or the USB device.
            double enable = 0;
            if (disposing && !this.FDisposed && this.FEnable != null)
            {
                this.FEnable.GetValue(0, out enable);
            }
            // MyUsbDevice is static, so this also closes the device for every other enabled
            // instance. Their Evaluate then sees null and skips polling until their own Enable
            // changes to 1 again.
            if (enable == 1 && MyUsbDevice != null && MyUsbDevice.IsOpen)
            {
                IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                if (!ReferenceEquals(wholeUsbDevice, null))
                {
                    // Releases the interface 0 that Evaluate claims when it opens a whole device.
                    wholeUsbDevice.ReleaseInterface(0);
                }
                MyUsbDevice.Close();
                MyUsbDevice = null;
            }
            this.FDisposed = true;
        }
        
        /// <summary>
        /// Dispose(false) only marks the node disposed and, if a host is set, logs.
        /// </summary>
        ~VTCPluginNode()
        {
            Dispose(false);
        }
        #endregion
        #endregion constructor/destructor

        #region node name and infos
        //provide node infos
		private static IPluginInfo FPluginInfo;
		/// <summary>
		/// Built on first access and cached in the static FPluginInfo, so every later read returns
		/// the same object.
		/// </summary>
		public static IPluginInfo PluginInfo
		{
			get
			{
			    if (FPluginInfo == null)
			    {
					//fill out nodes info
					//see: http://www.vvvv.org/tiki-index.php?page=vvvv+naming+conventions
					FPluginInfo = new PluginInfo();
					FPluginInfo.Name = "VTC";
					FPluginInfo.Category = "Devices";
					FPluginInfo.Version = "";
					FPluginInfo.Author = "Sample Studio";
					FPluginInfo.Help = "Connects the Steel Battalion Vertical Tank Controller (TM) to vvvv.";
					FPluginInfo.Bugs = "";
					FPluginInfo.Credits = "";
					FPluginInfo.Warnings = "";
					FPluginInfo.Tags = "Input";
					
					//leave below as is
					System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
    				// Frame 0 of a new StackTrace is this getter, so its declaring type is
    				// VTCPluginNode and Namespace and Class are filled from it rather than typed
    				// in.
    				System.Diagnostics.StackFrame sf = st.GetFrame(0);
    				System.Reflection.MethodBase method = sf.GetMethod();
    				FPluginInfo.Namespace = method.DeclaringType.Namespace;
    				FPluginInfo.Class = method.DeclaringType.Name;
			    }
			    return FPluginInfo;
			}
		}
		#endregion
		#region pin field and automatic evaluation
        //automatic evaluation is needed, leave as is
		public bool AutoEvaluate
		{
            //return true if the plugin needs to evaluate every frame no matter if any of the inputs has changed
			get {return true;}
		}

		//methods
		public void SetPluginHost(IPluginHost Host)
		{
			// Stores the host, then creates every pin; Evaluate dereferences these pin fields.
			// Light inputs use SetSubType(min, max, step, default, bang, toggle, integer) to
			// declare 0 to 1 with step 0.01 and default 0.
			this.FHost = Host;
			
			#region inputs
			
			#region main
			this.FHost.CreateValueInput("Gear Light Input", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FGearLightInput);
			this.FGearLightInput.SetSubType(0, 1, 0.01, 0, false, false, false);
			
            this.FHost.CreateValueInput("Communication Light Input", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FCommunicationLightInput);
            this.FCommunicationLightInput.SetSubType(0, 1, 0.01, 0, false, false, false);

            this.FHost.CreateValueInput("Function Light Input", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FFunctionLightInput);
            this.FFunctionLightInput.SetSubType(0, 1, 0.01, 0, false, false, false);

            this.FHost.CreateValueInput("Weapon Light Input", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FWeaponLightInput);
            this.FWeaponLightInput.SetSubType(0, 1, 0.01, 0, false, false, false);

            this.FHost.CreateValueInput("Monitor Light Input", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FMonitorLightInput);
            this.FMonitorLightInput.SetSubType(0, 1, 0.01, 0, false, false, false);

            this.FHost.CreateValueInput("Main Light Input", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FMainLightInput);
            this.FMainLightInput.SetSubType(0, 1, 0.01, 0, false, false, false);

			// Enable is an integer pin from 0 to 1 with default 1. Only its slice 0 is read, here
			// and in Dispose.
			this.FHost.CreateValueInput("Enable", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FEnable);
			this.FEnable.SetSubType(0, 1, 1, 1, false, false, true);

			#endregion main
			#endregion inputs
			
			#region outputs
			
			// Button outputs are integer pins from 0 to 1. Evaluate fixes their slice counts every
			// frame.
			this.FHost.CreateValueOutput("Toggle Switches Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FToggleSwitchesOutput);
			this.FToggleSwitchesOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Communication Buttons Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FCommunicationButtonsOutput);
            this.FCommunicationButtonsOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Function Buttons Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FFunctionButtonsOutput);
            this.FFunctionButtonsOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Weapon Control Buttons Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FWeaponControlButtonsOutput);
            this.FWeaponControlButtonsOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Monitor Buttons Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FMonitorButtonsOutput);
            this.FMonitorButtonsOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Main Buttons Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FMainButtonsOutput);
            this.FMainButtonsOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Aiming Lever Buttons Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FAimingLeverButtonsOutput);
            this.FAimingLeverButtonsOutput.SetSubType(0, 1, 1, 0, false, false, true);            

            this.FHost.CreateValueOutput("Rotation Lever Button Output", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FRotationLeverButtonOutput);
            this.FRotationLeverButtonOutput.SetSubType(0, 1, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Gear Output", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FGearOutput);
            // Gear is an integer pin from 0 to 8. Evaluate writes 1 to 6 for raw values under 6,
            // and the raw value minus 254 otherwise.
            this.FGearOutput.SetSubType(0, 8, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Sight Output X", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FSightOutputX);
            // Axis outputs are non-integer pins spanning -1 to 1, matching vtcAxisToDouble and the
            // lever scaling in Evaluate.
            this.FSightOutputX.SetSubType(-1, 1, 1, 0, false, false, false);

            this.FHost.CreateValueOutput("Sight Output Y", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FSightOutputY);
            this.FSightOutputY.SetSubType(-1, 1, 1, 0, false, false, false);           

            this.FHost.CreateValueOutput("Rotation Lever Output", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FRotationLeverOutput);
            this.FRotationLeverOutput.SetSubType(-1, 1, 1, 0, false, false, false);

            this.FHost.CreateValueOutput("Aiming Lever Output X", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FAimingLeverOutputX);
            this.FAimingLeverOutputX.SetSubType(-1, 1, 1, 0, false, false, false);

            this.FHost.CreateValueOutput("Aiming Lever Output Y", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FAimingLeverOutputY);
            this.FAimingLeverOutputY.SetSubType(-1, 1, 1, 0, false, false, false);
		
		    this.FHost.CreateValueOutput("Tuner Dial Output", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FTunerDialOutput);
            // Raw dial position as an integer from 0 to 255. Evaluate writes it only when it
            // differs from the previous full read.
            this.FTunerDialOutput.SetSubType(0, 255, 1, 0, false, false, true);

            this.FHost.CreateValueOutput("Tuner Dial Inc", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FTunerDialOutputInc);
            // Inc and Dec are bang pins (fifth SetSubType argument true). Each is set to 1 only in
            // the frame where a step in its direction is seen.
            this.FTunerDialOutputInc.SetSubType(0, 1, 1, 0, true, false, false);

            this.FHost.CreateValueOutput("Tuner Dial Dec", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FTunerDialOutputDec);
            this.FTunerDialOutputDec.SetSubType(0, 1, 1, 0, true, false, false);

            this.FHost.CreateValueOutput("Pedals Output", 1, null, TSliceMode.Single, TPinVisibility.True, out this.FPedalsOutput);
            this.FPedalsOutput.SetSubType(-1, 1, 1, 0, false, false, false);

            this.FHost.CreateValueOutput("Device Connected", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out this.FDeviceConnected);
            // Toggle pin. Evaluate sets it to 1 after a successful open and to 0 when no device is
            // found; otherwise it keeps its value.
            this.FDeviceConnected.SetSubType(0, 1, 1, 0, false, true, true);
			#endregion outputs
            #region string I/O
            this.FHost.CreateStringOutput("Status", TSliceMode.Single, TPinVisibility.True,out this.FStatusOutput);
            #endregion string I/O
		}
		
		public void Configurate(IPluginConfig Input)
		{
			//nothing to configure in this plugin
			//only used in conjunction with UserControls
		}
		#endregion

		#region variables & inits
		#region plugin internals
		/// <summary>
		/// Set by SetPluginHost. Dispose checks it for null before logging.
		/// </summary>
		private IPluginHost FHost;
		/// <summary>
		/// Set at the end of Dispose(bool), so later calls neither log nor read Enable again.
		/// </summary>
		private bool FDisposed = false;
		#endregion
		#region plugin pins
		#region light inputs
        /// <summary>
        /// Evaluate reads these slices: Gear 0 to 8, Communication 0 to 4, Function 0 to 8, Weapon
        /// 0 to 5, Monitor 0 to 5 and Main 0 to 3.
        /// </summary>
        private IValueIn FGearLightInput;
        private IValueIn FCommunicationLightInput;
        private IValueIn FFunctionLightInput;
        private IValueIn FWeaponLightInput;
        private IValueIn FMonitorLightInput;
        private IValueIn FMainLightInput;
		#endregion light inputs
		#region enable input
        private IValueIn FEnable;
		#endregion enable input
        #region button outputs
        private IValueOut FToggleSwitchesOutput;
        private IValueOut FCommunicationButtonsOutput;
        private IValueOut FFunctionButtonsOutput;
        private IValueOut FWeaponControlButtonsOutput;
        private IValueOut FMonitorButtonsOutput;
        private IValueOut FMainButtonsOutput;
		#endregion button outputs

        #region gear/dial outputs
        private IValueOut FGearOutput;
        private IValueOut FSightOutputX;
        private IValueOut FSightOutputY;
        private IValueOut FRotationLeverOutput;
        private IValueOut FRotationLeverButtonOutput;
        private IValueOut FAimingLeverOutputX;
        private IValueOut FAimingLeverOutputY;
        private IValueOut FAimingLeverButtonsOutput;
		#endregion gear/dial outputs
		#region tuner dial outputs
        private IValueOut FTunerDialOutput;
        private IValueOut FTunerDialOutputInc;
        private IValueOut FTunerDialOutputDec;
        /// <summary>
        /// Dial value from the previous full read, starting at 0 for each instance. So a first
        /// reading of 15 counts as a decrement, and a first reading of 0 reports nothing and leaves
        /// Tuner Dial Output unwritten.
        /// </summary>
        private ushort tunerDialLastFrameValue;
        #endregion tuner dial outputs
        #region pedal outputs
        private IValueOut FPedalsOutput;
        #endregion pedal outputs
        #region device connected output
        private IValueOut FDeviceConnected;
        #endregion device connected output
        #region status string output
        private IStringOut FStatusOutput;
        #endregion status string output
        #endregion plugin pins
		#endregion variables & inits

		//Evaluate: gets called once each frame
		#region evaluate

        public void Evaluate(int SpreadMax)
        {
            // Filled by RawDataToObject from readData, only after a full read.
            vtcInDataRaw outData;
            // New buffers are built each frame. Bytes 0 and 1 of writeData are never assigned, so
            // they are always sent as 0; every byte from 2 to 21 is set below.
            byte[] writeData = new byte[22];
            byte[] readData = new byte[26];
            int bytesWritten;
            int bytesRead;
            
            double enable = 0;
            
            // Slice counts are set every frame before the Enable check, so these pins keep fixed
            // sizes even while disabled or after a short read.
            FToggleSwitchesOutput.SliceCount = 5;
            FCommunicationButtonsOutput.SliceCount = 5;
            FFunctionButtonsOutput.SliceCount = 9;
            FWeaponControlButtonsOutput.SliceCount = 6;
            FMonitorButtonsOutput.SliceCount = 6;
            FMainButtonsOutput.SliceCount = 4;
            FAimingLeverButtonsOutput.SliceCount = 3;
            FPedalsOutput.SliceCount = 3;
            FEnable.GetValue(0, out enable);
            // Opening and closing happen only in the frame where Enable changes. A steady 1 just
            // keeps polling, and a steady 0 does nothing.
            if (FEnable.PinIsChanged)
            {
                if (enable == 1)
                {
                   
                    // MyUsbDevice is static, so every instance of this node shares one handle, and
                    // an open one is reused. Disabling any instance closes it for all of them.
                    MyUsbDevice = MyUsbDevice ?? UsbDevice.OpenUsbDevice(MyUsbFinder);
                    if (MyUsbDevice == null)
                    {
                        
                        // With no matching device, Device Connected goes to 0 and the exception
                        // leaves Evaluate before any endpoint is opened. The device stays null, so
                        // later frames skip polling.
                        FDeviceConnected.SetValue(0, 0);
                        throw new Exception("Device Not Found.");
                    }
                    FDeviceConnected.SetValue(0, 1);

                    // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                    // it exposes an IUsbDevice interface. If not (WinUSB) the 
                    // 'wholeUsbDevice' variable will be null indicating this is 
                    // an interface of a device; it does not require or support 

                    // configuration and interface selection.
                    IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                    if (!ReferenceEquals(wholeUsbDevice, null))
                    {
                        // This is a "whole" USB device. Before it can be used, 
                        // the desired configuration and interface must be selected.

                        // Select config #1
                        wholeUsbDevice.SetConfiguration(1);

                        // Claim interface #0.
                        wholeUsbDevice.ClaimInterface(0);
                    }
                    // Reports are read from endpoint 2 and written to endpoint 1. These open on
                    // every change to 1, even when another instance has already opened the shared
                    // device.
                    reader = MyUsbDevice.OpenEndpointReader(ReadEndpointID.Ep02);
                    writer = MyUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
               }
               else
               {
                  if (MyUsbDevice != null)
                  {
                       if (MyUsbDevice.IsOpen)
                       {
                           IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                           if (!ReferenceEquals(wholeUsbDevice, null))
                           {
                                wholeUsbDevice.ReleaseInterface(0);
                           }
                           MyUsbDevice.Close();
                       }
                       // Cleared even when the handle was already closed. Polling stops at once,
                       // and the next change to 1 opens the device anew.
                       MyUsbDevice = null;

                    
                    }
                }
            }

            // Enable is read every frame, so polling continues for as long as it stays at 1 and the
            // device is open.
            if (enable == 1 && MyUsbDevice != null)
            {
                double lightVal = 0;
                double lightVal2 = 0;
                #region USB Writer
                // Gear slice 0 goes alone into the high nibble of byte 17, with 0 in its low
                // nibble.
                FGearLightInput.GetValue(0, out lightVal);
                writeData[17] = vtcLightNibbleToByte(0.0, lightVal);
                // Slices 1+2, 3+4, 5+6 and 7+8 fill bytes 18 to 21, with the odd slice in the low
                // nibble.
                for (int i = 1; i < 8; i += 2)
                {
                    FGearLightInput.GetValue(i + 0, out lightVal);
                    FGearLightInput.GetValue(i + 1, out lightVal2);
                    // Integer division maps i to a byte: i = 7 gives 7 / 2 + 18 = 21, filled from
                    // slices 7 and 8.
                    writeData[i / 2 + 18] = vtcLightNibbleToByte(lightVal, lightVal2);
                }
                // Byte 14 mixes two pins: Weapon slice 5 in the low nibble and Communication slice
                // 0 in the high nibble.
                FWeaponLightInput.GetValue(5, out lightVal);
                FCommunicationLightInput.GetValue(0, out lightVal2);
                writeData[14] = vtcLightNibbleToByte(lightVal, lightVal2);
                for (int i = 1; i < 5; i += 2)
                {
                    FCommunicationLightInput.GetValue(i + 0, out lightVal);
                    FCommunicationLightInput.GetValue(i + 1, out lightVal2);
                    // i = 1 and i = 3 give bytes 15 and 16, filled from Communication slices 1 to
                    // 4.
                    writeData[i / 2 + 15] = vtcLightNibbleToByte(lightVal, lightVal2);
                }
                for (int i = 0; i < 4; i += 2)
                {
                    FMainLightInput.GetValue(i + 0, out lightVal);
                    FMainLightInput.GetValue(i + 1, out lightVal2);
                    // i = 0 and i = 2 give bytes 2 and 3, filled from Main slices 0 to 3.
                    writeData[i / 2 + 2] = vtcLightNibbleToByte(lightVal, lightVal2);
                }
                // The remaining bytes pair slices in a fixed, non-sequential order. Function
                // slices spread over bytes 7, 8, 10, 11 and 12, Weapon over 8, 9 and 13, and
                // Monitor over 4 to 6. In each pair the first value read goes in the low nibble.
                FFunctionLightInput.GetValue(2, out lightVal);
                FFunctionLightInput.GetValue(5, out lightVal2);
                writeData[7] = vtcLightNibbleToByte(lightVal, lightVal2);
                FFunctionLightInput.GetValue(8, out lightVal);
                FWeaponLightInput.GetValue(0, out lightVal2);
                writeData[8] = vtcLightNibbleToByte(lightVal, lightVal2);
                FFunctionLightInput.GetValue(1, out lightVal);
                FFunctionLightInput.GetValue(4, out lightVal2);
                writeData[10] = vtcLightNibbleToByte(lightVal, lightVal2);
                FFunctionLightInput.GetValue(7, out lightVal);
                FFunctionLightInput.GetValue(0, out lightVal2);
                writeData[11] = vtcLightNibbleToByte(lightVal, lightVal2);
                FFunctionLightInput.GetValue(3, out lightVal);
                FFunctionLightInput.GetValue(6, out lightVal2);
                writeData[12] = vtcLightNibbleToByte(lightVal, lightVal2);
                FWeaponLightInput.GetValue(1, out lightVal);
                FWeaponLightInput.GetValue(2, out lightVal2);
                writeData[9] = vtcLightNibbleToByte(lightVal, lightVal2);
                FWeaponLightInput.GetValue(3, out lightVal);
                FWeaponLightInput.GetValue(4, out lightVal2);
                writeData[13] = vtcLightNibbleToByte(lightVal, lightVal2);
                FMonitorLightInput.GetValue(0, out lightVal);
                FMonitorLightInput.GetValue(1, out lightVal2);
                writeData[4] = vtcLightNibbleToByte(lightVal, lightVal2);
                FMonitorLightInput.GetValue(2, out lightVal);
                FMonitorLightInput.GetValue(3, out lightVal2);
                writeData[5] = vtcLightNibbleToByte(lightVal, lightVal2);
                FMonitorLightInput.GetValue(4, out lightVal);
                FMonitorLightInput.GetValue(5, out lightVal2);
                writeData[6] = vtcLightNibbleToByte(lightVal, lightVal2);
                #endregion USB Writer
                // The write comes before the read, so the lights are sent in every enabled frame
                // even when the read then comes back short. Each transfer waits up to 100 ms.
                writer.Write(writeData, 100, out bytesWritten);
                // A short or failed read decodes nothing, so the pins keep their last values.
                reader.Read(readData, 100, out bytesRead);
                if (bytesRead < readData.Length)
                {
                    return;
                }
                // The 26 bytes are laid over vtcInDataRaw, and every output below reads fields of
                // this copy.
                outData = (vtcInDataRaw)RawDataToObject(ref readData, typeof(vtcInDataRaw));

                #region outData assignments
                //digital byte 5
                FToggleSwitchesOutput.SetValue(0, vtcButtonDecode(outData.digital_button5, 4));
                // Masks 4 to 64 of digital_button5 give the five toggle switches. Bits 1 and 2 of
                // the same byte go to Communication slice 4 and the rotation lever button.
                FToggleSwitchesOutput.SetValue(1, vtcButtonDecode(outData.digital_button5, 8));
                FToggleSwitchesOutput.SetValue(2, vtcButtonDecode(outData.digital_button5, 16));
                FToggleSwitchesOutput.SetValue(3, vtcButtonDecode(outData.digital_button5, 32));
                FToggleSwitchesOutput.SetValue(4, vtcButtonDecode(outData.digital_button5, 64));
                //digital byte 4
                FCommunicationButtonsOutput.SetValue(0, vtcButtonDecode(outData.digital_button4, 16));
                FCommunicationButtonsOutput.SetValue(1, vtcButtonDecode(outData.digital_button4, 32));
                FCommunicationButtonsOutput.SetValue(2, vtcButtonDecode(outData.digital_button4, 64));
                FCommunicationButtonsOutput.SetValue(3, vtcButtonDecode(outData.digital_button4, 128));
                FCommunicationButtonsOutput.SetValue(4, vtcButtonDecode(outData.digital_button5, 1));
                //digital byte 3
                FFunctionButtonsOutput.SetValue(0, vtcButtonDecode(outData.digital_button3, 64));
                FFunctionButtonsOutput.SetValue(1, vtcButtonDecode(outData.digital_button3, 8));
                FFunctionButtonsOutput.SetValue(2, vtcButtonDecode(outData.digital_button2, 32));
                FFunctionButtonsOutput.SetValue(3, vtcButtonDecode(outData.digital_button3, 128));
                FFunctionButtonsOutput.SetValue(4, vtcButtonDecode(outData.digital_button3, 16));
                FFunctionButtonsOutput.SetValue(5, vtcButtonDecode(outData.digital_button2, 64));
                FFunctionButtonsOutput.SetValue(6, vtcButtonDecode(outData.digital_button4, 1));
                FFunctionButtonsOutput.SetValue(7, vtcButtonDecode(outData.digital_button3, 32));
                FFunctionButtonsOutput.SetValue(8, vtcButtonDecode(outData.digital_button2, 128));
                FWeaponControlButtonsOutput.SetValue(0, vtcButtonDecode(outData.digital_button3, 1));
                FWeaponControlButtonsOutput.SetValue(1, vtcButtonDecode(outData.digital_button3, 2));
                FWeaponControlButtonsOutput.SetValue(2, vtcButtonDecode(outData.digital_button3, 4));
                FWeaponControlButtonsOutput.SetValue(3, vtcButtonDecode(outData.digital_button4, 2));
                FWeaponControlButtonsOutput.SetValue(4, vtcButtonDecode(outData.digital_button4, 4));
                FWeaponControlButtonsOutput.SetValue(5, vtcButtonDecode(outData.digital_button4, 8));
                //digital byte 2
                FMonitorButtonsOutput.SetValue(0, vtcButtonDecode(outData.digital_button1, 128));
                FMonitorButtonsOutput.SetValue(1, vtcButtonDecode(outData.digital_button2, 1));
                FMonitorButtonsOutput.SetValue(2, vtcButtonDecode(outData.digital_button2, 2));
                FMonitorButtonsOutput.SetValue(3, vtcButtonDecode(outData.digital_button2, 4));
                FMonitorButtonsOutput.SetValue(4, vtcButtonDecode(outData.digital_button2, 8));
                FMonitorButtonsOutput.SetValue(5, vtcButtonDecode(outData.digital_button2, 16));
                //digital byte 1
                FMainButtonsOutput.SetValue(0, vtcButtonDecode(outData.digital_button1, 8));
                FMainButtonsOutput.SetValue(1, vtcButtonDecode(outData.digital_button1, 16));
                FMainButtonsOutput.SetValue(2, vtcButtonDecode(outData.digital_button1, 32));
                FMainButtonsOutput.SetValue(3, vtcButtonDecode(outData.digital_button1, 64));
                // Aiming lever buttons take the low three bits of digital_button1 in the order 4,
                // 1, 2, while the Main buttons above take bits 8 to 64.
                FAimingLeverButtonsOutput.SetValue(0, vtcButtonDecode(outData.digital_button1, 4));
                FAimingLeverButtonsOutput.SetValue(1, vtcButtonDecode(outData.digital_button1, 1));
                FAimingLeverButtonsOutput.SetValue(2, vtcButtonDecode(outData.digital_button1, 2));
                //digital byte 5
                FRotationLeverButtonOutput.SetValue(0, vtcButtonDecode(outData.digital_button5, 2));
                //gear
                if (outData.gear_shift < 6)
                {
                    // Raw gear values 0 to 5 become 1 to 6.
                    FGearOutput.SetValue(0, outData.gear_shift + 1);
                }
                else
                {
                    // Other raw values are shifted down by 254, so 254 becomes 0 and 255 becomes
                    // 1.
                    FGearOutput.SetValue(0, Convert.ToUInt16(outData.gear_shift - 254));
                }
                //sight
                FSightOutputX.SetValue(0, vtcAxisToDouble(outData.sight_change_x, true));
                FSightOutputY.SetValue(0, vtcAxisToDouble(outData.sight_change_y, false));
                FRotationLeverOutput.SetValue(0, vtcAxisToDouble(outData.rotation_lever, true));
                // Aiming lever bytes are unsigned with the center at 127: 0 gives -1, 127 gives 0,
                // 254 gives 1 and 255 about 1.008. Y is negated, so low raw Y values give positive
                // output.
                FAimingLeverOutputX.SetValue(0, (Convert.ToDouble(outData.aiming_lever_x) / 127) - 1);
                FAimingLeverOutputY.SetValue(0, ((Convert.ToDouble(outData.aiming_lever_y) / 127) - 1) * -1);
                //tuner dial
                ushort dialData = outData.tuner_dial;
                ushort dialIncReport = 0;
                ushort dialDecReport = 0;
                // The dial output and both reports change only when the dial value differs from
                // the last full read; otherwise both reports stay 0.
                if (dialData != tunerDialLastFrameValue)
                {
                    FTunerDialOutput.SetValue(0, dialData);
                    // 0 and 15 are treated as neighbours: 15 to 0 is an increment and 0 to 15 a
                    // decrement. Any other jump onto 0 is a decrement and onto 15 an increment, so
                    // 7 to 0 decrements and 7 to 15 increments. Between other values the sign of
                    // the difference decides, so 3 to 4 increments.
                    switch (dialData)
                    {
                        case 0:
                            if (tunerDialLastFrameValue == 15)
                            {
                                dialIncReport = 1;
                            }
                            else
                            {
                                dialDecReport = 1;
                            }
                            break;
                        case 15:
                            if (tunerDialLastFrameValue == 0)
                            {
                                dialDecReport = 1;
                            }
                            else
                            {
                                dialIncReport = 1;
                            }
                            break;
                        default:
                            if (tunerDialLastFrameValue < dialData)
                                dialIncReport = 1;
                            if (tunerDialLastFrameValue > dialData)
                                dialDecReport = 1;
                            break;
                    }
                }
                // These are written every enabled frame that reads a full report, so each report
                // lasts exactly one such frame before falling back to 0.
                FTunerDialOutputInc.SetValue(0, dialIncReport);
                FTunerDialOutputDec.SetValue(0, dialDecReport);
                // Saved after the reports so the next full read compares against this frame's
                // value.
                tunerDialLastFrameValue = dialData;
                //pedals
                FPedalsOutput.SetValue(0, Convert.ToDouble(outData.foot_pedal_left) / 0xFF);
                FPedalsOutput.SetValue(1, Convert.ToDouble(outData.foot_pedal_center) / 0xFF);
                FPedalsOutput.SetValue(2, Convert.ToDouble(outData.foot_pedal_right) / 0xFF);
                #endregion outData assignments
            }
        }
        #endregion evaluate
    }
}
