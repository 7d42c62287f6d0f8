using LANRERO.ControllerInitialization.Server;
using Lorralor.Assemble.Model.Base;
using Lorralor.Core;
using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls.Bussystems
{
}
