/*
 * Holds one network card's position, IP and MAC text and plugged link, plus the patterns the
 * editor windows check addresses against.
 */
namespace NetworkConfigurator
{
    public class NetworkInterfaceCard
    {
        public const string IPAddressRegex = "\\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\b";
        /// <summary>
        /// Anchored to the whole text, with each of the five separators free to be a colon or a
        /// hyphen.
        /// </summary>
        public const string MACAddressRegex = "^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$";

        public int Index { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public LinkControl PluggedLink { get; set; }

        public NetworkInterfaceCard()
        {
        }
    }
}
