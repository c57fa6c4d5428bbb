/*
 * Drives a real VTCPluginNode through the example Host, frame by frame, against a
 * StandInController. The controller is on the bus only after a test calls Plug. Each test sets
 * input slices or report bytes, runs Frame, and reads outputs as their printed slice lists. It
 * also reads what the controller received and its open and claim state.
 */
using System;
using System.IO;
using LibUsbDotNet;
using VTCExample;
using VVVV.Nodes;
using VVVV.PluginInterfaces.V1;
using Xunit;

// One class, so one collection: the node's USB device and the stand-in's bus are static.
public class NodeTests : IDisposable
{
    /// <summary>
    /// Collects every host Log line. The Dispose test compares its whole text.
    /// </summary>
    private readonly StringWriter FLog = new StringWriter();
    private readonly Host FHost;
    private readonly VTCPluginNode FNode = new VTCPluginNode();
    /// <summary>
    /// These are the ids under which the node finds the device when the tests plug it in.
    /// </summary>
    private readonly StandInController FController = new StandInController(0x0A7B, 0xD000);

    /// <summary>
    /// xUnit builds a fresh instance per test, so every test starts with new pins, whose
    /// PinIsChanged is true.
    /// </summary>
    public NodeTests()
    {
        this.FHost = new Host(this.FLog);
        this.FNode.SetPluginHost(this.FHost);
    }

    /// <summary>
    /// Unplugging keeps the static bus from handing this test's controller to the next test.
    /// Removing an unplugged device from the list does nothing.
    /// </summary>
    public void Dispose()
    {
        this.FNode.Dispose();
        this.FController.Unplug();
    }

    /// <summary>
    /// Gives the pin's slices joined by ", ", so a number shows at most three decimals.
    /// </summary>
    private string Output(string name)
    {
        return this.FHost.Outputs[name].ToString();
    }

    /// <summary>
    /// Each frame starts from 26 zero bytes and sets only the listed offsets. For example,
    /// Frame((24, 3)) moves just the tuner dial byte.
    /// </summary>
    private void Frame(params (int Offset, byte Value)[] report)
    {
        this.FController.Report = new byte[26];
        foreach ((int Offset, byte Value) b in report)
        {
            this.FController.Report[b.Offset] = b.Value;
        }
        this.FHost.Evaluate(this.FNode);
    }

    [Fact]
    public void ListedAndCreated()
    {
        IPluginInfo info = VTCPluginNode.PluginInfo;
        Assert.Equal("VTC (Devices) VVVV.Nodes.VTCPluginNode", info.Name + " (" + info.Category + ") " + info.Namespace + "." + info.Class);
        // Pins are compared in the order the node created them.
        Assert.Equal(new[] { "Gear Light Input", "Communication Light Input", "Function Light Input", "Weapon Light Input", "Monitor Light Input", "Main Light Input", "Enable" }, this.FHost.Inputs.Keys);
        Assert.Equal("1", this.FHost.Inputs["Enable"].ToString());
        Assert.Equal(new[]
        {
            "Toggle Switches Output", "Communication Buttons Output", "Function Buttons Output", "Weapon Control Buttons Output",
            "Monitor Buttons Output", "Main Buttons Output", "Aiming Lever Buttons Output", "Rotation Lever Button Output",
            "Gear Output", "Sight Output X", "Sight Output Y", "Rotation Lever Output", "Aiming Lever Output X",
            "Aiming Lever Output Y", "Tuner Dial Output", "Tuner Dial Inc", "Tuner Dial Dec", "Pedals Output",
            "Device Connected", "Status"
        }, this.FHost.Outputs.Keys);
    }

    [Fact]
    public void ConnectsOnTheFrameEnableTurnsOne()
    {
        // Enable starts at 1 and is marked changed, so the first frame looks for the device. It
        // throws because nothing is plugged in.
        Exception e = Assert.Throws<Exception>(() => this.Frame());
        Assert.Equal("Device Not Found.", e.Message);
        Assert.Equal("0", this.Output("Device Connected"));
        // Enable is now unchanged, so this frame does not look for the device again and does not
        // throw.
        this.Frame();

        this.FController.Plug();
        // The same value 1 still marks the pin changed, and that change is what makes the next
        // frame connect.
        this.FHost.Inputs["Enable"].SetSlices(1);
        this.Frame();
        Assert.True(this.FController.IsOpen);
        Assert.Equal(1, this.FController.Configuration);
        Assert.True(this.FController.InterfaceClaimed);
        Assert.Equal("1", this.Output("Device Connected"));
    }

