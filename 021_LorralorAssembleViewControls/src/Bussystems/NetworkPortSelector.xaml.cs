/*
 * Defines two enums whose members start at 1, so a zero default matches no named member.
 */
using LANRERO.ControllerInitialization.Server;
using Lorralor.Assemble.Model.Points.Controls;
using Lorralor.Core;
using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls.Bussystems
{
    public enum KnxType
    {
        Sensor = 1,
        Aktor = 2
    }

    public enum NetworkPortType
    {
        Sender = 1,
        Receiver = 2
    }
}
