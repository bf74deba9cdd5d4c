namespace TelleRex.Modules
{
    /// <summary>
    /// Contains the codes for the external API interaction
    /// </summary>
    public class ExternalApiCodes
    {
        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        public ExternalApiCodes() { }

        /// <summary>
        /// The name of the external Api to respond to it's calls
        /// </summary>
        public static string ExternalApiName = "PipeNetworkTools-PNPT";

        /// <summary>
        /// The encryption of External API communication
        /// </summary>
        public static string ExteralApiEncryption = "<EXTERNAL_API_ENCRYPTION_KEY>";
    }
}
