// Stand-in for vvvv, the host that loads the node: it makes the node's pins, logs its messages
// and evaluates it a frame at a time, as the example's Program and the tests drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VVVV.PluginInterfaces.V1;

namespace VTCExample
{
    /// <summary>
    /// A spread of doubles whose one slice starts at the SetSubType default.
    /// </summary>
    public class ValuePin : IValueIn, IValueOut
    {
        private double[] FSlices = { 0 };

        /// <summary>
        /// True on the first frame and on the frame after SetSlices.
        /// </summary>
        public bool PinIsChanged { get; internal set; } = true;

        public int SliceCount
        {
            get { return this.FSlices.Length; }
            set { Array.Resize(ref this.FSlices, value); }
        }

        public void SetSubType(double Min, double Max, double StepSize, double Default, bool IsBang, bool IsToggle, bool IsInteger)
        {
            this.FSlices = new double[] { Default };
        }

        public void SetSlices(params double[] Values)
        {
            this.FSlices = Values;
            this.PinIsChanged = true;
        }

        /// <summary>
        /// Reads slice Index modulo the slice count, as vvvv's spreads wrap.
        /// </summary>
        public void GetValue(int Index, out double Value)
        {
            Value = this.FSlices[Index % this.FSlices.Length];
        }

        public void SetValue(int Index, double Value)
        {
            this.FSlices[Index] = Value;
        }

        public override string ToString()
        {
            return string.Join(", ", this.FSlices.Select(d => d.ToString("0.###", CultureInfo.InvariantCulture)));
        }
    }

    public class StringPin : IStringOut
    {
        private string[] FSlices = { "" };

        public override string ToString()
        {
            return string.Join(", ", this.FSlices);
        }
    }

    public class Host : IPluginHost
    {
        private readonly TextWriter FLog;
        public readonly Dictionary<string, ValuePin> Inputs = new Dictionary<string, ValuePin>();
        /// <summary>
        /// The output pins in the order the node made them: ValuePin or StringPin.
        /// </summary>
        public readonly Dictionary<string, object> Outputs = new Dictionary<string, object>();

        public Host(TextWriter Log)
        {
            this.FLog = Log;
        }

        public void CreateValueInput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueIn Pin)
        {
            ValuePin pin = new ValuePin();
            this.Inputs.Add(Name, pin);
            Pin = pin;
        }

        public void CreateValueOutput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueOut Pin)
        {
            ValuePin pin = new ValuePin();
            this.Outputs.Add(Name, pin);
            Pin = pin;
        }

        public void CreateStringOutput(string Name, TSliceMode SliceMode, TPinVisibility Visibility, out IStringOut Pin)
        {
            StringPin pin = new StringPin();
            this.Outputs.Add(Name, pin);
            Pin = pin;
        }

        public void Log(TLogType Type, string Message)
        {
            this.FLog.WriteLine(Type + ": " + Message);
        }

        /// <summary>
        /// One frame: evaluates the plugin with SpreadMax the largest input slice count, then
        /// marks every input unchanged, even when Evaluate throws.
        /// </summary>
        public void Evaluate(IPlugin Plugin)
        {
            try
            {
                Plugin.Evaluate(this.Inputs.Values.Max(pin => pin.SliceCount));
            }
            finally
            {
                foreach (ValuePin pin in this.Inputs.Values)
                {
                    pin.PinIsChanged = false;
                }
            }
        }
    }
}
