/*
 * Tallies how many ports of each assignable port type are available, from one of three sources: a
 * schema's unassigned ports, the unassigned ports belonging to one function block, or a module's
 * pin capabilities. Each static GetCount overload fills a fresh dictionary, sorts its entries by a
 * fixed type priority into the new instance's Counts, and returns that instance. No state is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Ports
{
   public class AssignablePortCounts
    {
        /// <summary>
        /// Maps each port type to how many ports or pins offered it. A type with no matches gets no
        /// entry at all, not a zero entry. The GetCount overloads replace this whole dictionary.
        /// </summary>
        public Dictionary<AssignablePortTypes, int> Counts = new Dictionary<AssignablePortTypes, int>();
        
        public AssignablePortCounts()
        {
        }

        /// <summary>
        /// Counts one per port the schema reports as unassigned, keyed by the type that port
        /// reports. With no unassigned ports the result's Counts is empty.
        /// </summary>
        static public AssignablePortCounts  GetCount( SchemaRss schema)
        {
            Dictionary<AssignablePortTypes, int> counts = new Dictionary<AssignablePortTypes, int>();

             AssignablePortTypes type;


            AssignablePortCounts apc = new AssignablePortCounts();

            foreach (BasicPortBase p in schema.GetUnAssignedPorts())
            {
                 type = p.GetAssignablePortType();
                // The first occurrence of a type adds it with 1, and later occurrences increment
                // it. For example, ports DI, DI, AO give DI 2 and AO 1.
                if (counts.ContainsKey(type))
                {
                    counts[type] += 1;
                }
                else
                {
                    counts.Add(type, 1);
                }
            }
          

            // Each key selector negates a type test, and false sorts before true, so entries
            // passing IsDO come first, then IsAO, and so on down to IsSerial. Keys passing none of
            // the tests sort after all others.
            apc.Counts = counts.OrderBy( k => !(k.Key.IsDO()) ).ThenBy(kvp => !(kvp.Key.IsAO()))
                .ThenBy(k => !(k.Key.IsMCU()))
                .ThenBy(k => !(k.Key.IsMI()))
                .ThenBy(kvp => !(kvp.Key.IsDI()))
                .ThenBy(kvp => !(kvp.Key.IsAI()))
                .ThenBy(k => !(k.Key.IsCAN()))
                .ThenBy(k => !(k.Key.IsVLNetwork()))
                .ThenBy(k => !(k.Key.IsBridge()))
                .ThenBy(k => !(k.Key.IsMODBUS()))
                .ThenBy(k => !(k.Key.IsMQTT()))
                .ThenBy(k => !(k.Key.IsSerial()))
                .ToDictionary(p => p.Key, p => p.Value);
            return apc;






        }
        /// <summary>
        /// Uses the same tally and order as the schema overload. It scans the unassigned ports of
        /// the function block's schema and keeps only ports whose function block has an equal Guid.
        /// </summary>
        static public AssignablePortCounts GetCount( FunctionBlockRss functionblock)
        {
            Dictionary<AssignablePortTypes, int> counts = new Dictionary<AssignablePortTypes, int>();

            AssignablePortTypes type;


            AssignablePortCounts apc = new AssignablePortCounts();

            foreach (BasicPortBase p in functionblock.Schema.GetUnAssignedPorts())
            {
                if (p.FunctionBlock.Guid.Equals(functionblock.Guid))
                {
                    type = p.GetAssignablePortType();
                    if (counts.ContainsKey(type))
                    {
                        counts[type] += 1;
                    }
                    else
                    {
                        counts.Add(type, 1);
                    }
                }
            }


            apc.Counts = counts.OrderBy(k => !(k.Key.IsDO())).ThenBy(kvp => !(kvp.Key.IsAO()))
                .ThenBy(k => !(k.Key.IsMCU()))
                .ThenBy(k => !(k.Key.IsMI()))
                .ThenBy(kvp => !(kvp.Key.IsDI()))
                .ThenBy(kvp => !(kvp.Key.IsAI()))
                .ThenBy(k => !(k.Key.IsCAN()))
                .ThenBy(k => !(k.Key.IsVLNetwork()))
                .ThenBy(k => !(k.Key.IsBridge()))
                .ThenBy(k => !(k.Key.IsMODBUS()))
                .ThenBy(k => !(k.Key.IsMQTT()))
                .ThenBy(k => !(k.Key.IsSerial()))
                .ToDictionary(p => p.Key, p => p.Value);
            return apc;

         }

        /// <summary>
        /// Counts capabilities rather than ports: each pin from 0 to PinCount-1 adds one to every
        /// individual flag in its port type set. So pin 0 {DI, AI} and pin 1 {DI} give DI 2 and AI
        /// 1, and totals can exceed PinCount. A PinCount of zero gives empty Counts.
        /// </summary>
        static public AssignablePortCounts GetCount(ModulBase module)
        {
           
            Dictionary<AssignablePortTypes, int> counts = new Dictionary<AssignablePortTypes, int>();

          
            int i;

          
            AssignablePortCounts apc = new AssignablePortCounts();

            for(  i=0; i< module.PinCount; i++)
            {
                foreach (AssignablePortTypes type in module.GetPortTypesForPin(i).GetIndividualFlags().ToList())
                {
                    if (counts.ContainsKey(type))
                    {
                        counts[type] += 1;
                    }
                    else
                    {
                        counts.Add(type, 1);
                    }
                }
            }


            // Uses the same priority order as the other two overloads.
            apc.Counts = counts.OrderBy(k => !(k.Key.IsDO())).ThenBy(kvp => !(kvp.Key.IsAO()))
                .ThenBy(k => !(k.Key.IsMCU()))
                .ThenBy(k => !(k.Key.IsMI()))
                .ThenBy(kvp => !(kvp.Key.IsDI()))
                .ThenBy(kvp => !(kvp.Key.IsAI()))
                .ThenBy(k => !(k.Key.IsCAN()))
                .ThenBy(k => !(k.Key.IsVLNetwork()))
                .ThenBy(k => !(k.Key.IsBridge()))
                .ThenBy(k => !(k.Key.IsMODBUS()))
                .ThenBy(k => !(k.Key.IsMQTT()))
                .ThenBy(k => !(k.Key.IsSerial()))
                .ToDictionary(p => p.Key, p => p.Value);
            return apc;


        }


    }
}
