using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// A value of a controller's configuration that differs from the open project: the block,
    /// port and connector it belongs to, the property and mode, the project's value and the
    /// controller's, and whether the user takes it over (LoadConfig).
    /// </summary>
    public class LoadConfigItem
    {
        public FunctionBlockRss FB { get; set; }

        public PortBase Port { get; set; }

        public PortConnector Connector { get; set; }

        public ConfigProperties Property { get; set; }

        public byte Modus { get; set; }

        public string CurrentValue { get; set; }

        public string NewValue { get; set; }

        /// <summary>
        /// A setting of a block or port (enable, mode, configuration type), applied before values.
        /// </summary>
        public bool IsSpecialType { get; set; }

        public bool IsInput { get; set; }

        public bool LoadConfig { get; set; }
    }
}
