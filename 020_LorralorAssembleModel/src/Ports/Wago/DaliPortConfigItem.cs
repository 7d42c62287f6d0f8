using Lorralor.Assemble.Model.Communication.Dali;

namespace Lorralor.Assemble.Model.Ports.Wago
{
    /// <summary>
    /// A DALI command that an individual DALI port offers as a connector of its own (ConID
    /// 32 + index), with the protocol it is sent in.
    /// </summary>
    public class DaliPortConfigItem
    {
        public string Name = string.Empty;
        public DaliCommandNumber Command = DaliCommandNumber.QueryActualLevel;
        public DaliProtocolTypes Type = DaliProtocolTypes.DALIStandard16Bit;
    }
}
