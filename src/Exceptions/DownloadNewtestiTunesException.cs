/*
 * Parameterless exception raised with one fixed message identifier and no parameters.
 */
namespace DeviceConnector.Exceptions
{
    public class DownloadNewtestiTunesException : BaseIDeviceConnectorException
    {
        public DownloadNewtestiTunesException()
            : base("NewtestiPhone_MaxTips")
		{
        }
    }
}
