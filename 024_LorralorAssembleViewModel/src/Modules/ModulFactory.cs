using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Makes the view model of a module: the class of its kind (found by the firmware a bus scan
    /// reports or by its type), or a GenericModul for kinds without a class of their own.
    /// </summary>
    public static class ModulFactory
    {
        /// <summary>
        /// Module classes by the firmware (order number) they report; classes register themselves.
        /// </summary>
        public static readonly Dictionary<string, Type> FirmwareToTypeMappings = new Dictionary<string, Type>();

        /// <summary>
        /// Module classes by their type; classes register themselves.
        /// </summary>
        public static readonly Dictionary<ModulTypes, Type> ModulTypeToTypeMappings = new Dictionary<ModulTypes, Type>();

        /// <summary>
        /// The module classes that do not register themselves, by the type they set.
        /// </summary>
        private static readonly Dictionary<ModulTypes, Type> classes = new Dictionary<ModulTypes, Type>
        {
            { ModulTypes.AnalogIn750_455, typeof(Beckhoff.AnalogInModul) },
            { ModulTypes.AnalogOut750_550, typeof(Beckhoff.AnalogOutModul) },
            { ModulTypes.DigIn750_430, typeof(Beckhoff.DigitalInModul) },
            { ModulTypes.DigOut750_530, typeof(Beckhoff.DigitalOutModul) },
            { ModulTypes.AnalogIn750_467, typeof(Beckhoff.ImpulsModul) },
            { ModulTypes.AnalogIn750_493, typeof(Beckhoff.PhaseModul) },
            { ModulTypes.Relais750_504, typeof(Beckhoff.RelaisModul) },
            { ModulTypes.BeckhoffTemperature, typeof(Beckhoff.TemperatureModul) },
            { ModulTypes.BeckhoffThermoModul, typeof(Beckhoff.ThermoModul) },
            { ModulTypes.PhoenixModulAnalogIn, typeof(Phoenix.AnalogInModul) },
            { ModulTypes.PhoenixModulAnalogOut, typeof(Phoenix.AnalogOutModul) },
            { ModulTypes.PhoenixModulDigitalIn, typeof(Phoenix.DigitalInModul) },
            { ModulTypes.PhoenixModulDigitalOut, typeof(Phoenix.DigitalOutModul) },
            { ModulTypes.PhoenixModulImpuls, typeof(Phoenix.ImpulsModul) },
            { ModulTypes.PhoenixModulPhase, typeof(Phoenix.PhaseModul) },
            { ModulTypes.PhoenixModulRelais, typeof(Phoenix.RelaisModul) },
            { ModulTypes.PhoenixModulTemperature, typeof(Phoenix.TemperatureModul) },
            { ModulTypes.PhoenixModulThermo, typeof(Phoenix.ThermoModul) },
            { ModulTypes.FutusBert, typeof(Futus.BertModul) },
            { ModulTypes.FutusBertMini, typeof(Futus.BertMiniModul) },
            { ModulTypes.EnoceanEVC, typeof(Extensions.EnoceanEVCModul) },
        };

        static ModulFactory()
        {
            // The VELVENEX modules register themselves when their class is first used.
            RuntimeHelpers.RunClassConstructor(typeof(Velvenex.Velvenex2020F16SWModul).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Velvenex.Velvenex2020F32LEDModul).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Velvenex.Velvenex2020F8POTModul).TypeHandle);
        }

        /// <summary>
        /// The view model of a module read from a project, holding the model module read.
        /// </summary>
        public static ModulBase CreateModul(AnyModulMfc modul)
        {
            SchemaRss schema = (SchemaRss)modul.Schema;
            ModulTypes type = (ModulTypes)modul.ModulType;
            if (type == ModulTypes.Unassigned)
                return new UnassignedModul(schema, modul);
            ModulBase result = Create(schema, ClassOf(type), string.Empty, modul.FirmwareID, type);
            result.ModulMfc = modul;
            return result;
        }

        /// <summary>
        /// A new module of the given type at address (not yet added to the schema).
        /// </summary>
        public static ModulBase CreateModul(SchemaRss schema, ulong address, ModulTypes type)
        {
            ModulBase result = Create(schema, ClassOf(type), string.Empty, 65535, type);
            result.Address = address;
            return result;
        }

        /// <summary>
        /// The module a bus scan found at address: its class by the firmware it reports
        /// (externalcode), else by its type id; null when neither names a module kind.
        /// </summary>
        public static ModulBase CreateModul(SchemaRss schema, ulong address, string externalcode, ushort firmwareID, string typeID)
        {
            string firmware = externalcode ?? string.Empty;
            Type cls;
            ModulTypes type = ModulTypes.Undefined;
            if (!FirmwareToTypeMappings.TryGetValue(firmware, out cls) && firmware.Length > 0)
            {
                type = Beckhoff.Firmwares.GetModulTypeForFirmware(firmware);
                if (type == ModulTypes.Undefined)
                    type = Phoenix.Firmwares.GetModulTypeForFirmware(firmware);
                if (type == ModulTypes.Undefined)
                    type = Wago.Firmwares.GetModulTypeForFirmware(firmware);
            }
            ushort id;
            if (cls == null && type == ModulTypes.Undefined && ushort.TryParse(typeID, out id) && Enum.IsDefined(typeof(ModulTypes), id))
                type = (ModulTypes)id;
            if (cls == null && type == ModulTypes.Undefined)
                return null;

            ModulBase result = Create(schema, cls ?? ClassOf(type), firmware, firmwareID, type);
            result.Address = address;
            return result;
        }

        private static Type ClassOf(ModulTypes type)
        {
            Type cls;
            if (classes.TryGetValue(type, out cls) || ModulTypeToTypeMappings.TryGetValue(type, out cls))
                return cls;
            return null;
        }

        private static ModulBase Create(SchemaRss schema, Type cls, string firmware, ushort firmwareID, ModulTypes type)
        {
            if (cls != null)
                return (ModulBase)Activator.CreateInstance(cls, schema, firmware, firmwareID);
            return new GenericModul(schema, type) { Firmware = firmware, FirmwareID = firmwareID };
        }
    }
}
