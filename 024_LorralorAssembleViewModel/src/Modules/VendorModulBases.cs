using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// A module of the Beckhoff series (its terminals are on the Beckhoff interface).
    /// </summary>
    public abstract class BeckhoffModulBase : ModulBase
    {
        protected BeckhoffModulBase(SchemaRss schema)
            : base(schema)
        {
            HWSerie = HWSeries.Beckhoff;
            ConnectionObject.Type = CommunicationInterfaceTypes.Beckhoff;
        }
    }

    /// <summary>
    /// A module of the Phoenix Axioline series.
    /// </summary>
    public abstract class PhoenixModulBase : ModulBase
    {
        protected PhoenixModulBase(SchemaRss schema)
            : base(schema)
        {
            HWSerie = HWSeries.PhoenixAxioline;
            ConnectionObject.Type = CommunicationInterfaceTypes.PhoenixAxl;
        }
    }

    /// <summary>
    /// A module of the VELVENEX 2020 series (on its Modbus).
    /// </summary>
    public abstract class VelvenexModulBase : ModulBase
    {
        protected VelvenexModulBase(SchemaRss schema)
            : base(schema)
        {
            HWSerie = HWSeries.VELVENEX2020;
            ConnectionObject.Type = CommunicationInterfaceTypes.VelvenexModbus;
        }
    }

    /// <summary>
    /// A module of a kind that has no view model class of its own (bus devices, the controller's
    /// own modules): its type and address are all it is.
    /// </summary>
    public class GenericModul : ModulBase
    {
        public GenericModul(SchemaRss schema, ModulTypes type)
            : base(schema)
        {
            ModulType = type;
            ModulPortsFactory.CreateValidPortTypes(this);
        }
    }
}

namespace Lorralor.Assemble.ViewModel.Modules.Futus.Base
{
    /// <summary>
    /// The controllers of the Futus (Torvonix) series.
    /// </summary>
    public enum FutusModulTypes
    {
        Bert,
        BertMini
    }

    /// <summary>
    /// A module of the Futus series.
    /// </summary>
    public abstract class FutusModulBase : ModulBase
    {
        protected FutusModulBase(SchemaRss schema)
            : base(schema)
        {
            HWSerie = HWSeries.Default;
        }

        public FutusModulTypes FutusModulType { get; set; }
    }
}
