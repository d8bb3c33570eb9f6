// Stand-in for the device helper (Bedbug.Utils.DeviceUtils): a device without a SIM, so no country or operator code.
namespace Bedbug.Utils
{
    public static class DeviceUtils
    {
        /// <summary>The SIM's mobile country code (MCC); null without a SIM.</summary>
        public static string GetCountryCode()
        {
            return null;
        }

        /// <summary>The SIM's mobile network code (MNC); null without a SIM.</summary>
        public static string GetNetworkOperator()
        {
            return null;
        }
    }
}