    [Fact]
    public void SendsTheLights()
    {
        this.FController.Plug();
        this.FHost.Inputs["Main Light Input"].SetSlices(1, 0.5, 0, 0.2);
        this.FHost.Inputs["Gear Light Input"].SetSlices(1, 0, 0, 0, 0, 0, 0, 0, 0);
        this.FHost.Inputs["Weapon Light Input"].SetSlices(0, 0, 0, 0, 0, 1);
        this.FHost.Inputs["Communication Light Input"].SetSlices(0.5, 0, 0, 0, 0);
        this.Frame();
        // Main Light slices 1 and 0.5 pack to 0x8F, and 0 and 0.2 (scaled to 3) pack to 0x30, as
        // vtcLightNibbleToByte does.
        Assert.Equal("00008F30" + "00000000000000000000" + "8F0000F000000000", Convert.ToHexString(this.FController.Received));
    }

    [Fact]
    public void DecodesTheControls()
    {
        this.FController.Plug();
        this.Frame((2, 0x89), (3, 0x21), (4, 0x41), (5, 0x10), (6, 0x05), (9, 254), (13, 0x40),
            (15, 0x81), (17, 0x40), (19, 255), (23, 128), (24, 3), (25, 254));
        Assert.Equal("1, 0, 0, 0, 0", this.Output("Toggle Switches Output"));
        Assert.Equal("1, 0, 0, 0, 1", this.Output("Communication Buttons Output"));
        Assert.Equal("1, 0, 1, 0, 0, 0, 0, 0, 0", this.Output("Function Buttons Output"));
        Assert.Equal("1, 0, 0, 0, 0, 0", this.Output("Weapon Control Buttons Output"));
        Assert.Equal("1, 1, 0, 0, 0, 0", this.Output("Monitor Buttons Output"));
        Assert.Equal("1, 0, 0, 0", this.Output("Main Buttons Output"));
        Assert.Equal("0, 1, 0", this.Output("Aiming Lever Buttons Output"));
        Assert.Equal("0", this.Output("Gear Output"));
        // Sight X decodes inverted: 0x81 is -127, giving -1. Sight Y decodes without inversion:
        // 0x40 gives -64/127, about -0.504.
        Assert.Equal("-1", this.Output("Sight Output X"));
        Assert.Equal("-0.504", this.Output("Sight Output Y"));
        // The rotation lever is inverted: 0x40 gives 64/127, about 0.504.
        Assert.Equal("0.504", this.Output("Rotation Lever Output"));
        Assert.Equal("1", this.Output("Aiming Lever Output X"));
        Assert.Equal("1", this.Output("Aiming Lever Output Y"));
        // Pedal bytes 255, 0 and 128 come out divided by 255, giving 1, 0 and about 0.502.
        Assert.Equal("1, 0, 0.502", this.Output("Pedals Output"));

        this.Frame((25, 2));
        Assert.Equal("3", this.Output("Gear Output"));
    }

    [Fact]
    public void TunerDialPulsesIncAndDecForOneFrame()
    {
        this.FController.Plug();
        byte[] dial = { 14, 15, 0, 15, 15, 14 };
        // From the second frame on, 14 to 15 and the wrap from 15 to 0 pulse Inc. 0 to 15 and 15
        // to 14 pulse Dec. An unchanged 15 pulses neither, so each pulse lasts one frame.
        string[] incDec = { "1 0", "1 0", "1 0", "0 1", "0 0", "0 1" };
        for (int i = 0; i < dial.Length; i++)
        {
            this.Frame((24, dial[i]));
            Assert.Equal(dial[i].ToString(), this.Output("Tuner Dial Output"));
            Assert.Equal(incDec[i], this.Output("Tuner Dial Inc") + " " + this.Output("Tuner Dial Dec"));
        }
    }

    [Fact]
    public void DisconnectsOnTheFrameEnableLeavesOne()
    {
        this.FController.Plug();
        this.Frame();
        // Setting 0 marks Enable changed, so this frame releases interface 0, closes the device
        // and clears the static MyUsbDevice.
        this.FHost.Inputs["Enable"].SetSlices(0);
        this.Frame();
        Assert.False(this.FController.InterfaceClaimed);
        Assert.False(this.FController.IsOpen);
        Assert.Null(VTCPluginNode.MyUsbDevice);
    }

    [Fact]
    public void DisposeLogsOnceAndClosesTheDevice()
    {
        this.FController.Plug();
        this.Frame();
        this.FNode.Dispose();
        // A second Dispose adds no log line. The teardown Dispose runs after the assertions and is
        // not counted.
        this.FNode.Dispose();
        Assert.Equal("Debug: PluginTemplateNode is being deleted" + Environment.NewLine, this.FLog.ToString());
        Assert.False(this.FController.InterfaceClaimed);
        Assert.False(this.FController.IsOpen);
    }
}
