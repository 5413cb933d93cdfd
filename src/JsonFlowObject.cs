/*
 * Defines the JSON entries for the controller's static flow pusher and sends them. PushFlows first
 * asks the controller to clear its flows, then walks each flow's path and, for every switch hop,
 * posts an ARP entry (eth_type 0x806) and an IPv4 entry (eth_type 0x800). Bidirectional flows get
 * a reverse pair on the same hop. BaseUri must be set before PushFlows is called, because every
 * endpoint address is built from it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace NetworkConfigurator
{
	/// <summary>
	/// Every field is a string, and each is sent under the key named in its JsonProperty attribute.
	/// </summary>
	class JsonFlowObject
	{
		[JsonProperty("switch")]
		public string MininetID { get; set; }
		[JsonProperty("name")]
		public string FlowName { get; set; }
		[JsonProperty("cookie")]
		public string Cookie { get; set; }
		[JsonProperty("priority")]
		public string Priority { get; set; }
		[JsonProperty("active")]
		public string Active { get; set; }
		[JsonProperty("in_port")]
		public string InPort { get; set; }
		[JsonProperty("actions")]
		public string Actions { get; set; }
		[JsonProperty("eth_type")]
		public string EthType { get; set; }
	}

	// We need to separate the classes below because for ARP it requires a different field name than IP
	class JsonARPFlowObject : JsonFlowObject
	{
		[JsonProperty("arp_tpa")]
		public string ARPtpa { get; set; }
	}
	class JsonIPFlowObject : JsonFlowObject
	{
		[JsonProperty("ipv4_src")]
		public string IPv4Source { get; set; }
		[JsonProperty("ipv4_dst")]
		public string IPv4Destination { get; set; }
	}

	public static class FlowPusher
    {
		private static string deleteAllFlowsURI;
		private static string postFlowsURI;
		/// <summary>
		/// One static client is shared by every push.
		/// </summary>
		private static HttpClient client = new HttpClient();
		public static string BaseUri = "";
		private static string DeleteAllFlowsURI
		{
			// Built on each read, so a later change to BaseUri applies to the next request.
			get { return BaseUri + "/wm/staticflowpusher/clear/all/json"; }
			set { deleteAllFlowsURI = value; }
		}
		private static string PostFlowsURI
		{
			get { return BaseUri + "/wm/staticflowpusher/json"; }
			set { postFlowsURI = value; }
		}

		/// <summary>
		/// Pushes flows to mininet using the controller's REST API
		/// </summary>
		/// <param name="flows">A list of flows to be pushed.</param>
		public static async Task PushFlows(List<Flow> flows)
        {
			MainWindow mainWindow = (MainWindow)Application.Current.MainWindow; // It is used to find the toolboxcontrol by its id 
			// Each request is awaited in turn, so the clear request finishes before any new entry
			// is posted.
			HttpResponseMessage response = await client.GetAsync(DeleteAllFlowsURI);
			// A status the controller refuses throws HttpRequestException, so a failed push is not
			// reported as a success.
			response.EnsureSuccessStatusCode();
			// Push flows according to Path
			JsonFlowObject msg;
			for (int i = 0; i < flows.Count; i++)
			{
				// PathList holds (element ID, port index) pairs, and j selects the pairs at j and
				// j+1 as one switch's entry and exit ports. For example, with a Count of 6 (PC, s1
				// in, s1 out, s2 in, s2 out, PC), j takes the values 1 and 3, and the bound of
				// Count - 1 leaves out the last PC.
				for (int j = 1; j < flows[i].PathList.Count - 1; j+=2)
				{
					string mininetID = (mainWindow.FindToolboxControlByID(flows[i].PathList[j].Item1) as Switch).MininetID;
					// Stored port indexes start at 0, but the values sent start at 1, so index 0
					// is sent as in_port 1. The entry name joins the flow index, the protocol and
					// the switch ID.
					msg = new JsonARPFlowObject()
					{
						MininetID = mininetID,
						FlowName = "flow_" + i + "_ARP_" + mininetID,
						Cookie = "0",
						Priority = "32765",
						Active = "true",
						InPort = (flows[i].PathList[j].Item2 + 1).ToString(),      // port 1 on switch 1
						Actions = "output=" + (flows[i].PathList[j+1].Item2 + 1),   // output port 2 on switch 1
						ARPtpa = (flows[i].Destination as PC).InterfaceCard.IPAddress,
						EthType = "0x806"
					};
					// If a post fails, the exception stops the loop, and entries already posted
					// stay on the controller.
					response = await client.PostAsJsonAsync(PostFlowsURI, msg as JsonARPFlowObject);
					response.EnsureSuccessStatusCode();
					msg = new JsonIPFlowObject()
					{
						MininetID = mininetID,
						FlowName = "flow_" + i + "_IP_" + mininetID,
						Cookie = "0",
						Priority = "32765",
						Active = "true",
						InPort = (flows[i].PathList[j].Item2 + 1).ToString(),      // port 1 on switch 1
						Actions = "output=" + (flows[i].PathList[j+1].Item2 + 1),   // output port 2 on switch 1
						IPv4Source = (flows[i].Source as PC).InterfaceCard.IPAddress,
						IPv4Destination = (flows[i].Destination as PC).InterfaceCard.IPAddress,
						EthType = "0x800"
					};
					response = await client.PostAsJsonAsync(PostFlowsURI, msg as JsonIPFlowObject);
					response.EnsureSuccessStatusCode();
					if(flows[i].IsBidirectional)
					{
						// Reverse entries swap the entry and exit ports and match the source PC's
						// address, so replies travel back along the same hop.
						msg = new JsonARPFlowObject()
						{
							MininetID = mininetID,
							FlowName = "flow_" + i + "_ARP_" + mininetID + "_rev",
							Cookie = "0",
							Priority = "32765",
							Active = "true",
							InPort = (flows[i].PathList[j + 1].Item2 + 1).ToString(),
							Actions = "output=" + (flows[i].PathList[j].Item2 + 1),
							ARPtpa = (flows[i].Source as PC).InterfaceCard.IPAddress,
							EthType = "0x806"
						};
						response = await client.PostAsJsonAsync(PostFlowsURI, msg as JsonARPFlowObject);
						response.EnsureSuccessStatusCode();
						msg = new JsonIPFlowObject()
						{
							MininetID = mininetID,
							FlowName = "flow_" + i + "_IP_" + mininetID + "_rev",
							Cookie = "0",
							Priority = "32765",
							Active = "true",
							InPort = (flows[i].PathList[j + 1].Item2 + 1).ToString(),
							Actions = "output=" + (flows[i].PathList[j].Item2 + 1),
							IPv4Source = (flows[i].Destination as PC).InterfaceCard.IPAddress,
							IPv4Destination = (flows[i].Source as PC).InterfaceCard.IPAddress,
							EthType = "0x800"
						};
						response = await client.PostAsJsonAsync(PostFlowsURI, msg as JsonIPFlowObject);
						response.EnsureSuccessStatusCode();
					}
				}
			}
		}
	}
}
