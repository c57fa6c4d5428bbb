// The example: lists and creates VTC (Devices) as vvvv does, then takes its arguments in order:
// "Pin Name=v1,v2,..." sets an input pin's slices, and 52 hex digits give the stand-in
// controller its 26-byte report and evaluate one frame. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LibUsbDotNet;
using VVVV.Nodes;
using VVVV.PluginInterfaces.V1;

namespace VTCExample
{
    public static class Program
    {
        /// <summary>
        /// Arguments run in order, so pin settings made before a report apply to that report's
        /// frame. An unknown pin or unparsable argument returns 1 and skips the rest, including
        /// Dispose.
        /// </summary>
        public static int Main(string[] args)
        {
            IPluginInfo info = VTCPluginNode.PluginInfo;
            Console.WriteLine(info.Name + " (" + info.Category + ") " + info.Namespace + "." + info.Class);
            Host host = new Host(Console.Out);
            VTCPluginNode node = new VTCPluginNode();
            // host.Inputs is filled only through the node's pin-creating calls, so the pin lookups
            // below need this step first.
            node.SetPluginHost(host);
            StandInController controller = null;
            foreach (string arg in args)
            {
                // An argument with a second '=' splits into more than two parts. It then falls
                // through to the error unless it is 52 hex digits, which it cannot be.
                string[] pinAndValues = arg.Split('=');
                if (pinAndValues.Length == 2)
                {
                    ValuePin pin;
                    if (!host.Inputs.TryGetValue(pinAndValues[0], out pin))
                    {
                        Console.WriteLine("Unknown pin: " + pinAndValues[0]);
                        return 1;
                    }
                    // For example, "Main Light Input=1,0.5" gives two slices. A value that is not
                    // an invariant-culture number throws FormatException out of Main.
                    pin.SetSlices(pinAndValues[1].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
                }
                else if (arg.Length == 52 && arg.All(Uri.IsHexDigit))
                {
                    // The controller is made and plugged in only on the first report, so its open
                    // and claim state carries across all later frames.
                    if (controller == null)
                    {
                        controller = new StandInController(0x0A7B, 0xD000);
                        controller.Plug();
                    }
                    // The 52 digits become 26 bytes. They stay the read result until the next
                    // report argument.
                    controller.Report = Convert.FromHexString(arg);
                    Frame(host, node, controller);
                }
                else
                {
                    Console.WriteLine("Neither Pin Name=v1,v2,... nor a report of 52 hex digits: " + arg);
                    return 1;
                }
            }
            // With no report at all, one frame still runs, with nothing on the bus, so the pins'
            // outputs get printed.
            if (controller == null)
            {
                Frame(host, node, null);
            }
            node.Dispose();
            return 0;
        }

        private static void Frame(Host host, VTCPluginNode node, StandInController controller)
        {
            Console.WriteLine("-- frame");
            // A throwing Evaluate, such as one that finds no device, is only printed, so the
            // outputs below still show. Host.Evaluate has already marked the inputs unchanged.
            try
            {
                host.Evaluate(node);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            foreach (KeyValuePair<string, object> output in host.Outputs)
            {
                Console.WriteLine(output.Key + ": " + output.Value);
            }
            if (controller == null)
            {
                Console.WriteLine("Controller: not plugged in");
            }
            else
            {
                // Received prints as an empty hex string until the node writes to endpoint 0x01.
                Console.WriteLine("Controller: " + (controller.IsOpen ? "open" : "closed")
                    + ", configuration " + controller.Configuration
                    + ", interface 0 " + (controller.InterfaceClaimed ? "claimed" : "not claimed")
                    + ", received " + Convert.ToHexString(controller.Received));
            }
        }
    }
}
