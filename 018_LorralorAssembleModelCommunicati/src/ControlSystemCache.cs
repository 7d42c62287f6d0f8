using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Holds the Schema of one control system.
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

    }
}
