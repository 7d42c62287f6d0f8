using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Communication
{
    public static partial class MsgMfc
    {
        static partial void SchemaOfInterfaceSender(object sender, ref SchemaMfc schema)
        {
            switch (sender)
            {
                case AnyModulMfc modul:
                    schema = modul.Schema;
                    break;
                case CommunicationInterface communicationInterface:
                    schema = communicationInterface.Schema;
                    break;
            }
        }
    }
}
