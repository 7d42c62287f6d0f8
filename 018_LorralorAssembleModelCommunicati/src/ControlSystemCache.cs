using System.Collections.Generic;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Holds the Schema of one control system, its database row and what the portal does for it:
    /// whom to alert (EmailConfigurations) and which remote data to fetch.
    /// </summary>
    public class ControlSystemCache
    {

        private Schema _schema;


        public ControlSystemCache()
        {
        }

        public Schema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public ControlSystem ControlSystem { get; set; }

        public List<UserToMessageData> EmailConfigurations { get; set; } = new List<UserToMessageData>();

        public List<RemoteDataConfig> RemoteDataConfigurations { get; set; } = new List<RemoteDataConfig>();

    }
}
