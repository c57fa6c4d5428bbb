/*
 * Checks the node's static and instance converters without a host or controller. One test maps a
 * 26-byte report onto vtcInDataRaw field by field. The others feed numbers through the light
 * nibble packer, its rounding and its overflow, and through the axis decoder.
 */
using System;
using VVVV.Nodes;
using Xunit;

public class ConverterTests
{
    private readonly VTCPluginNode FNode = new VTCPluginNode();

    [Fact]
    public void ReportLayoutPutsEachByteInItsField()
    {
        // Offset 8 is null, so no field is checked there. That is why 26 report bytes meet only 25
        // fields.
        string[] fields =
        {
            "reserved1", "length", "digital_button1", "digital_button2", "digital_button3",
            "digital_button4", "digital_button5", "reserved2", null, "aiming_lever_x", "reserved4",
            "aiming_lever_y", "reserved5", "rotation_lever", "reserved6", "sight_change_x", "reserved7",
            "sight_change_y", "reserved8", "foot_pedal_left", "reserved9", "foot_pedal_center",
            "reserved10", "foot_pedal_right", "tuner_dial", "gear_shift"
        };
        byte[] report = new byte[26];
        for (int i = 0; i < report.Length; i++)
        {
            // Each byte holds a different value, from 100 to 125, so a field read from the wrong
            // offset fails the comparison.
            report[i] = (byte)(100 + i);
        }

        // The report is passed by ref, as RawDataToObject takes it.
        vtcInDataRaw data = (vtcInDataRaw)VTCPluginNode.RawDataToObject(ref report, typeof(vtcInDataRaw));

        for (int i = 0; i < fields.Length; i++)
        {
            if (fields[i] != null)
            {
                Assert.Equal(report[i], typeof(vtcInDataRaw).GetField(fields[i]).GetValue(data));
            }
        }
        Assert.Equal(25, typeof(vtcInDataRaw).GetFields().Length);
    }

    [Fact]
    public void LightNibblesPutFirstLowAndOverflowThrows()
    {
        // 1.0 scales to 15 in the low nibble (0xF) and 0.5 to 8 in the high nibble, which gives
        // 0x8F. The first argument is the low nibble.
        Assert.Equal(0x8F, this.FNode.vtcLightNibbleToByte(1.0, 0.5));
        Assert.Equal(0xF0, this.FNode.vtcLightNibbleToByte(0.0, 1.0));
        // Halves round to even: 0.5 scales to 7.5 and gives 8, 0.3 scales to 4.5 and gives 4.
        Assert.Equal(8, this.FNode.doubleToNibble(0.5));
        Assert.Equal(4, this.FNode.doubleToNibble(0.3));
        // A low nibble of 16 spills into the high nibble; a high nibble of 16 overflows the byte.
        Assert.Equal(0x10, this.FNode.vtcLightNibbleToByte(16.0 / 15, 0.0));
        // 1.05 scales to about 15.75, which rounds to 16. Shifted to the high nibble that is 256,
        // too big for a byte.
        Assert.Throws<OverflowException>(() => this.FNode.vtcLightNibbleToByte(0.0, 1.05));
    }

    [Fact]
    public void AxisDecodesSignedByteWithAndWithoutInversion()
    {
        // Without inversion the signed byte is negated and divided by 127. 0x40 is 64, giving
        // -64/127, and 0x81 is -127, giving 1.
        Assert.Equal(0.0, this.FNode.vtcAxisToDouble(0x00, false));
        Assert.Equal(-64.0 / 127, this.FNode.vtcAxisToDouble(0x40, false), 12);
        Assert.Equal(1.0, this.FNode.vtcAxisToDouble(0x81, false), 12);
        // With inversion the signed byte is divided by 127 as it is. 0x80 is -128, giving
        // -128/127, just past -1.
        Assert.Equal(64.0 / 127, this.FNode.vtcAxisToDouble(0x40, true), 12);
        Assert.Equal(-128.0 / 127, this.FNode.vtcAxisToDouble(0x80, true), 12);
    }
}
