/*
 * One-way converter from a port type to a resource key string, where several port types share one
 * key. Null maps to null, and ConvertBack is not supported.
 */
using Lorralor.Assemble.Model.Ports;
using System;
using System.Windows.Data;
namespace Ui {
public sealed class PortTypeToStringConverter : System.Windows.Data.IValueConverter {
public PortTypeToStringConverter() {
}
public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
if (value != null) {
// The value must be a boxed AssignablePortTypes; any other type makes the as cast yield null and
// Value throw InvalidOperationException.
switch ((value as Lorralor.Assemble.Model.Ports.AssignablePortTypes?).Value) {
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.USBC:
return "zallavoStbPlateUSBC";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.USBA:
return "zallavoStbPlateUSB";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.LIGHTNING:
return "zallavoStbPlateLightening";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.WAGO:
return "zallavoStbPlateWago";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.POGO:
return "zallavoStbPlateMagPogo";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.QI:
return "zallavoStbPlateQi";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.ETHERNET:
return "zallavoStbPlateLAN";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.D_SUB_9:
return "zallavoStbPlate9Pins";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.D_SUB_25:
return "zallavoStbPlate25Pins";
// OTHER, AV and SERIAL all map to the same key.
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.OTHER:
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.AV:
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.SERIAL:
return "zallavoStbPlateOther";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.HDMI:
return "zallavoStbPlateHdmi";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.SOCKET_230VAC:
return "zallavoStbPlateSocket";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.DIN:
return "zallavoStbPlateDin";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.DISPLAYPORT:
return "zallavoStbPlateDisplayPort";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.COAXIAL:
return "zallavoStbPlateCoax";
// UNIVERSAL, MACHINE, MENU and RECORD all share the television key.
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.UNIVERSAL:
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.MACHINE:
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.MENU:
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.RECORD:
return "zallavoStbPlateTelevision";
case Lorralor.Assemble.Model.Ports.AssignablePortTypes.BOX:
return "zallavoStbPlateBox";
// A member without a case is returned unchanged as the enum value, not as a string.
default:
return value;
}
}
// Null input gives null, so a binding with no port shows nothing.
return null;
}
public object ConvertBack(object value, System.Type targetType, object parameter,
System.Globalization.CultureInfo culture) {
throw new System.NotSupportedException();
}
}
}
