/*
 * Reads dragged ports and function blocks out of WPF drag data. Each method first asks for the
 * exact type. If that is not present, it uses the first data format name as a type name and
 * resolves it in the base type's assembly. The data is read under that format only when the
 * resolved type derives from the expected base. Otherwise the result is null.
 */
using System;
using System.Windows;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Core;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.ViewModel.Common
{
    public static class DragAndDropHelper
    {
        public static PortBase GetPort(DragEventArgs e)
        {
            PortBase port = null;
            
            // This branch finds data stored under the exact base type.
            if (e.Data.GetDataPresent(typeof(PortBase)))
            {
                port = e.Data.GetData(typeof(PortBase)) as PortBase;
            }
            else
            {
                // A derived type is stored under its own type name, so "Ns.InputPort" becomes
                // "Ns.InputPort, " plus the assembly name of PortBase; such types are found only
                // if they live in that same assembly.
                Type type = Type.GetType(e.Data.GetFormats()[0] + "," + typeof(PortBase).Assembly.FullName);
                // If Type.GetType finds no such type it returns null, and IsAssignableFrom(null)
                // is false, so port stays null.
                if (typeof(PortBase).IsAssignableFrom(type))
                {
                    port = e.Data.GetData(type) as PortBase;
                }
            }

            return port;
        }

        public static Port GetVisualizationPort(DragEventArgs e)
        {
            Port port = null;

            if (e.Data.GetDataPresent(typeof(Port)))
            {
                port = e.Data.GetData(typeof(Port)) as Port;
            }
            else
            {
                // This uses the same lookup as GetPort, but resolves against the assembly of Port.
                Type type = Type.GetType(e.Data.GetFormats()[0] + "," + typeof(Port).Assembly.FullName);
                if (typeof(Port).IsAssignableFrom(type))
                {
                    port = e.Data.GetData(type) as Port;
                }
            }

            return port;
        }

        public static FunctionBlockRss GetFunctionblock(DragEventArgs e)
        {
            FunctionBlockRss block = null;

            if (e.Data.GetDataPresent(typeof(FunctionBlockRss)))
            {
                block = e.Data.GetData(typeof(FunctionBlockRss)) as FunctionBlockRss;
            }
            else
            {
                // This uses the same lookup as GetPort, but resolves against the assembly of
                // FunctionBlockRss.
                Type type = Type.GetType(e.Data.GetFormats()[0] + "," + typeof(FunctionBlockRss).Assembly.FullName);
                if (typeof(FunctionBlockRss).IsAssignableFrom(type))
                {
                    block = e.Data.GetData(type) as FunctionBlockRss;
                }
            }

            return block;
        }
    }
}
