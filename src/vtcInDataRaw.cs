/*
 * Describes a fixed byte layout for one raw input record, so that interop marshalling can copy a
 * byte buffer straight into named fields. Every field is pinned by FieldOffset to one byte
 * position and marshalled as an unsigned 8-bit value, so each reads 0 to 255 and needs no
 * byte-order handling. The highest offset is 25, so the mapped record spans 26 bytes. Reserved
 * fields occupy the bytes between the named controls.
 */
using System.Runtime.InteropServices;

using VVVV.PluginInterfaces.V1;

using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace VVVV.Nodes {
	/// <summary>
	/// With explicit layout, field order in the source has no effect: only the FieldOffset values
	/// decide which byte each member reads. Moving or adding a field therefore means setting its
	/// offset by hand.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
	public class vtcInDataRaw {
		/// <summary>
		/// Offsets 0 and 1 come before the control bytes. The length field simply holds whatever
		/// byte 1 carries, and nothing here checks it against the buffer size.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(0), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved1;
		[System.Runtime.InteropServices.FieldOffset(1), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte length;
		[System.Runtime.InteropServices.FieldOffset(2), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte digital_button1;
		[System.Runtime.InteropServices.FieldOffset(3), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte digital_button2;
		[System.Runtime.InteropServices.FieldOffset(4), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte digital_button3;
		
		[System.Runtime.InteropServices.FieldOffset(5), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte digital_button4;
		[System.Runtime.InteropServices.FieldOffset(6), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte digital_button5;
		[System.Runtime.InteropServices.FieldOffset(7), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved2;
		
		/// <summary>
		/// Byte 8 has no field, so its value is not copied into any member. From here, control
		/// bytes alternate with reserved bytes, for example aiming_lever_x at 9, reserved4 at 10
		/// and aiming_lever_y at 11.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(9), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte aiming_lever_x;
		[System.Runtime.InteropServices.FieldOffset(10), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved4;
		
		[System.Runtime.InteropServices.FieldOffset(11), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte aiming_lever_y;
		[System.Runtime.InteropServices.FieldOffset(12), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved5;
		
		[System.Runtime.InteropServices.FieldOffset(13), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte rotation_lever;
		[System.Runtime.InteropServices.FieldOffset(14), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved6;
		
		[System.Runtime.InteropServices.FieldOffset(15), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte sight_change_x;
		[System.Runtime.InteropServices.FieldOffset(16), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved7;
		
		[System.Runtime.InteropServices.FieldOffset(17), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte sight_change_y;
		[System.Runtime.InteropServices.FieldOffset(18), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved8;		
		
		[System.Runtime.InteropServices.FieldOffset(19), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte foot_pedal_left;
		[System.Runtime.InteropServices.FieldOffset(20), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved9;
		
		[System.Runtime.InteropServices.FieldOffset(21), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte foot_pedal_center;
		[System.Runtime.InteropServices.FieldOffset(22), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte reserved10;
		
		[System.Runtime.InteropServices.FieldOffset(23), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte foot_pedal_right;
		/// <summary>
		/// tuner_dial sits directly after foot_pedal_right at offset 24, with no reserved byte
		/// between them, so the alternating pattern above stops here.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(24), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte tuner_dial;
		
		/// <summary>
		/// gear_shift at offset 25 is the last mapped byte, which sets the record length at 26
		/// bytes. A source buffer shorter than that would not reach it.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(25), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public byte gear_shift;	
	}
}
