using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Datapoints
{
}
