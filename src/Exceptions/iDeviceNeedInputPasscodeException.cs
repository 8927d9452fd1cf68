/*
 * Parameterless exception carrying the fixed identifier Message_Ex_NeedInputPasscode and no
 * message parameters.
 */
namespace DeviceConnector.Exceptions
{
    public class iDeviceNeedInputPasscodeException : BaseIDeviceConnectorException
    {
        public iDeviceNeedInputPasscodeException()
            : base("Message_Ex_NeedInputPasscode")
        {
           
        }
    }
}
