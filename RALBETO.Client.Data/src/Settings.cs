/*
 * Reads values from the application's appSettings on every property access, with no caching.
 * String settings come back null when their key is missing.
 */
using System.Configuration;

namespace RALBETO.Client.Data
{
    public static class Settings
    {
        public static bool UseAuthentication
        {
            get
            {
                // A missing or unparsable value gives false, so authentication is off unless the
                // value parses as true.
                var parsed = bool.TryParse(ConfigurationManager.AppSettings.Get("UseAuthentication"), out var value);
                return parsed && value;
            }
        }

        public static string WebApiBaseUri => ConfigurationManager.AppSettings.Get("WebApiBaseUri");

        public static string DocumentServerBaseUrl => ConfigurationManager.AppSettings.Get("DocumentServerBaseUrl");

        /// <summary>
        /// Application id and shared secret that HmacAuthenticationDelegatingHandler signs with.
        /// </summary>
        public static string ApiAppId => ConfigurationManager.AppSettings.Get("ApiAppId");

        public static string ApiSecretKey => ConfigurationManager.AppSettings.Get("ApiSecretKey");

        public static int WebApiRequestTimeout
        {
            get
            {
                // A missing or non-integer value gives 30 seconds. Parsed values pass through
                // unchecked, and a value of 0 or less is rejected by the HttpClient.Timeout
                // setters that consume it.
                if (!int.TryParse(ConfigurationManager.AppSettings.Get("WebApiRequestTimeout"), out var seconds)) return 30;
                return seconds;
            }
        }
    }
}
