/*
 * Reads design XML into a Configuration through XmlSerializer and checks where each value lands.
 * Every test goes through Read, which builds a new serializer and deserializes a string, so the
 * tests share no state. The first test reads a full design with one PC, one switch, one router,
 * one link and one flow. The second reads a design whose sections are all empty, and the third
 * reads XML with a different root element.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace NetworkConfigurator.Tests
{
    /// <summary>
    /// Opening a saved design: MainWindow.ReadXMLConfiguration reads what
    /// MainWindow.WriteConfiguration writes with XmlSerializer(typeof(Configuration)).
    /// </summary>
    public class ConfigurationSerializationTests
    {
        /// <summary>
        /// Element names and order as WriteConfiguration writes them.
        /// </summary>
        private const string SavedDesign = """
            <?xml version="1.0" encoding="utf-8"?>
            <Configuration>
            	<ConfigurationAreaWidth>1000</ConfigurationAreaWidth>
            	<ConfigurationAreaHeight>1500</ConfigurationAreaHeight>
            	<ZoomScale>1.20</ZoomScale>
            	<ToolboxControls>
            		<PCs>
            			<PC>
            				<ID>0</ID>
            				<ControlName>PC 0</ControlName>
            				<ImageSource>Images/pc.png</ImageSource>
            				<CanvasLeft>120.50</CanvasLeft>
            				<CanvasTop>80.00</CanvasTop>
            				<NetworkInterfaceCard>
            					<Index>0</Index>
            					<IPAddress>10.0.0.1</IPAddress>
            					<MACAddress>aa:bb:cc:dd:ee:01</MACAddress>
            				</NetworkInterfaceCard>
            			</PC>
            		</PCs>
            		<Switches>
            			<Switch>
            				<ID>1</ID>
            				<ControlName>Switch 1</ControlName>
            				<ImageSource>Images/switch.png</ImageSource>
            				<MininetID>00:00:00:00:00:00:00:01</MininetID>
            				<CanvasLeft>300.00</CanvasLeft>
            				<CanvasTop>90.00</CanvasTop>
            				<NumberOfPorts>24</NumberOfPorts>
            				<NumberOfOccupiedPorts>1</NumberOfOccupiedPorts>
            			</Switch>
            		</Switches>
            		<Routers>
            			<Router>
            				<ID>2</ID>
            				<ControlName>Router 2</ControlName>
            				<ImageSource>Images/router.png</ImageSource>
            				<CanvasLeft>500.00</CanvasLeft>
            				<CanvasTop>95.00</CanvasTop>
            				<NetworkInterfaceCards>
            					<NetworkInterfaceCard>
            						<Index>0</Index>
            						<IPAddress>192.168.0.1</IPAddress>
            						<MACAddress>12:34:56:78:91:20</MACAddress>
            					</NetworkInterfaceCard>
            					<NetworkInterfaceCard>
            						<Index>1</Index>
            						<IPAddress>192.168.0.2</IPAddress>
            						<MACAddress>12:34:56:78:91:21</MACAddress>
            					</NetworkInterfaceCard>
            				</NetworkInterfaceCards>
            			</Router>
            		</Routers>
            	</ToolboxControls>
            	<LinkControls>
            		<LinkControl>
            			<LinkName>LINK 0</LinkName>
            			<IDStart>0</IDStart>
            			<IDEnd>1</IDEnd>
            			<PortIndexStart>0</PortIndexStart>
            			<PortIndexEnd>3</PortIndexEnd>
            			<Bandwidth>100.00</Bandwidth>
            			<UsedBandwidth>25.50</UsedBandwidth>
            			<StartCanvasLeft>150.50</StartCanvasLeft>
            			<StartCanvasTop>110.00</StartCanvasTop>
            			<EndCanvasLeft>330.00</EndCanvasLeft>
            			<EndCanvasTop>120.00</EndCanvasTop>
            			<IsStartConnected>true</IsStartConnected>
            			<IsEndConnected>false</IsEndConnected>
            			<Offset>-1</Offset>
            		</LinkControl>
            	</LinkControls>
            	<Flows>
            		<Flow>
            			<Protocol>HTTP</Protocol>
            			<SourceID>0</SourceID>
            			<DestinationID>3</DestinationID>
            			<Throughput>25.5</Throughput>
            			<IsBidirectional>True</IsBidirectional>
            			<Path>
            				<Vertex>
            					<EquipmentID>0</EquipmentID>
            					<PortID>0</PortID>
            				</Vertex>
            				<Vertex>
            					<EquipmentID>1</EquipmentID>
            					<PortID>3</PortID>
            				</Vertex>
            				<Vertex>
            					<EquipmentID>1</EquipmentID>
            					<PortID>5</PortID>
            				</Vertex>
            				<Vertex>
            					<EquipmentID>3</EquipmentID>
            					<PortID>0</PortID>
            				</Vertex>
            			</Path>
            		</Flow>
            	</Flows>
            </Configuration>
            """;

        private static Configuration Read(string text)
        {
            // Deserialize returns object, so the result is cast. A StringReader lets the tests
            // pass XML text directly instead of a file.
            return (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(new StringReader(text));
        }

        [Fact]
        public void SavedDesign_ReadsBackWithEveryValueInPlace()
        {
            // SavedDesign is a raw string literal, and the indentation of its closing quotes is
            // removed from every line. The XML declaration therefore sits at the very first
            // character, which is the only place XML allows it.
            Configuration configuration = Read(SavedDesign);

            Assert.Equal(1000f, configuration.ConfigurationAreaWidth);
            Assert.Equal(1500f, configuration.ConfigurationAreaHeight);
            // Saved numbers carry trailing zeros, such as 1.20 here, and they must parse to the
            // same value as 1.2.
            Assert.Equal(1.2f, configuration.ZoomScale);

            // Assert.Single fails unless there is exactly one item, and it returns that item for
            // the checks that follow.
            PCObject pc = Assert.Single(configuration.ToolboxControls.PCs.PCsList);
            // Comparing several fields as one tuple puts all of them in the failure message when
            // any one differs.
            Assert.Equal((0, "PC 0", "Images/pc.png", 120.5f, 80f), (pc.ID, pc.ControlName, pc.ImageSource, pc.CanvasLeft, pc.CanvasTop));
            // A PC's single card sits directly in a NetworkInterfaceCard element and is read into
            // NIC. A router's cards are nested inside NetworkInterfaceCards.
            Assert.Equal((0, "10.0.0.1", "aa:bb:cc:dd:ee:01"), (pc.NIC.Index, pc.NIC.IPAddress, pc.NIC.MACAddress));

            SwitchObject sw = Assert.Single(configuration.ToolboxControls.Switches.SwitchesList);
            Assert.Equal((1, "Switch 1", "Images/switch.png", 300f, 90f), (sw.ID, sw.ControlName, sw.ImageSource, sw.CanvasLeft, sw.CanvasTop));
            // MininetID is read as text with its colons kept, not as a number.
            Assert.Equal(("00:00:00:00:00:00:00:01", 24, 1), (sw.MininetID, sw.NumberOfPorts, sw.NumberOfOccupiedPorts));

            RouterObject router = Assert.Single(configuration.ToolboxControls.Routers.RoutersList);
            Assert.Equal((2, "Router 2", "Images/router.png", 500f, 95f), (router.ID, router.ControlName, router.ImageSource, router.CanvasLeft, router.CanvasTop));
            // Assert.Collection takes one inspector per item, so it also checks that there are
            // exactly two cards and that they are in file order.
            Assert.Collection(router.NetworkInterfaceCardsObject.NICs,
                nic => Assert.Equal((0, "192.168.0.1", "12:34:56:78:91:20"), (nic.Index, nic.IPAddress, nic.MACAddress)),
                nic => Assert.Equal((1, "192.168.0.2", "12:34:56:78:91:21"), (nic.Index, nic.IPAddress, nic.MACAddress)));

            LinkControlObject link = Assert.Single(configuration.LinkControls.LinkControlsList);
            Assert.Equal(("LINK 0", 0, 1, 0, 3), (link.LinkName, link.IDStart, link.IDEnd, link.PortIndexStart, link.PortIndexEnd));
            Assert.Equal((100f, 25.5f), (link.Bandwidth, link.UsedBandwidth));
            // The link's end points are stored on their own, separately from the positions of the
            // devices they connect.
            Assert.Equal((150.5f, 110f, 330f, 120f), (link.StartCanvasLeft, link.StartCanvasTop, link.EndCanvasLeft, link.EndCanvasTop));
            // "true" and "false" are the lowercase boolean forms XmlSerializer reads. Offset -1
            // must keep its sign, because a negative Offset bends the link to the other side.
            Assert.Equal((true, false, -1), (link.IsStartConnected, link.IsEndConnected, link.Offset));

            FlowObject flow = Assert.Single(configuration.FlowsObject.FlowsList);
            Assert.Equal(("HTTP", 0, 3, 25.5f), (flow.Protocol, flow.SourceID, flow.DestinationID, flow.Throughput));
            // IsBidirectional keeps the text as written, here "True" with a capital letter.
            // bool.Parse accepts it because it ignores case.
            Assert.True(bool.Parse(flow.IsBidirectional));
            // Path.Value keeps the vertices in file order. Equipment 1 appears twice, at ports 3
            // and 5, so both the order and the repeated entries are checked.
            Assert.Equal(new[] { (0, 0), (1, 3), (1, 5), (3, 0) }, flow.Path.Value.ConvertAll(v => (v.EquipmentID, v.PortID)));
        }

        [Fact]
        public void EmptySections_GiveEmptyLists()
        {
            // Every section is a self-closing element with no items in it.
            Configuration configuration = Read("""
                <Configuration>
                	<ConfigurationAreaWidth>500</ConfigurationAreaWidth>
                	<ConfigurationAreaHeight>500</ConfigurationAreaHeight>
                	<ZoomScale>1.00</ZoomScale>
                	<ToolboxControls>
                		<PCs />
                		<Switches />
                		<Routers />
                	</ToolboxControls>
                	<LinkControls />
                	<Flows />
                </Configuration>
                """);

            // Assert.Empty also fails on null, so these checks prove that each of the five lists
            // exists as well as being empty.
            Assert.Empty(configuration.ToolboxControls.PCs.PCsList);
            Assert.Empty(configuration.ToolboxControls.Switches.SwitchesList);
            Assert.Empty(configuration.ToolboxControls.Routers.RoutersList);
            Assert.Empty(configuration.LinkControls.LinkControlsList);
            Assert.Empty(configuration.FlowsObject.FlowsList);
        }

        [Fact]
        public void AFileThatIsNoConfiguration_ThrowsInvalidOperationException()
        {
            // The root element Design does not match Configuration. XmlSerializer reports this
            // with InvalidOperationException rather than by returning null.
            Assert.Throws<InvalidOperationException>(() => Read("<Design><Width>500</Width></Design>"));
        }
    }
}
