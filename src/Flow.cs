/*
 * Flow holds one traffic flow: its protocol, endpoints, throughput, direction flag and route.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NetworkConfigurator
{
    public class Flow
    {
        /// <summary>
        /// The read-only protocol list fills the protocol combo box, and edits look a flow's
        /// protocol up in it by index.
        /// </summary>
        public static readonly IList<string> ApplicationLayerProtocols = new ReadOnlyCollection<string>
        (new List<string>
        {
            "HTTP",
            "HTTPS",
            "FTP",
            "TFTP",
            "SFTP",
            "SSH",
            "SSL",
            "TELNET",
            "POP3",
            "IMAP",
            "SMTP",
            "RDP",
            "DNS",
            "DHCP",
        });

        public string Protocol { get; set; }
        public ToolboxControl Source { get; set; }
        public ToolboxControl Destination { get; set; }
        public float Throughput { get; set; }
        public bool IsBidirectional { get; set; }
        /// <summary>
        /// Route as pairs that are matched against a link's IDStart and PortIndexStart.
        /// </summary>
        public List<Tuple<int, int>> PathList { get; set; }
    }
}
