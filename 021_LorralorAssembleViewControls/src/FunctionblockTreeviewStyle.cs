/*
 * Names three styles with implicit values 0 to 2, so reordering members changes their numbers.
 */
using Lorralor.Assemble.Model;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls
{
    public enum FunctionblockTreeviewStyle
    {
        SubFunctionBlockStyle,
        SubFunctionBlockStyle2,
        LogicConnectorStyle
    }
}
