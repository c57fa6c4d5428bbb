// Stand-in for vvvv's plugin interfaces (VVVV.PluginInterfaces.V1), which no registry serves:
// only the interfaces, enums and the PluginInfo class that VTCPluginNode calls, in the shapes
// of its calls. The host that implements IPluginHost is vvvv's part, played by example/.
namespace VVVV.PluginInterfaces.V1
{
    public enum TSliceMode
    {
        Single,
        Dynamic
    }

    public enum TPinVisibility
    {
        True
    }

    /// <summary>
    /// Only Debug exists here, while vvvv's TLogType also has Message, Warning and Error.
    /// </summary>
    public enum TLogType
    {
        Debug
    }

    public interface IPluginConfig
    {
    }

    public interface IValueIn
    {
        bool PinIsChanged { get; }
        void SetSubType(double Min, double Max, double StepSize, double Default, bool IsBang, bool IsToggle, bool IsInteger);
        void GetValue(int Index, out double Value);
    }

    public interface IValueOut
    {
        int SliceCount { set; }
        void SetSubType(double Min, double Max, double StepSize, double Default, bool IsBang, bool IsToggle, bool IsInteger);
        void SetValue(int Index, double Value);
    }

    public interface IStringOut
    {
    }

    public interface IPluginHost
    {
        void CreateValueInput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueIn Pin);
        void CreateValueOutput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueOut Pin);
        void CreateStringOutput(string Name, TSliceMode SliceMode, TPinVisibility Visibility, out IStringOut Pin);
        void Log(TLogType Type, string Message);
    }

    public interface IPlugin
    {
        bool AutoEvaluate { get; }
        void SetPluginHost(IPluginHost Host);
        void Configurate(IPluginConfig Input);
        void Evaluate(int SpreadMax);
    }

    public interface IPluginInfo
    {
        string Name { get; set; }
        string Category { get; set; }
        string Version { get; set; }
        string Author { get; set; }
        string Help { get; set; }
        string Bugs { get; set; }
        string Credits { get; set; }
        string Warnings { get; set; }
        string Tags { get; set; }
        string Namespace { get; set; }
        string Class { get; set; }
    }

    public class PluginInfo : IPluginInfo
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Help { get; set; }
        public string Bugs { get; set; }
        public string Credits { get; set; }
        public string Warnings { get; set; }
        public string Tags { get; set; }
        public string Namespace { get; set; }
        public string Class { get; set; }
    }
}
