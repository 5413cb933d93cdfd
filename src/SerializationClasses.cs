/*
 * Describes the XML form of a saved configuration for XmlSerializer. Configuration is the root and
 * nests wrapper classes for equipment, links and flows, each holding a list of plain property
 * objects. The link objects carry the same IDs, port indexes, offset and bandwidths as
 * LinkControl, plus the canvas positions of both link ends. XmlSerializer needs public classes
 * with parameterless constructors, which the implicit ones provide.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NetworkConfigurator
{
    [XmlRoot("Configuration")]
    public class Configuration
    {
        [XmlElement("ConfigurationAreaWidth")]
        public float ConfigurationAreaWidth { get; set; }
        [XmlElement("ConfigurationAreaHeight")]
        public float ConfigurationAreaHeight { get; set; }
        [XmlElement("ZoomScale")]
        public float ZoomScale { get; set; }
        [XmlElement("ToolboxControls")]
        public ToolboxControls ToolboxControls { get; set; }
        [XmlElement("LinkControls")]
        public LinkControls LinkControls { get; set; }
        /// <summary>
        /// The property is named FlowsObject but its element is Flows, so renaming the property
        /// keeps saved files readable, while changing the element name breaks them.
        /// </summary>
        [XmlElement("Flows")]
        public Flows FlowsObject { get; set; }
    }



    public class ToolboxControls
    {
        [XmlElement("PCs")]
        public PCs PCs { get; set; }

        [XmlElement("Switches")]
        public Switches Switches { get; set; }

        [XmlElement("Routers")]
        public Routers Routers { get; set; }


    }

    public class PCs
    {
        /// <summary>
        /// XmlElement on a list writes each item as its own PC element directly inside PCs, with no
        /// extra wrapping element.
        /// </summary>
        [XmlElement("PC")]
        public List<PCObject> PCsList { get; set; }

    }

    public class Switches
    {
        [XmlElement("Switch")]
        public List<SwitchObject> SwitchesList { get; set; }

    }

    public class Routers
    {
        [XmlElement("Router")]
        public List<RouterObject> RoutersList { get; set; }

    }

   



    public class LinkControls
    {
        [XmlElement("LinkControl")]
        public List<LinkControlObject> LinkControlsList { get; set; }
    }

    public class Flows
    {
        [XmlElement("Flow")]
        public List<FlowObject> FlowsList { get; set; }
    }


    public class FlowObject
    {
        public string Protocol { get; set; }
        public int SourceID { get; set; }
        public int DestinationID { get; set; }
        public float Throughput { get; set; }
        public string IsBidirectional { get; set; }
        public Path Path { get; set; }
    }

    public class Path
    { 
        /// <summary>
        /// Vertex elements sit directly inside Path in list order. Each one pairs an equipment ID
        /// with a port, the same pair that LinkControl matches against IDStart and PortIndexStart.
        /// </summary>
        [XmlElement("Vertex")]
        public List<Vertex> Value { get; set; }

        
    }

    public class Vertex
    {
        public int EquipmentID { get; set; }
        public int PortID { get; set; }
    }

    public class LinkControlObject
    {
        [XmlElement("LinkName")]
        public string LinkName { get; set; }
        /// <summary>
        /// Properties without an attribute are still serialized, as elements named after the
        /// property. As LinkControl sets them, -1 in an ID or port index means that end is not
        /// connected.
        /// </summary>
        public int IDStart { get; set; }
        public int IDEnd { get; set; }
        public int PortIndexStart { get; set; }
        public int PortIndexEnd { get; set; }
        [XmlElement("Bandwidth")]
        public float Bandwidth { get; set; }
        public float UsedBandwidth { get; set; }

        [XmlElement("IsStartConnected")]
        public bool IsStartConnected { get; set; }
        [XmlElement("IsEndConnected")]
        public bool IsEndConnected { get; set; }
        /// <summary>
        /// These positions are floats while Canvas coordinates are doubles, so saving narrows them.
        /// </summary>
        [XmlElement("StartCanvasLeft")]
        public float StartCanvasLeft { get; set; }
        [XmlElement("StartCanvasTop")]
        public float StartCanvasTop { get; set; }
        [XmlElement("EndCanvasLeft")]
        public float EndCanvasLeft { get; set; }
        [XmlElement("EndCanvasTop")]
        public float EndCanvasTop { get; set; }
        /// <summary>
        /// This is the link's shift among links running in parallel between the same equipment,
        /// where 0 is the unshifted position.
        /// </summary>
        public int Offset { get; set; }
    }

    public class ToolboxControlObject
    {    
        /// <summary>
        /// This ID is the value that IDStart, IDEnd and Vertex.EquipmentID refer to.
        /// </summary>
        [XmlElement("ID")]
        public int ID { get; set; }
        [XmlElement("ControlName")]
        public string ControlName { get; set; }
        [XmlElement("ImageSource")]
        public string ImageSource { get; set; }
        [XmlElement("CanvasLeft")]
        public float CanvasLeft { get; set; }
        [XmlElement("CanvasTop")]
        public float CanvasTop { get; set; }
    }

    public class PCObject : ToolboxControlObject
    {
        /// <summary>
        /// A PC has a single card, written as one NetworkInterfaceCard element, while a router
        /// writes a list of cards under NetworkInterfaceCards.
        /// </summary>
        [XmlElement("NetworkInterfaceCard")]
        public NetworkInterfaceCardObject NIC { get; set; }
    }

    public class NetworkInterfaceCardObject
    {
        public int Index { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
    }

    public class SwitchObject : ToolboxControlObject
    {
        public string MininetID { get; set; }
        public int NumberOfPorts { get; set; }
        public int NumberOfOccupiedPorts { get; set; }
    }

    public class RouterObject : ToolboxControlObject
    {
        [XmlElement("NetworkInterfaceCards")]
        public NetworkInterfaceCardsObject NetworkInterfaceCardsObject { get; set; }
    }

    public class NetworkInterfaceCardsObject
    {
        [XmlElement("NetworkInterfaceCard")]
        public List<NetworkInterfaceCardObject> NICs { get; set; }
    }
}
