using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    /// <summary>
    /// The controllers a visualization station shows one after another (a .vmvc file).
    /// </summary>
    [DataContract]
    public class MultiVisualizationConfig
    {
        [DataMember]
        public List<MultiVisualizationConfigItem> Visualizations { get; set; } = new List<MultiVisualizationConfigItem>();
    }

    /// <summary>
    /// One controller of a multi visualization: its name, address and visualization file.
    /// </summary>
    [DataContract]
    public class MultiVisualizationConfigItem
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string IP { get; set; }

        [DataMember]
        public int Port { get; set; } = 50000;

        [DataMember]
        public string FileName { get; set; }
    }
}
