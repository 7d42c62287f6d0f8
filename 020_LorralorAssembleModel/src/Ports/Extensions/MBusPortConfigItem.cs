using Lorralor.Assemble.Model.Communication.MBus;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// One value of an M-Bus meter: the record position Id (from 1) of the answer to CField, with
    /// its energy type, function and unit.
    /// </summary>
    public class MBusPortConfigItem
    {
        public int Id = 1;
        public Units Unit;
        public EnergyTypes EnergyType;
        public FunctionFields FunctionField;
        public CFields CField = CFields.CF5B;

        /// <summary>
        /// Every schema version stores the same fields.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {
        }
    }
}
