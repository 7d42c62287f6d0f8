using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// One pin of a module placeholder: the port kinds it takes and the port assigned to it.
    /// </summary>
    public class PinDummy
    {
        public PinDummy()
        {
            AssignableTypes = new List<PortTypes>();
            IsFree = true;
        }

        public ushort MAddress { get; set; }

        public List<PortTypes> AssignableTypes { get; private set; }

        public bool IsFree { get; set; }

        public BasicPortBase Port { get; set; }

        /// <summary>
        /// The role of the pin when one port takes several pins ("Setpoint").
        /// </summary>
        public string TextAppendix { get; set; }
    }

    /// <summary>
    /// A module as the hardware assignment, the device lists and the order list see it: a module
    /// of the project (module) or a placeholder for one the project still needs, with its pins.
    /// </summary>
    public class ModulDummy
    {
        private object isError;

        public ModulDummy()
        {
            Pins = new List<PinDummy>();
            Selected = true;
        }

        /// <summary>
        /// The module of the project and its pins, each holding the port assigned to it.
        /// </summary>
        public ModulDummy(ModulBase modul)
            : this()
        {
            module = modul;
            Type = modul.ModulType;
            HAddress = modul.Address;
            DisplayAddress = modul.DisplayAddress;
            HWSerie = modul.HWSerie;
            ConnectionObject = modul.ComInterface;
            int count = Math.Max(modul.PinCount, modul.PortListRss.Count == 0 ? 0 : modul.PortListRss.Keys.Max());
            for (ushort mAddress = 1; mAddress <= count; mAddress++)
            {
                BasicPortBase port;
                modul.PortListRss.TryGetValue(mAddress, out port);
                Pins.Add(new PinDummy { MAddress = mAddress, Port = port, IsFree = port == null });
            }
        }

        /// <summary>
        /// The module of the project the placeholder stands for; null for one still needed.
        /// </summary>
        public ModulBase module;

        public ModulTypes Type { get; set; }

        /// <summary>
        /// The module's address.
        /// </summary>
        public ulong HAddress { get; set; }

        public string DisplayAddress { get; set; }

        public HWSeries HWSerie { get; set; }

        public CommunicationInterfaceRSS ConnectionObject { get; set; }

        public List<PinDummy> Pins { get; private set; }

        /// <summary>
        /// Whether the module goes into the device table.
        /// </summary>
        public bool Selected { get; set; }

        public ulong ID
        {
            get { return module != null ? module.ID : HAddress * 100000 + (ConnectionObject != null ? ConnectionObject.Id : 0u); }
        }

        public string DisplayName
        {
            get { return module != null ? module.DisplayName : Globals.GetResourceViewModelValue("Module_" + Type + "_Name_Text"); }
        }

        public string OrderNumber
        {
            get { return module != null ? module.OrderNumber : ModulBase.GetOrderNumber(Type); }
        }

        /// <summary>
        /// Shown when the placeholder's address is invalid or taken (a Visibility, held as object
        /// so the class loads where WPF is missing).
        /// </summary>
        public Visibility IsError
        {
            get { return isError != null ? (Visibility)isError : Visibility.Collapsed; }
            set { isError = value; }
        }

        /// <summary>
        /// Whether another module of the project on the interface has modul's address.
        /// </summary>
        public static bool CheckExistingDuplicates(SchemaRss schema, ushort interfaceId, ModulBase modul)
        {
            return schema.ModulesRss.Values.Any(m => m != modul && m.ConnectionObject != null && m.ConnectionObject.ID == interfaceId
                && m.DisplayAddress == modul.DisplayAddress);
        }

        /// <summary>
        /// Whether a module of the project on the interface has the placeholder's address.
        /// </summary>
        public static bool CheckExistingDuplicates(SchemaRss schema, ushort interfaceId, ModulDummy dummy)
        {
            return schema.ModulesRss.Values.Any(m => m != dummy.module && m.ConnectionObject != null && m.ConnectionObject.ID == interfaceId
                && m.DisplayAddress == dummy.DisplayAddress);
        }

        /// <summary>
        /// Whether displayAddress is a module address (a number; above zero when nonZero); order is
        /// the number.
        /// </summary>
        public static bool ValidateAddress(CommunicationInterfaceTypes interfaceType, ModulTypes type, string displayAddress, out ulong order, bool nonZero)
        {
            return ulong.TryParse(displayAddress, out order) && (!nonZero || order > 0);
        }
    }

    /// <summary>
    /// A placeholder for a module the project needs, made with its pins by the module kind's own
    /// class; ports are assigned to its free pins by their kind.
    /// </summary>
    public abstract class ModulDummyBase : ModulDummy
    {
        protected ModulDummyBase(ulong address)
        {
            HAddress = address;
            DisplayAddress = address.ToString();
        }

        /// <summary>
        /// No pin is free.
        /// </summary>
        public bool IsFull { get; private set; }

        protected void SetIsFull()
        {
            IsFull = Pins.All(p => !p.IsFree);
        }

        public virtual string TypeString
        {
            get { return Globals.GetResourceViewModelValue("Module_" + Type + "_Name_Text"); }
        }

        /// <summary>
        /// Reserves the first free pin that takes portType.
        /// </summary>
        public virtual bool TryAssignPort(PortTypes portType)
        {
            if (IsFull)
                return false;
            PinDummy pin = Pins.FirstOrDefault(p => p.IsFree && p.AssignableTypes.Contains(portType));
            if (pin == null)
                return false;
            pin.IsFree = false;
            SetIsFull();
            return true;
        }

        /// <summary>
        /// Assigns item to the first free pin that takes its kind (to the pin of its address when
        /// it has one).
        /// </summary>
        public virtual bool TryAssignPort(BasicPortBase item)
        {
            if (IsFull)
                return false;
            PortTypes type = item.PortMfc.PortType;
            PinDummy pin = Pins.FirstOrDefault(p => p.IsFree && p.AssignableTypes.Contains(type) && (!item.IsAssigned || item.MAddress == p.MAddress));
            if (pin == null)
                return false;
            pin.IsFree = false;
            pin.Port = item;
            SetIsFull();
            return true;
        }

        /// <summary>
        /// Whether the placeholder's address is valid and no other placeholder or module on its
        /// interface has it (those that clash are marked).
        /// </summary>
        public virtual bool IsValid(SchemaRss schema, CommunicationInterfaceRSS interfaceRss, List<ModulDummyBase> modulItems)
        {
            ulong order;
            CommunicationInterfaceTypes interfaceType = interfaceRss == null ? default(CommunicationInterfaceTypes) : interfaceRss.ComInterface.Type;
            if (!ValidateAddress(interfaceType, Type, DisplayAddress, out order, false))
            {
                IsError = Visibility.Visible;
                return false;
            }
            List<ModulDummyBase> duplicates = modulItems.Where(d => d.ConnectionObject == ConnectionObject && d.DisplayAddress == DisplayAddress).ToList();
            if (duplicates.Count > 1)
            {
                foreach (ModulDummyBase d in duplicates)
                    d.IsError = Visibility.Visible;
                return false;
            }
            if (interfaceRss != null && CheckExistingDuplicates(schema, interfaceRss.ComInterface.ID, this))
            {
                IsError = Visibility.Visible;
                return false;
            }
            return true;
        }
    }
}
