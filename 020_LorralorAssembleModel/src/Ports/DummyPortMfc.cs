/*
 * Defines a port whose type is always PortTypes.Dummy, passing the owning function block and
 * address to the base port.
 */
using System;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports
{
    public class DummyPortMfc : PortBaseMfc, ISerializeMfc
    {
        public DummyPortMfc(FunctionBlockMfc fb, UInt16 iFBAddress)
            : base(fb, iFBAddress, PortTypes.Dummy)
        {

        }
    }
}
