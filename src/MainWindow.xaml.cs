/*
 * Lets the user open, resize, zoom and save a network design drawn on
 * configurationArea.DrawingArea, whose children (PC, Switch and Router devices plus LinkControl
 * links) and Flows list are the state every method here reads or rebuilds. Opening either
 * deserializes an XML file with XmlSerializer and rebuilds devices first, then links bound to
 * those devices by ID, then flows, or parses a Mininet text dump into a column of switches and a
 * column of hosts joined by links. Saving writes the same canvas back as XML with XmlWriter,
 * section by section. The static ConfigurationAreaControl.IsChanged flag enables the Save command
 * and triggers the save prompt before New, Open and closing; here it is cleared by a completed
 * save or by Reset. Reset empties the canvas, flows and IDGenerator before each import refills
 * them, and links can only be built once the devices they name are on the canvas.
 */
using Newtonsoft.Json;
using NetworkConfigurator.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace NetworkConfigurator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Side keys for IsValidSize: the top/bottom key makes it check and shift along Canvas.Top
        /// against the canvas height, and the left/right key does the same along Canvas.Left
        /// against the width. Its switch matches these exact values, so any other string makes it
        /// return true with nothing checked or moved.
        /// </summary>
        private const string DrawingAreaTopBottomSide = "TopBottom";

        private const string DrawingAreaLeftRightSide = "LeftRight";

        /// <summary>
        /// Elements are recognised as links by comparing element.GetType().Name with this value,
        /// and WriteConfiguration also uses it as the XML element name of each saved link, so it
        /// has to match the LinkControl class name exactly.
        /// </summary>
        public const string LinkControlName = "LinkControl";

        public const string ToolboxControlName = "ToolboxControl";

        public const String MouseStateBeforeEnter = "Mouse is in and was NOT previously pressed.";

        /*
         memorizeaza indexi mininet si id-ul corespunzator aplicatiei
         
         ex.daca intr-o configuratie de mininet avem switch-urile sn1, sn2 si host-urile h1, h2, h3
         dictionarul va fi 
            {
                ("sn1"=0), ("sn2"=1), ("h1",2), ("h2", 3), ("h3",4)
            }
         */
        private Dictionary<string, int> myAppIDEncoding;

        /// <summary>
        /// Path used by the Save command. Empty means the design has no file yet, and Save then
        /// falls back to the Save As dialog. SaveConfiguration and a successful XML open set it,
        /// and Reset clears it. A Mininet import leaves it empty, so the first save of an imported
        /// design asks for a path.
        /// </summary>
        private string lastSaveLocation = "";

        /// <summary>
        /// Wires each standard File command to an Executed handler that does the work and a
        /// CanExecute handler that WPF queries to enable or disable whatever invokes that command,
        /// including its default keyboard shortcut. IDGenerator is emptied so device IDs are
        /// allocated from a clean state, and the size boxes are kept in step with the canvas.
        /// </summary>
        public MainWindow()
        {
            // Has to run first, because configurationArea, the size boxes and the slider are
            // created from the XAML here, and the lines below use them.
            InitializeComponent();

            //Command bindings
            CommandBinding newCommandBinding = new CommandBinding(ApplicationCommands.New);
            CommandBinding saveCommandBinding = new CommandBinding(ApplicationCommands.Save);
            CommandBinding saveAsCommandBinding = new CommandBinding(ApplicationCommands.SaveAs);
            CommandBinding closeCommandBinding = new CommandBinding(ApplicationCommands.Close);
            CommandBinding openCommandBinding = new CommandBinding(ApplicationCommands.Open);

            // Bindings on the window handle these routed commands when they bubble up from any
            // element inside it.
            this.CommandBindings.Add(newCommandBinding);
            this.CommandBindings.Add(saveCommandBinding);
            this.CommandBindings.Add(saveAsCommandBinding);
            this.CommandBindings.Add(closeCommandBinding);
            this.CommandBindings.Add(openCommandBinding);

            newCommandBinding.Executed += NewCommandHandler;
            newCommandBinding.CanExecute += NewCommand_CanExecute;
            saveCommandBinding.Executed += SaveCommandHandler;
            saveCommandBinding.CanExecute += SaveCommand_CanExecute;
            saveAsCommandBinding.Executed += SaveAsCommandHandler;
            saveAsCommandBinding.CanExecute += SaveAsCommand_CanExecute;
            closeCommandBinding.Executed += CloseCommandHandler;
            closeCommandBinding.CanExecute += CloseCommand_CanExecute;
            openCommandBinding.Executed += OpenCommandHandler;
            openCommandBinding.CanExecute += OpenCommand_CanExecute;

            // Initialise ID generation assistant.
            IDGenerator.FreeAll();

            configurationArea.DrawingArea.SizeChanged += DrawingArea_SizeChanged;
        }

        /// <summary>
        /// The size boxes follow the canvas, which RearrangeArea, TrimExtraSpace and the imports
        /// resize by themselves; WriteConfiguration saves the boxes' text.
        /// </summary>
        private void DrawingArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            configAreaWidth.Text = configurationArea.DrawingArea.Width.ToString();
            configAreaHeight.Text = configurationArea.DrawingArea.Height.ToString();
        }

        /// <summary>
        /// Opening is allowed at any time, even with an empty canvas.
        /// </summary>
        private void OpenCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The command parameter picks the action: XML or Mininet opens a file, Help opens the
        /// manual, and any other value, including a missing or non-string one, does nothing. Before
        /// a file is opened, unsaved changes bring up a Yes/No/Cancel prompt: Yes saves first, No
        /// discards the design, and Cancel or dismissing the prompt leaves everything as it was.
        /// </summary>
        private void OpenCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            var param = e.Parameter as string;

            if (param == "XML" || param == "Mininet")
            {
                if (ConfigurationAreaControl.IsChanged == true)
                {
                    var messageBoxResult = MessageBox.Show("Do you want to save changes?", "Network Configurator", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    switch (messageBoxResult)
                    {
                        case MessageBoxResult.Yes:
                            // SaveConfiguration always shows the Save As dialog, even when the
                            // design already has a file, and clears IsChanged only when the user
                            // confirms that dialog.
                            SaveConfiguration();
                            // A cancelled save dialog leaves the design unsaved, so nothing opens.
                            if (ConfigurationAreaControl.IsChanged)
                            {
                                break;
                            }
                            if (param == "XML")
                            {
                                OpenXMLConfiguration();
                            }
                            else
                            {
                                OpenMininetConfiguration();
                            }
                            break;
                        case MessageBoxResult.No:
                            if (param == "XML")
                            {
                                OpenXMLConfiguration();
                            }
                            else
                            {
                                OpenMininetConfiguration();
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    if (param == "XML")
                    {
                        OpenXMLConfiguration();
                    }
                    else
                    {
                        OpenMininetConfiguration();
                    }
                }
            }
            else if(param == "Help")
            {
                // The relative path is resolved against the process's current working directory,
                // not the folder of the executable.
                System.Diagnostics.Process.Start(".\\User Manual.chm");
            }
        }

        /// <summary>
        /// Imports a Mininet text dump chosen by the user. Reset runs before parsing, so the import
        /// always starts from an empty canvas, a freed ID generator and no flows, and the previous
        /// design is gone once the dialog is confirmed. The result is marked as changed, so Save is
        /// enabled and the design is offered for saving before it is replaced or the window closes.
        /// </summary>
        private void OpenMininetConfiguration()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                FileName = "Configuration", // Default file name
                DefaultExt = ".txt", // Default file extension
                Filter = "Text documents (.txt)|*.txt" // Filter files by extension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    Reset();
                    ReadMininetConfiguration(dialog.FileName);
                    // Also reached after a failed read, since ReadMininetConfiguration handles its
                    // own errors and returns normally.
                    ConfigurationAreaControl.IsChanged = true;
                }
                catch (InvalidOperationException inv)
                {
                    MessageBox.Show(inv.Message, "Network Configurator", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Parses the dump in two passes. The first reads every line, numbers each host and switch
        /// name in myAppIDEncoding in order of appearance, and collects the links as sorted
        /// "name-ethN:name-ethM" strings. The second draws switches in a column at x=50 and hosts
        /// in a column at x=350, then builds one LinkControl per collected string, binds both its
        /// ends to the devices found by their numbers and registers it on their ports.
        /// </summary>
        private void ReadMininetConfiguration(string filePath)
        {
            List<string> links;
            int index = 0;


            links = new List<string>();
            // Recreated on each import, so names from an earlier file cannot resolve links in this
            // one.
            myAppIDEncoding = new Dictionary<string, int>();
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(System.IO.File.OpenRead(filePath));
                String line;

                // Lines whose first token matches neither pattern, empty lines included, are
                // skipped. Both patterns may match anywhere inside the token, not only at its
                // start, and the host pattern is tried first.
                while ((line = sr.ReadLine()) != null)
                {
                    String[] split = line.Split(' ');

                    if (Regex.Matches(split[0], "h[0-9]").Count > 0)//HOST explicit definitie
                    {
                        // A repeated name keeps a single dictionary entry holding the newer
                        // number, while index still advances for every matching line.
                        myAppIDEncoding[split[0]] = index++;

                        String[] linkItems = split[1].Split(':');
                        // Sorting the two ends gives a link one spelling whichever side listed it:
                        // "h1-eth0:CS1-eth2" and "CS1-eth2:h1-eth0" both become
                        // "CS1-eth2:h1-eth0", which the Contains check below relies on. A token
                        // without ':' has no second item and throws at linkItems[1].
                        Array.Sort(linkItems);
                        links.Add(linkItems[0] + ":" + linkItems[1]);
                    }
                    else if (Regex.Matches(split[0], "CS[0-9]").Count > 0)//Switch explicit definitie
                    {
                        myAppIDEncoding[split[0]] = index++;

                        // Tokens 0 to 2 of a switch line are not read as links; every token from
                        // index 3 on is read as one link.
                        for (int i = 3; i < split.Length; i++)
                        {
                            String[] linkItems = split[i].Split(':');
                            Array.Sort(linkItems);
                            // A link string already collected is not added a second time from a
                            // switch line.
                            if (!links.Contains(linkItems[0] + ":" + linkItems[1]))
                            {
                                links.Add(linkItems[0] + ":" + linkItems[1]);
                            }
                        }
                    }
                }

                // Height grows by 500 for every full four counted names, by integer division: 3
                // names keep 500, and 9 names give 500 + 500 * 2 = 1500. The width stays at the
                // 500 that Reset set.
                configurationArea.DrawingArea.Height = 500 + 500 * (index / 4);
                // Switches and hosts keep separate counters, so each column starts at y=50 and
                // steps down 150 per device; the third host, for example, sits at 2 * 150 + 50 =
                // 350.
                int h_index = 0; int cs_index = 0;
                // Controls are created in the dictionary's enumeration order. The links below look
                // each device up with FindToolboxControlByID(myAppIDEncoding[name]), so this
                // relies on every control's ID equalling its number in the dictionary.
                foreach (KeyValuePair<string, int> item in myAppIDEncoding)
                {
                    // Only the first character picks the device kind, 'C' for a Switch and 'h' for
                    // a PC. A name that matched a pattern but starts with any other character is
                    // numbered yet never drawn.
                    switch (item.Key[0])
                    {
                        case 'C':
                            // Only switches get a MininetID, built from the name by
                            // ParseMininetID; hosts are given just their name.
                            Switch cs = new Switch
                            {
                                ControlName = item.Key,
                                MininetID = ParseMininetID(item.Key)
                            };
                            Canvas.SetLeft(cs, 50);
                            Canvas.SetTop(cs, (cs_index++ * 150) + 50);
                            configurationArea.DrawingArea.Children.Add(cs);
                            break;
                        case 'h':
                            PC pc = new PC()
                            {
                                ControlName = item.Key
                            };
                            Canvas.SetLeft(pc, 350);
                            Canvas.SetTop(pc, (h_index++ * 150) + 50);
                            configurationArea.DrawingArea.Children.Add(pc);
                            break;
                    }
                }

                // The links are built inside the try block, so a link that names a node the
                // import did not draw is reported like any other error in the file.
                for (int i = 0; i < links.Count; i++)
                {
                    // Each stored string splits into two "name-ethN" ends, and the port index is
                    // the number after the first three characters of the interface part, minus 1.
                    // "CS1-eth2" gives name CS1 and port 1, while "h1-eth0" gives port -1, which
                    // the PC case below replaces with 0.
                    String[] l = links[i].Split(':');
                    String[] endpoint = l[0].Split('-');

                    // Every imported link gets a fixed bandwidth of 100, no usage, both ends
                    // marked as connected, and a name from its position in the list, such as "LINK
                    // 0".
                    LinkControl lc = new LinkControl()
                    {
                        LinkName = "LINK " + i,
                        IDStart = myAppIDEncoding[endpoint[0]],
                        PortIndexStart = int.Parse(endpoint[1].Substring(3)) - 1,
                        Bandwidth = 100,
                        UsedBandwidth = 0,
                        IsStartConnected = true,
                        IsEndConnected = true
                    };

                    endpoint = l[1].Split('-');

                    lc.IDEnd = myAppIDEncoding[endpoint[0]];
                    lc.PortIndexEnd = int.Parse(endpoint[1].Substring(3)) - 1;

                    Binding binding;
                    ToolboxControl tc = FindToolboxControlByID(lc.IDStart);

                    // The start end's Canvas.Left is bound to the device's Canvas.Left through
                    // OffsetConverter, with half the device width as the converter parameter, so
                    // the end moves whenever the device moves. TwoWay mode also writes a change
                    // made to the end back to the device through the converter.
                    binding = new Binding()
                    {
                        Source = tc,
                        Path = new PropertyPath(Canvas.LeftProperty),
                        Mode = BindingMode.TwoWay,
                        Converter = new OffsetConverter(),
                        ConverterParameter = tc.Width / 2
                    };
                    lc.start.SetBinding(Canvas.LeftProperty, binding);

                    binding = new Binding()
                    {
                        Source = tc,
                        Path = new PropertyPath(Canvas.TopProperty),
                        Mode = BindingMode.TwoWay,
                        Converter = new OffsetConverter(),
                        ConverterParameter = tc.Height / 2
                    };
                    lc.start.SetBinding(Canvas.TopProperty, binding);

                    // Registers the link on the device where it starts. The match is on the exact
                    // runtime type name, so an instance of a class derived from these controls
                    // would not be registered.
                    switch (tc.GetType().Name)
                    {
                        case "PC":
                            (tc as PC).InterfaceCard.PluggedLink = lc;
                            // A PC's single card is port 0, whatever ethN the host used.
                            lc.PortIndexStart = 0;
                            break;
                        case "Switch":
                            Switch sw = (tc as Switch);
                            // Each link end counts as one occupied port. PortsList is written by
                            // index, not appended to, so it must already hold a slot at
                            // PortIndexStart; a port number outside the list throws and is
                            // reported by the catch below.
                            sw.NumberOfOccupiedPorts++;
                            sw.PortsList[lc.PortIndexStart] = lc;
                            break;
                        // A router's card is picked by its position in InterfaceCards, so the port
                        // index must fall inside that collection.
                        case "Router":
                            (tc as Router).InterfaceCards[lc.PortIndexStart].PluggedLink = lc;
                            break;
                    }

                    // The end is resolved, bound and registered exactly like the start, against
                    // the device at the other end of the link.
                    tc = FindToolboxControlByID(lc.IDEnd);

                    binding = new Binding()
                    {
                        Source = tc,
                        Path = new PropertyPath(Canvas.LeftProperty),
                        Mode = BindingMode.TwoWay,
                        Converter = new OffsetConverter(),
                        ConverterParameter = tc.Width / 2
                    };
                    lc.end.SetBinding(Canvas.LeftProperty, binding);

                    binding = new Binding()
                    {
                        Source = tc,
                        Path = new PropertyPath(Canvas.TopProperty),
                        Mode = BindingMode.TwoWay,
                        Converter = new OffsetConverter(),
                        ConverterParameter = tc.Height / 2
                    };
                    lc.end.SetBinding(Canvas.TopProperty, binding);

                    // A link between two switches adds one occupied port on each of them, once
                    // here and once for the start.
                    switch (tc.GetType().Name)
                    {
                        case "PC":
                            (tc as PC).InterfaceCard.PluggedLink = lc;
                            lc.PortIndexEnd = 0;
                            break;
                        case "Switch":
                            (tc as Switch).NumberOfOccupiedPorts++;
                            (tc as Switch).PortsList[lc.PortIndexEnd] = lc;
                            break;
                        case "Router":
                            (tc as Router).InterfaceCards[lc.PortIndexEnd].PluggedLink = lc;
                            break;
                    }

                    // Added only after both ends are bound and registered, so
                    // LinkControl.SetMyOffset is called with the link already on the canvas.
                    configurationArea.DrawingArea.Children.Add(lc);
                    LinkControl.SetMyOffset(lc);
                }
            }
            catch (IOException)
            {
                // Errors are shown and not rethrown, so the caller carries on as after a
                // successful import. An error raised part-way through keeps the devices and links
                // already added.
                MessageBox.Show("An IO exception occured", "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown exception occured.", "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The reader is closed in every case. Because the whole drawing pass sits inside
                // the try, the file stays open until the links are built.
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /*Sirul trecut ca parametru deriva din sirul <HOST_INDEX>-eth0 
         sau <SWITCH_INDEX>-eth0 =-> trebuie tratat acest sir astfel incat sa se reformeze MAC Address-ul
        HOST_INDEX si SWITCH_INDEX reprezinta indexul switch-ului/host-ului in configuratia mininet initiala*/
        private string ParseMininetID(string name)
        {
            // The first two characters of the name are dropped and the rest is read as a string of
            // decimal digits. Pairs are taken from the right, so "CS123" gives
            // "00:00:00:00:00:00:01:23".
            StringBuilder numbers = new StringBuilder(name.Substring(2));
            // Output is built from right to left. Each loop step prepends a pair with a leading
            // ':', padding a single leftover character with '0' and an empty remainder with "00",
            // so the loop always yields seven groups.
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < 7; i++)
            {
                if (numbers.Length > 1)
                {
                    stringBuilder.Insert(0, ":" + numbers[numbers.Length - 2] + numbers[numbers.Length - 1]);
                    numbers.Remove(numbers.Length - 2, 2);
                }
                else if (numbers.Length > 0)
                {
                    stringBuilder.Insert(0, ":" + "0" + numbers[numbers.Length - 1]);
                    numbers.Remove(numbers.Length - 1, 1);
                }
                else
                {
                    stringBuilder.Insert(0, ":" + "00");
                }
            }

            // The eighth and leftmost group is added without a colon. Anything left in front of
            // the last two characters here is dropped, so only the rightmost 16 characters
            // survive, and a 17-digit number loses its first digit.
            if (numbers.Length > 1)
            {
                stringBuilder.Insert(0, numbers.ToString(numbers.Length - 2, 2));
            }
            else if (numbers.Length > 0)
            {
                stringBuilder.Insert(0, "0" + numbers[numbers.Length - 1]);
            }
            else
            {
                stringBuilder.Insert(0, "00");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Imports a saved XML design. The file is deserialized before Reset, so a file that fails
        /// to parse leaves the current design on screen. The rebuild order matters: devices first,
        /// then the ID generator, then links, which look their devices up by ID, then flows, which
        /// name devices by ID. Here only InvalidOperationException, the type XmlSerializer raises
        /// for malformed or mismatched XML, is shown to the user.
        /// </summary>
        private void OpenXMLConfiguration()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                FileName = "Configuration", // Default file name
                DefaultExt = ".xml", // Default file extension
                Filter = "Text documents (.xml)|*.xml" // Filter files by extension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    Configuration configuration = ReadXMLConfiguration(dialog.FileName);
                    // Reset configuration area.
                    Reset();
                    // The boxes are filled directly because SizeChanged fires only when the size
                    // actually changes, which it does not when the file's canvas matches the 500
                    // by 500 that Reset left.
                    configAreaWidth.Text = configuration.ConfigurationAreaWidth.ToString();
                    configAreaHeight.Text = configuration.ConfigurationAreaHeight.ToString();
                    configurationArea.DrawingArea.Height = configuration.ConfigurationAreaHeight;
                    configurationArea.DrawingArea.Width = configuration.ConfigurationAreaWidth;
                    uiScaleSlider.Value = configuration.ZoomScale;
                    // Create control toolbox models.
                    foreach (PCObject pc in configuration.ToolboxControls.PCs.PCsList)
                    {
                        // PCs are rebuilt with their saved ID and card. The card's PluggedLink
                        // stays unset until the link pass below plugs the links in.
                        PC newPcControl = new PC()
                        {
                            ID = pc.ID,
                            ControlName = pc.ControlName,
                            ImageSource = pc.ImageSource,
                            InterfaceCard = new NetworkInterfaceCard()
                            {
                                Index = pc.NIC.Index,
                                IPAddress = pc.NIC.IPAddress,
                                MACAddress = pc.NIC.MACAddress,
                            }
                        };
                        Canvas.SetLeft(newPcControl, pc.CanvasLeft);
                        Canvas.SetTop(newPcControl, pc.CanvasTop);
                        configurationArea.DrawingArea.Children.Add(newPcControl);
                    }
                    foreach (SwitchObject sw in configuration.ToolboxControls.Switches.SwitchesList)
                    {
                        // NumberOfOccupiedPorts is taken from the file rather than recounted, and
                        // PortsList is replaced by NumberOfPorts empty slots so the link pass can
                        // put each link at its port index.
                        Switch newSwitchControl = new Switch()
                        {
                            ID = sw.ID,
                            ControlName = sw.ControlName,
                            ImageSource = sw.ImageSource,
                            MininetID = sw.MininetID,
                            NumberOfOccupiedPorts = sw.NumberOfOccupiedPorts,
                            NumberOfPorts = sw.NumberOfPorts,
                            PortsList = new List<LinkControl>(),
                        };
                        for (int i = 0; i < newSwitchControl.NumberOfPorts; i++)
                        {
                            newSwitchControl.PortsList.Add(null);
                        }

                        Canvas.SetLeft(newSwitchControl, sw.CanvasLeft);
                        Canvas.SetTop(newSwitchControl, sw.CanvasTop);
                        configurationArea.DrawingArea.Children.Add(newSwitchControl);
                    }
                    foreach (RouterObject router in configuration.ToolboxControls.Routers.RoutersList)
                    {
                        // Cards are added in file order, and links later pick a router card by its
                        // position in this collection, so a link's port index refers to that
                        // position and not to the card's Index value.
                        Router newRouter = new Router()
                        {
                            ID = router.ID,
                            ControlName = router.ControlName,
                            ImageSource = router.ImageSource,
                            InterfaceCards = new System.Collections.ObjectModel.ObservableCollection<NetworkInterfaceCard>()
                        };
                        foreach (NetworkInterfaceCardObject nic in router.NetworkInterfaceCardsObject.NICs)
                        {
                            newRouter.InterfaceCards.Add(new NetworkInterfaceCard()
                            {
                                Index = nic.Index,
                                IPAddress = nic.IPAddress,
                                MACAddress = nic.MACAddress
                            });
                        }

                        Canvas.SetLeft(newRouter, router.CanvasLeft);
                        Canvas.SetTop(newRouter, router.CanvasTop);
                        configurationArea.DrawingArea.Children.Add(newRouter);
                    }
                    // The constructors above took IDs of their own; the generator now holds the
                    // loaded IDs instead, so a device dropped later gets a free one.
                    IDGenerator.FreeAll();
                    // Only devices are on the canvas at this point, because Reset emptied it and
                    // links are added afterwards; this foreach casts every child to ToolboxControl
                    // and relies on that order.
                    foreach (ToolboxControl control in configurationArea.DrawingArea.Children)
                    {
                        IDGenerator.TakeID(control.ID);
                    }
                    // Create control link models.
                    foreach (LinkControlObject link in configuration.LinkControls.LinkControlsList)
                    {
                        // Offset and the connection flags are restored from the file. Each end is
                        // then either bound to a device or placed at its saved coordinates.
                        LinkControl linkControl = new LinkControl()
                        {
                            LinkName = link.LinkName,
                            IDStart = link.IDStart,
                            IDEnd = link.IDEnd,
                            PortIndexStart = link.PortIndexStart,
                            PortIndexEnd = link.PortIndexEnd,
                            Bandwidth = link.Bandwidth,
                            UsedBandwidth = link.UsedBandwidth,
                            IsStartConnected = link.IsStartConnected,
                            IsEndConnected = link.IsEndConnected,
                            Offset = link.Offset
                        };

                        //Initialize binding for link if it is connected.
                        if (linkControl.IsStartConnected)
                        {
                            // A connected start is bound and registered as in the Mininet import,
                            // except that no occupied-port count changes, since that value was
                            // loaded with the switch.
                            ToolboxControl tc = FindToolboxControlByID(linkControl.IDStart);

                            Binding startBind = new Binding()
                            {
                                Source = tc,
                                Path = new PropertyPath(Canvas.LeftProperty),
                                Mode = BindingMode.TwoWay,
                                Converter = new OffsetConverter(),
                                ConverterParameter = tc.Width / 2
                            };
                            linkControl.start.SetBinding(Canvas.LeftProperty, startBind);

                            startBind = new Binding()
                            {
                                Source = tc,
                                Path = new PropertyPath(Canvas.TopProperty),
                                Mode = BindingMode.TwoWay,
                                Converter = new OffsetConverter(),
                                ConverterParameter = tc.Height / 2
                            };
                            linkControl.start.SetBinding(Canvas.TopProperty, startBind);

                            switch(tc.GetType().Name)
                            {
                                case "PC":
                                    (tc as PC).InterfaceCard.PluggedLink = linkControl;
                                    break;
                                case "Switch":
                                    (tc as Switch).PortsList[linkControl.PortIndexStart] = linkControl;
                                    break;
                                case "Router":
                                    (tc as Router).InterfaceCards[linkControl.PortIndexStart].PluggedLink = linkControl;
                                    break;
                            }
                        }
                        else
                        {
                            // A loose end has no device to follow, so it is placed where it was
                            // saved.
                            Canvas.SetLeft(linkControl.start, link.StartCanvasLeft);
                            Canvas.SetTop(linkControl.start, link.StartCanvasTop);
                        }

                        if (linkControl.IsEndConnected)
                        {
                            ToolboxControl tc = FindToolboxControlByID(linkControl.IDEnd);

                            Binding endBind = new Binding()
                            {
                                Source = tc,
                                Path = new PropertyPath(Canvas.LeftProperty),
                                Mode = BindingMode.TwoWay,
                                Converter = new OffsetConverter(),
                                ConverterParameter = tc.Width / 2
                            };
                            linkControl.end.SetBinding(Canvas.LeftProperty, endBind);

                            endBind = new Binding()
                            {
                                Source = tc,
                                Path = new PropertyPath(Canvas.TopProperty),
                                Mode = BindingMode.TwoWay,
                                Converter = new OffsetConverter(),
                                ConverterParameter = tc.Height / 2
                            };
                            linkControl.end.SetBinding(Canvas.TopProperty, endBind);

                            switch (tc.GetType().Name)
                            {
                                case "PC":
                                    (tc as PC).InterfaceCard.PluggedLink = linkControl;
                                    break;
                                case "Switch":
                                    (tc as Switch).PortsList[linkControl.PortIndexEnd] = linkControl;
                                    break;
                                case "Router":
                                    (tc as Router).InterfaceCards[linkControl.PortIndexEnd].PluggedLink = linkControl;
                                    break;
                            }
                        }
                        else
                        {
                            Canvas.SetLeft(linkControl.end, link.EndCanvasLeft);
                            Canvas.SetTop(linkControl.end, link.EndCanvasTop);
                        }

                        configurationArea.DrawingArea.Children.Add(linkControl);
                    }
                    // Create configuration area flows
                    configurationArea.Flows = new List<Flow>();
                    foreach (FlowObject flow in configuration.FlowsObject.FlowsList)
                    {
                        // Each vertex becomes an (equipment ID, port ID) tuple in file order, the
                        // same pair that WriteConfiguration saves from Item1 and Item2.
                        List<Tuple<int, int>> path = new List<Tuple<int, int>>();
                        foreach (Vertex vertex in flow.Path.Value)
                        {
                            path.Add(new Tuple<int, int>(vertex.EquipmentID, vertex.PortID));
                        }
                        // Source and Destination are resolved among the devices now on the canvas,
                        // and either is null when no device has its ID. IsBidirectional goes
                        // through Boolean.Parse, which accepts "True" or "true" in any casing and
                        // throws on other text.
                        configurationArea.Flows.Add(new Flow
                        {
                            Protocol = flow.Protocol,
                            Source = FindToolboxControlByID(flow.SourceID),
                            Destination = FindToolboxControlByID(flow.DestinationID),
                            Throughput = flow.Throughput,
                            IsBidirectional = Boolean.Parse(flow.IsBidirectional),
                            PathList = path
                        });
                    }
                    // Save writes back to the opened file.
                    lastSaveLocation = dialog.FileName;
                }
                catch (InvalidOperationException inv)
                {
                    MessageBox.Show(inv.Message, "Network Configurator", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        /// <summary>
        /// Scans the canvas children in order and returns the first device whose ID matches, or
        /// null when none does; links and other non-device children are skipped. Every link and
        /// flow rebuild in this window resolves its devices through this scan.
        /// </summary>
        public ToolboxControl FindToolboxControlByID(int ID)
        {
            foreach (var element in configurationArea.DrawingArea.Children)
            {
                if(element is ToolboxControl)
                {
                    ToolboxControl tc = element as ToolboxControl;
                    if(tc.ID == ID)
                    {
                        return tc;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The whole file is read into memory before deserializing, and errors from reading it are
        /// not caught here. A deserialization failure is rethrown as a new
        /// InvalidOperationException or Exception that carries only the original message text.
        /// </summary>
        private Configuration ReadXMLConfiguration(string fileName)
        {
            // Creates an instance of the XmlSerializer class; specifies the type of object to deserialize.
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

            // Read text from configuration file.
            String text = System.IO.File.ReadAllText(fileName);

            TextReader reader = new StringReader(text);
            Configuration config;
            try
            {
                config = (Configuration)serializer.Deserialize(reader);
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException(e.Message);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return config;
        }

        #region Button Events

        /// <summary>
        /// Closing is always allowed; this handler shows no prompt itself.
        /// </summary>
        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Window.Close raises the Closing event first, and a handler there can still cancel
            // the close.
            Close();
        }

        private void SaveAsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Save As always asks for a path, even when the design already has one.
            SaveConfiguration();
        }

        private void SaveAsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever the canvas has any child, device or link, whether or not there are
            // unsaved changes.
            if (configurationArea.DrawingArea.Children.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only while the shared IsChanged flag is set.
            e.CanExecute = (ConfigurationAreaControl.IsChanged) ? true : false;
        }

        private void SaveCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // A design without a file goes through the Save As dialog. Otherwise it is written
            // straight to the remembered path with no dialog.
            if (lastSaveLocation == "")
            {
                SaveConfiguration();
            }
            else
            {
                WriteConfiguration(lastSaveLocation);
                ConfigurationAreaControl.IsChanged = false;
            }
        }

        private void NewCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // New is offered only when the canvas has something on it.
            if (configurationArea.DrawingArea.Children.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Clears the canvas for a new design. With unsaved changes the user chooses: Yes saves
        /// first, No discards, and Cancel, which no case matches, keeps the design.
        /// </summary>
        private void NewCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (ConfigurationAreaControl.IsChanged == true)
            {
                var messageBoxResult = MessageBox.Show("Do you want to save changes?", "Network Configurator", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (messageBoxResult)
                {
                    case MessageBoxResult.Yes:
                        SaveConfiguration();
                        // A cancelled save dialog leaves the design unsaved, so it is kept.
                        if (!ConfigurationAreaControl.IsChanged)
                        {
                            Reset();
                        }
                        break;
                    case MessageBoxResult.No:
                        Reset();
                        break;
                }
            }
            else
            {
                Reset();
            }
        }

        #endregion

        #region FILE MANAGEMENT
        /// <summary>
        /// Returns the window to an empty 500 by 500 design at zoom 1, with no file and no unsaved
        /// changes. Both imports call it before rebuilding, so whatever they fill is cleared here.
        /// </summary>
        private void Reset()
        {
            // Clear configuration area.
            configurationArea.DrawingArea.Children.Clear();
            // Reset dimensions.
            configurationArea.DrawingArea.Height = 500;
            configurationArea.DrawingArea.Width = 500;
            // Reset dimensions fields.
            configAreaHeight.Text = "500";
            configAreaWidth.Text = "500";
            configurationArea.DrawingArea.Height = 500;
            // Clear flows.
            configurationArea.Flows.Clear();
            // Reset scale
            uiScaleSlider.Value = 1;
            // Reset flags.
            ConfigurationAreaControl.IsChanged = false;
            // Reset last save location.
            lastSaveLocation = "";
            // Reset ID generator.
            IDGenerator.FreeAll();
            // NumberOfLinks is static on LinkControl, so it outlives the cleared canvas unless it
            // is zeroed here.
            LinkControl.NumberOfLinks = 0;
        }

        /* Save configuration opens the file command box, and calls write configuration */
        private void SaveConfiguration()
        {
            // Suggests the name "Configuration", with .xml added by default. Callers tell a
            // cancelled dialog from a finished save by checking IsChanged afterwards, since it is
            // cleared only when the user confirms.
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog()
            {
                FileName = "Configuration", // Default file name
                DefaultExt = ".xml", // Default file extension
                Filter = "Text documents (.xml)|*.xml" // Filter files by extension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                WriteConfiguration(dialog.FileName);
                lastSaveLocation = dialog.FileName;
                ConfigurationAreaControl.IsChanged = false;
            }

        }

        /*Writes the specified XML file using the XMLWriter*/
        private void WriteConfiguration(string fileName)
        {
            // Writes one Configuration document: sizes and zoom, then ToolboxControls with PCs,
            // Switches and Routers sections, then LinkControls, then Flows. The loader reads these
            // files back through XmlSerializer into Configuration, so element names and nesting
            // here have to stay in step with those classes. XmlWriter.Create creates the file or
            // overwrites an existing one.
            XmlWriterSettings writerSettings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "\t"
            };
            XmlWriter writer = XmlWriter.Create(fileName, writerSettings);
            writer.WriteStartElement("Configuration");
            writer.WriteElementString("ConfigurationAreaWidth", configAreaWidth.Text);
            writer.WriteElementString("ConfigurationAreaHeight", configAreaHeight.Text);
            // Numbers are written with the invariant culture, the only form XmlSerializer reads
            // back.
            writer.WriteElementString("ZoomScale", uiScaleSlider.Value.ToString("F", CultureInfo.InvariantCulture));
            // Children are walked once per section, so each section lists its kind in canvas
            // order, and a child of any other type is not written.
            var elements = configurationArea.DrawingArea.Children;

            // ToolBoxControls
            writer.WriteStartElement("ToolboxControls");
            // PCs
            writer.WriteStartElement("PCs");
            foreach (var element in elements)
            {
                // Matched by exact runtime type name, as in the loaders.
                if (element.GetType().Name == typeof(PC).Name)
                {
                    PC pc = element as PC;
                    writer.WriteStartElement("PC");
                    writer.WriteElementString("ID", pc.ID.ToString());
                    writer.WriteElementString("ControlName", pc.ControlName);
                    writer.WriteElementString("ImageSource", pc.ImageSource);
                    // The "F" format keeps two decimals, so positions are rounded on save: a
                    // Canvas.Left of 123.456 is written as 123.46.
                    writer.WriteElementString("CanvasLeft", Canvas.GetLeft(pc).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("CanvasTop", Canvas.GetTop(pc).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteStartElement("NetworkInterfaceCard");
                    writer.WriteElementString("Index", pc.InterfaceCard.Index.ToString());
                    writer.WriteElementString("IPAddress", pc.InterfaceCard.IPAddress);
                    writer.WriteElementString("MACAddress", pc.InterfaceCard.MACAddress);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Switches
            writer.WriteStartElement("Switches");
            foreach (var element in elements)
            {
                if (element.GetType().Name == typeof(Switch).Name)
                {
                    Switch sw = element as Switch;
                    writer.WriteStartElement("Switch");
                    writer.WriteElementString("ID", sw.ID.ToString());
                    writer.WriteElementString("ControlName", sw.ControlName);
                    writer.WriteElementString("ImageSource", sw.ImageSource);
                    writer.WriteElementString("MininetID", sw.MininetID);
                    writer.WriteElementString("CanvasLeft", Canvas.GetLeft(sw).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("CanvasTop", Canvas.GetTop(sw).ToString("F", CultureInfo.InvariantCulture));
                    // NumberOfPorts sets how many empty port slots the loader creates; the links
                    // on those ports are not saved here and come back from the LinkControls
                    // section.
                    writer.WriteElementString("NumberOfPorts", sw.NumberOfPorts.ToString());
                    writer.WriteElementString("NumberOfOccupiedPorts", sw.NumberOfOccupiedPorts.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Routers
            writer.WriteStartElement("Routers");
            foreach (var element in elements)
            {
                if (element.GetType().Name == typeof(Router).Name)
                {
                    Router router = element as Router;
                    writer.WriteStartElement("Router");
                    writer.WriteElementString("ID", router.ID.ToString());
                    writer.WriteElementString("ControlName", router.ControlName);
                    writer.WriteElementString("ImageSource", router.ImageSource);
                    writer.WriteElementString("CanvasLeft", Canvas.GetLeft(router).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("CanvasTop", Canvas.GetTop(router).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteStartElement("NetworkInterfaceCards");
                    foreach (NetworkInterfaceCard nic in router.InterfaceCards)
                    {
                        writer.WriteStartElement("NetworkInterfaceCard");
                        writer.WriteElementString("Index", nic.Index.ToString());
                        writer.WriteElementString("IPAddress", nic.IPAddress);
                        writer.WriteElementString("MACAddress", nic.MACAddress);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();

            // LinkControls
            writer.WriteStartElement("LinkControls");
            foreach (var element in elements)
            {
                if (element.GetType().Name == LinkControlName)
                {
                    LinkControl linkControl = element as LinkControl;
                    writer.WriteStartElement(LinkControlName);
                    writer.WriteElementString("LinkName", linkControl.LinkName);
                    writer.WriteElementString("IDStart", linkControl.IDStart.ToString());
                    writer.WriteElementString("IDEnd", linkControl.IDEnd.ToString());
                    writer.WriteElementString("PortIndexStart", linkControl.PortIndexStart.ToString());
                    writer.WriteElementString("PortIndexEnd", linkControl.PortIndexEnd.ToString());
                    // Bandwidth values are rounded to two decimals the same way.
                    writer.WriteElementString("Bandwidth", linkControl.Bandwidth.ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("UsedBandwidth", linkControl.UsedBandwidth.ToString("F", CultureInfo.InvariantCulture));
                    // Both end positions are saved for every link, but the loader uses them only
                    // for an end that is not connected; a connected end takes its position from
                    // its device through the binding.
                    writer.WriteElementString("StartCanvasLeft", Canvas.GetLeft(linkControl.start).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("StartCanvasTop", Canvas.GetTop(linkControl.start).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("EndCanvasLeft", Canvas.GetLeft(linkControl.end).ToString("F", CultureInfo.InvariantCulture));
                    writer.WriteElementString("EndCanvasTop", Canvas.GetTop(linkControl.end).ToString("F", CultureInfo.InvariantCulture));
                    // Lowercased because XmlSerializer reads a bool only as "true", "false", "1"
                    // or "0", while bool.ToString gives "True" or "False".
                    writer.WriteElementString("IsStartConnected", linkControl.IsStartConnected.ToString().ToLower());
                    writer.WriteElementString("IsEndConnected", linkControl.IsEndConnected.ToString().ToLower());
                    writer.WriteElementString("Offset", linkControl.Offset.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Flows
            writer.WriteStartElement("Flows");
            // Every flow needs a Source and a Destination here, since both IDs are read without a
            // null check.
            foreach (var flow in configurationArea.Flows)
            {
                writer.WriteStartElement("Flow");
                writer.WriteElementString("Protocol", flow.Protocol);
                writer.WriteElementString("SourceID", flow.Source.ID.ToString());
                writer.WriteElementString("DestinationID", flow.Destination.ID.ToString());
                // Throughput uses the invariant culture without "F", so it is not rounded to two
                // decimals like the other numbers.
                writer.WriteElementString("Throughput", flow.Throughput.ToString(CultureInfo.InvariantCulture));
                // Written as "True" or "False"; the loader reads it back with Boolean.Parse, which
                // accepts that casing.
                writer.WriteElementString("IsBidirectional", flow.IsBidirectional.ToString());
                // Path
                writer.WriteStartElement("Path");
                // Vertices keep their order, each written as EquipmentID from Item1 and PortID
                // from Item2.
                foreach (var vertex in flow.PathList)
                {
                    writer.WriteStartElement("Vertex");
                    writer.WriteElementString("EquipmentID", vertex.Item1.ToString());
                    writer.WriteElementString("PortID", vertex.Item2.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            // Close flushes the buffered output and releases the file.
            writer.Close();
        }

        #endregion

        /* Slider event that resets the zoom scale to default on double click. */
        public void UiScaleSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((Slider)sender).Value = 1;
            // The zoom is saved with the design, so resetting it counts as an unsaved change.
            ConfigurationAreaControl.IsChanged = true;
        }

        private void SliderMinus_Click(object sender, RoutedEventArgs e)
        {
            // Each click steps the zoom by 0.2, from 1.0 to 0.8 for example; the slider keeps the
            // value within its own Minimum and Maximum.
            uiScaleSlider.Value -= 0.2;
            ConfigurationAreaControl.IsChanged = true;
        }

        private void SliderPlus_Click_1(object sender, RoutedEventArgs e)
        {
            uiScaleSlider.Value += 0.2;
            ConfigurationAreaControl.IsChanged = true;
        }

        private void WidthTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter applies the typed width; other keys just edit the text.
            if (e.Key != Key.Return)
            {
                return;
            }
            TextBox t = (sender as TextBox);
            ValidateConfigurationAreaWidth(t);
        }

        private void ConfigAreaWidth_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box applies the width too, so a value typed without Enter is still used.
            ValidateConfigurationAreaWidth(sender as TextBox);
        }

        /// <summary>
        /// Applies a typed width while keeping the design centred: shrinking trims half the
        /// difference from each side and growing adds half to each side. Shrinking from 800 to 600
        /// asks IsValidSize to clear a 100-pixel margin on each side; if it can, it has already
        /// shifted everything 100 to the left and only the width remains to be set. Growing from
        /// 600 to 800 first shifts every device and loose link end 100 to the right.
        /// </summary>
        private void ValidateConfigurationAreaWidth(TextBox t)
        {
            short newWidth;
            // Int16 limits entered sizes to 32767. A negative value is refused like text that is
            // no number.
            if (Int16.TryParse(t.Text, out newWidth) == true && newWidth >= 0)
            {
                // Integer division sets the margin, so an odd difference loses a pixel: 801 to 600
                // gives 201 / 2 = 100. IsValidSize moves the elements itself when it returns true,
                // which is why it is called only when the width is really shrinking.
                if (configurationArea.DrawingArea.Width > newWidth && IsValidSize(DrawingAreaLeftRightSide, ((int)configurationArea.DrawingArea.Width - newWidth) / 2) == true)
                {
                    configurationArea.DrawingArea.Width = newWidth;
                    ConfigurationAreaControl.IsChanged = true;
                }
                else if (configurationArea.DrawingArea.Width >= newWidth)
                {
                    // Covers a refused shrink and an unchanged width, putting the current width
                    // back in the box in place of the typed text.
                    t.Text = configurationArea.DrawingArea.Width.ToString();
                }
                // Tested apart from the branch above; after a shrink or a refusal the width is no
                // longer smaller than the typed value, so only growth gets here.
                if (configurationArea.DrawingArea.Width < newWidth)
                {
                    foreach (UIElement element in configurationArea.DrawingArea.Children)
                    {
                        switch (element.GetType().Name)
                        {
                            case "PC":
                            case "Switch":
                            case "Router":
                                // The shift is computed from the old width, so the canvas width
                                // must be updated only after this loop; setting it first would
                                // make every shift zero.
                                Canvas.SetLeft(element, Canvas.GetLeft(element) + (newWidth - configurationArea.DrawingArea.Width) / 2);
                                break;
                            case LinkControlName:
                                LinkControl linkControl = element as LinkControl;
                                // Connected ends are bound to their device and follow it, so only
                                // loose ends are moved.
                                if (!linkControl.IsStartConnected)
                                {
                                    Canvas.SetLeft(linkControl.start, Canvas.GetLeft(linkControl.start) + (newWidth - configurationArea.DrawingArea.Width) / 2);
                                }
                                if (!linkControl.IsEndConnected)
                                {
                                    Canvas.SetLeft(linkControl.end, Canvas.GetLeft(linkControl.end) + (newWidth - configurationArea.DrawingArea.Width) / 2);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    configurationArea.DrawingArea.Width = newWidth;
                    ConfigurationAreaControl.IsChanged = true;
                }
            }
            else
            {
                t.Text = configurationArea.DrawingArea.Width.ToString();
            }
        }

        private void HeightTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            TextBox t = sender as TextBox;
            ValidateConfigurationAreaHeight(t);
        }

        private void ConfigAreaHeight_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateConfigurationAreaHeight(sender as TextBox);
        }

        /// <summary>
        /// Same rules as the width check, along the vertical axis: shrinking asks IsValidSize to
        /// clear half the difference at the top and bottom, and growing moves devices and loose
        /// link ends down by half the difference before the height changes.
        /// </summary>
        private void ValidateConfigurationAreaHeight(TextBox t)
        {
            short newHeight;

            if (Int16.TryParse(t.Text, out newHeight) == true && newHeight >= 0)
            {
                if (configurationArea.DrawingArea.Height > newHeight && IsValidSize(DrawingAreaTopBottomSide, ((int)configurationArea.DrawingArea.Height - newHeight) / 2) == true)
                {
                    configurationArea.DrawingArea.Height = newHeight;
                    ConfigurationAreaControl.IsChanged = true;
                }
                else if (configurationArea.DrawingArea.Height >= newHeight)
                {
                    t.Text = configurationArea.DrawingArea.Height.ToString();
                }
                if (configurationArea.DrawingArea.Height < newHeight)
                {
                    foreach (UIElement element in configurationArea.DrawingArea.Children)
                    {
                        switch (element.GetType().Name)
                        {
                            case "PC":
                            case "Switch":
                            case "Router":
                                Canvas.SetTop(element, Canvas.GetTop(element) + (newHeight - configurationArea.DrawingArea.Height) / 2);
                                break;
                            case LinkControlName:
                                LinkControl linkControl = element as LinkControl;
                                if (!linkControl.IsStartConnected)
                                {
                                    Canvas.SetTop(linkControl.start, Canvas.GetTop(linkControl.start) + (newHeight - configurationArea.DrawingArea.Height) / 2);
                                }
                                if (!linkControl.IsEndConnected)
                                {
                                    Canvas.SetTop(linkControl.end, Canvas.GetTop(linkControl.end) + (newHeight - configurationArea.DrawingArea.Height) / 2);
                                }
                                break;
                        }
                    }
                    configurationArea.DrawingArea.Height = newHeight;
                    ConfigurationAreaControl.IsChanged = true;
                }
            }
            else
            {
                t.Text = configurationArea.DrawingArea.Height.ToString();
            }
        }


        /// <summary>
        /// Checks first, then shifts. The first pass returns false, with nothing moved, as soon as
        /// a device or link end would fall inside a margin of size at either edge of the chosen
        /// axis, measured with the rendered ActualWidth or ActualHeight. If everything fits, the
        /// second pass moves every device and loose link end back by size. For example, with width
        /// 800 and size 100, a device at Left 150 that is 200 wide passes (150 ≥ 100, 350 ≤ 700)
        /// and moves to 50.
        /// </summary>
        private bool IsValidSize(string side, int size)
        {
            var elements = configurationArea.DrawingArea.Children;
            switch (side)
            {
                case DrawingAreaLeftRightSide:
                    foreach (UIElement element in elements)
                    {
                        switch (element.GetType().Name)
                        {
                            case "PC":
                            case "Switch":
                            case "Router":
                                ToolboxControl control = element as ToolboxControl;
                                if (Canvas.GetLeft(control) < size || Canvas.GetLeft(control) + control.ActualWidth > configurationArea.DrawingArea.Width - size)
                                {
                                    return false;
                                    
                                }
                                break;
                            case LinkControlName:
                                LinkControl linkControl = element as LinkControl;
                                // Both link ends are tested, connected or not, so each end counts
                                // like a device when deciding whether the canvas can shrink.
                                if (Canvas.GetLeft(linkControl.start) < size || Canvas.GetLeft(linkControl.end) < size || Canvas.GetLeft(linkControl.start) + linkControl.start.ActualWidth > configurationArea.DrawingArea.Width - size || Canvas.GetLeft(linkControl.end) + linkControl.end.ActualWidth > configurationArea.DrawingArea.Width - size)
                                {
                                    return false;
                                }

                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case DrawingAreaTopBottomSide:
                    foreach (UIElement element in elements)
                    {
                        switch (element.GetType().Name)
                        {
                            case "PC":
                            case "Switch":
                            case "Router":
                                ToolboxControl tc = element as ToolboxControl;
                                if (Canvas.GetTop(tc) < size || Canvas.GetTop(tc) + tc.ActualHeight > configurationArea.DrawingArea.Height - size)
                                {
                                    return false;
                                }
                                break;
                            case LinkControlName:
                                LinkControl linkControl = element as LinkControl;
                                if (Canvas.GetTop(linkControl.start) < size || Canvas.GetTop(linkControl.end) < size || Canvas.GetTop(linkControl.start) + linkControl.start.ActualHeight > configurationArea.DrawingArea.Height - size || Canvas.GetTop(linkControl.end) + linkControl.end.ActualHeight > configurationArea.DrawingArea.Height - size)
                                {
                                    return false;
                                }
                                break;
                        }
                    }
                    break;
                // An unknown side passes the check without testing anything.
                default:
                    break;
            }
            // Runs only after every element has passed the first pass, so a refused shrink never
            // leaves the design half moved.
            switch (side)
            {
                case DrawingAreaLeftRightSide:
                    foreach (UIElement element in elements)
                    {
                        switch (element.GetType().Name)
                        {
                            case "PC":
                            case "Switch":
                            case "Router":
                                Canvas.SetLeft(element, Canvas.GetLeft(element) - size);
                                break;
                            case LinkControlName:
                                LinkControl linkControl = element as LinkControl;
                                if (!linkControl.IsStartConnected)
                                {
                                    Canvas.SetLeft(linkControl.start, Canvas.GetLeft(linkControl.start) - size);
                                }
                                if (!linkControl.IsEndConnected)
                                {
                                    Canvas.SetLeft(linkControl.end, Canvas.GetLeft(linkControl.end) - size);
                                }
                                break;
                        }
                    }
                    break;
                case DrawingAreaTopBottomSide:
                    foreach (UIElement element in elements)
                    {
                        switch (element.GetType().Name)
                        {
                            case "PC":
                            case "Switch":
                            case "Router":
                                Canvas.SetTop(element, Canvas.GetTop(element) - size);
                                break;
                            case LinkControlName:
                                LinkControl linkControl = element as LinkControl;
                                if (!linkControl.IsStartConnected)
                                {
                                    Canvas.SetTop(linkControl.start, Canvas.GetTop(linkControl.start) - size);
                                }
                                if (!linkControl.IsEndConnected)
                                {
                                    Canvas.SetTop(linkControl.end, Canvas.GetTop(linkControl.end) - size);
                                }
                                break;
                        }
                    }
                    break;
            }
            // True also tells the caller that the elements have already been shifted.
            return true;
        }

        /// <summary>
        /// An empty canvas closes without asking, even when IsChanged is set. With unsaved changes,
        /// Yes saves first, No closes without saving, and Cancel or dismissing the prompt keeps the
        /// window open by setting e.Cancel.
        /// </summary>
        private void ClosingHandler(object sender, CancelEventArgs e)
        {
            if (configurationArea.DrawingArea.Children.Count == 0)
            {
                return;
            }
            if (ConfigurationAreaControl.IsChanged == true)
            {
                var messageBoxResult = MessageBox.Show("Do you want to save changes before exiting?", "Network Configurator", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (messageBoxResult)
                {
                    case MessageBoxResult.Yes:
                        // Cancelling the save dialog after Yes keeps the window open.
                        SaveConfiguration();
                        e.Cancel = ConfigurationAreaControl.IsChanged;
                        break;
                    case MessageBoxResult.No:
                        break;
                    default:
                        e.Cancel = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets both line segments of every link that configurationArea.GetAllLinks returns to
        /// Goldenrod, whatever colour each had before.
        /// </summary>
        public void HidePath()
        {
            foreach (var link in configurationArea.GetAllLinks())
            {
                link.startLine.Stroke = Brushes.Goldenrod;
                link.endLine.Stroke = Brushes.Goldenrod;
            }
        }
    }
}
