namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Devices.PiFaceDigital
{
    /// <summary>
    /// Represents a method that will handle the input pin change event.
    /// </summary>
    public delegate void InputPinChangedHandler(object sender, InputPinChangedArgs e);
}
