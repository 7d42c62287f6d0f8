using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules.Assignment;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// The modules of a project's hardware series: those it has (for the device, order and
    /// assignment lists) and those it needs for the ports no module holds yet.
    /// </summary>
    public static class HWSeriesManager
    {
        /// <summary>
        /// The placeholders a series offers for ports, made at an address; bus devices are offered
        /// in every series.
        /// </summary>
        private static readonly Dictionary<HWSeries, Func<ulong, ModulDummyBase>[]> seriesModules = new Dictionary<HWSeries, Func<ulong, ModulDummyBase>[]>
        {
            { HWSeries.Futus2000, new Func<ulong, ModulDummyBase>[] { a => new AnalogModulDummy(a, 8), a => new AnalogMixModulDummy(a), a => new AnalogOutModulDummy(a),
                a => new RelaisModulDummy(a), a => new PhaseModulDummy(a), a => new TemperaturModulDummy(a), a => new PidModulDummy(a) } },
            { HWSeries.Futus2020, new Func<ulong, ModulDummyBase>[] { a => new BertModulDummy(a, 1), a => new BertMiniModulDummy(a), a => new FutusSerieMixModulDummy(a) } },
            { HWSeries.Beckhoff, new Func<ulong, ModulDummyBase>[] { a => new BeckhoffModulDummy(a, 8, string.Empty, ModulTypes.BKModulTemperatur),
                a => new BeckhoffModulDummy(a, 8, string.Empty, ModulTypes.BKModulProzess), a => new BeckhoffModulDummy(a, 8, string.Empty, ModulTypes.BKModulCo2),
                a => new BeckhoffModulDummy(a, 8, string.Empty, ModulTypes.BKModulDigitalAktivierend), a => new BeckhoffModulDummy(a, 8, string.Empty, ModulTypes.BKModulLuefter),
                a => new BeckhoffModulDummy(a, 8, string.Empty, ModulTypes.BKModulDigitalAusgang) } },
            { HWSeries.PhoenixAxioline, new Func<ulong, ModulDummyBase>[] { a => new PhoenixModulDummy(a, 8, string.Empty, ModulTypes.AnalogInput420),
                a => new PhoenixModulDummy(a, 8, string.Empty, ModulTypes.AnalogOutput), a => new PhoenixModulDummy(a, 8, string.Empty, ModulTypes.DigitalInput311),
                a => new PhoenixModulDummy(a, 8, string.Empty, ModulTypes.PT100Temperature), a => new PhoenixModulDummy(a, 8, string.Empty, ModulTypes.Acceleration616) } },
            { HWSeries.Wago750, new Func<ulong, ModulDummyBase>[] { a => new WagoModulDummy(a, 8, string.Empty, ModulTypes.DigIn750_408),
                a => new WagoModulDummy(a, 8, string.Empty, ModulTypes.DigOut750_508), a => new WagoModulDummy(a, 4, string.Empty, ModulTypes.AnalogIn750_451),
                a => new WagoModulDummy(a, 2, string.Empty, ModulTypes.AnalogOut750_562), a => new WagoModulDummy(a, 3, string.Empty, ModulTypes.PwrMeas750_494) } },
            { HWSeries.RaspberryPI, new Func<ulong, ModulDummyBase>[] { a => new RaspberryModulDummy(a, ModulTypes.DigitalInput), a => new RaspberryModulDummy(a, ModulTypes.DigitalOutput) } },
        };

        private static readonly Func<ulong, ModulDummyBase>[] busModules =
        {
            a => new KnxModulDummy(a), a => new DaliModulDummy(a), a => new ModbusModulDummy(a), a => new MBusModulDummy(a),
            a => new EnoceanESP3ModulDummy(a), a => new BacnetModulDummy(a), a => new CodesysModulDummy(a), a => new OpcXmlModulDummy(a),
            a => new SnmpModulDummy(a), a => new SmiModulDummy(a), a => new CustomModulDummy(a), a => new CustomEthernetModulDummy(a),
            a => new DundHModulDummy(a)
        };

        /// <summary>
        /// Registers the module classes with ModulFactory (the designer calls it at start).
        /// </summary>
        public static void Initialize()
        {
            RuntimeHelpers.RunClassConstructor(typeof(ModulFactory).TypeHandle);
        }

        /// <summary>
        /// The modules of the project (not the one holding the unassigned ports), by interface and
        /// address, with their pins and the ports on them.
        /// </summary>
        public static List<ModulDummy> GetExistingModules(SchemaRss schema)
        {
            return schema.ModulesRss.Values
                .Where(m => m != schema.NoModule && m.ModulType != ModulTypes.Unassigned)
                .OrderBy(m => m.InterfaceId).ThenBy(m => m.Address)
                .Select(m => new ModulDummy(m)).ToList();
        }

        /// <summary>
        /// Placeholders for the modules of series that take the hardware ports no module holds:
        /// each port goes to the first placeholder with a free pin of its kind, else to a new one
        /// of the first kind of the series (or bus device) that takes it. systemType is the port
        /// kinds the placeholders take.
        /// </summary>
        public static List<ModulDummy> GetNeededDevices(SchemaRss schema, HWSeries serie, out AssignablePortTypes systemType)
        {
            List<ModulDummyBase> needed = new List<ModulDummyBase>();
            Func<ulong, ModulDummyBase>[] kinds;
            if (!seriesModules.TryGetValue(serie, out kinds))
                kinds = new Func<ulong, ModulDummyBase>[0];
            kinds = kinds.Concat(busModules).ToArray();
            ulong address = schema.ModulesRss.Values.Where(m => m != schema.NoModule).Select(m => m.Address).DefaultIfEmpty(0ul).Max();

            foreach (BasicPortBase port in schema.GetUnAssignedPorts())
            {
                if (needed.Any(d => d.TryAssignPort(port)))
                    continue;
                foreach (Func<ulong, ModulDummyBase> kind in kinds)
                {
                    ModulDummyBase dummy = kind(address + 1);
                    if (dummy.TryAssignPort(port))
                    {
                        address++;
                        needed.Add(dummy);
                        break;
                    }
                }
            }

            systemType = AssignablePortTypes.None;
            foreach (ModulDummyBase dummy in needed)
                systemType |= ModulPortsFactory.GetValidPortTypes(dummy.Type);
            return needed.Cast<ModulDummy>().ToList();
        }
    }
}
