/*
 * Lets the user set a flow's protocol, throughput and direction between the selected source and
 * destination, then routes it. On Save the form is checked, and a Dijkstra search runs on a
 * background task over the weight matrix graph. The resulting index path is turned back into id
 * and port pairs through elementEncoding. The flow is then added or updated, its throughput is
 * charged to the links on its route, and those links are drawn green. Remove takes a saved flow's
 * throughput back off its links and drops it from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NetworkConfigurator
{
    /// <summary>
    /// Interaction logic for FlowConfigurationWindow.xaml
    /// </summary>
    public partial class FlowConfigurationWindow : Window
    {
        /// <summary>
        /// Row indexes into graph and costMatrix.
        /// </summary>
        private int source;
        private int destination;

        private int graphSize;
        private int[,] graph;
        private float[,] costMatrix;
        /// <summary>
        /// Graph indexes from source to destination, or null when no route can carry the
        /// throughput.
        /// </summary>
        List<int> encodedPath;
        /// <summary>
        /// Last value parsed by TextChanged; Dijkstra compares link capacity against it.
        /// </summary>
        float Throughput;

        MainWindow mainWindow;
        Flow flow;
        List<Flow> Flows;
        Brush borderBrush;
        Dictionary<string, int> elementEncoding;
        List<Tuple<int, int>> decodedPath;


        /// <summary>
        /// Runs on a worker task from Button_Click, which reads encodedPath after the await.
        /// </summary>
        private void GetPath()
        {
            Dijkstra();
        }

        /// <summary>
        /// An entry graph[u, v] &gt; 0 is an edge and its weight, and an edge is usable only when
        /// costMatrix[u, v] is at least Throughput. As a result, a route never crosses a link too
        /// small for the flow.
        /// </summary>
        private void Dijkstra()
        {
            graphSize = graph.GetLength(0);

            float[] dist = new float[graphSize];
            bool[] sptSet = new bool[graphSize];
            int[] parent = new int[graphSize];


            for (int i = 0; i < graphSize; i++)
            {
                dist[i] = float.MaxValue;
                parent[i] = -1;
                sptSet[i] = false;
            }

            dist[source] = 0;
            parent[source] = -1;

            // graphSize - 1 rounds suffice: by then every other vertex is fixed, and relaxing from
            // the last one would change nothing.
            for (int count = 0; count < graphSize - 1; count++)
            {
                // This may be an unreachable vertex with dist float.MaxValue; adding a weight to
                // that cannot fall below float.MaxValue, so it relaxes nothing.
                int u = MinDistance(dist, sptSet);

                sptSet[u] = true;

                for (int v = 0; v < graphSize; v++)
                {
                    if (!sptSet[v] && graph[u, v] > 0 && costMatrix[u, v] >= Throughput && dist[u] + graph[u, v] < dist[v])
                    {
                        parent[v] = u;
                        dist[v] = dist[u] + graph[u, v];
                    }
                }
            }

            // A destination still at float.MaxValue is not reached by any usable edge.
            if (dist[destination] == float.MaxValue)
            {
                encodedPath = null;
                return;
            }


            // Example: with source 0, parent[4] = 2 and parent[2] = 0, the list becomes 0, 2, 4.
            // When source equals destination, the list is just the source.
            encodedPath = new List<int>();
            encodedPath.Add(source);
            GetPath(parent, destination);
        }

        /// <summary>
        /// Scans for the unvisited vertex with the least distance. With &lt;= a tie goes to the
        /// higher index, and a vertex is returned even when every remaining distance is
        /// float.MaxValue.
        /// </summary>
        private int MinDistance(float[] dist, bool[] sptSet)
        {
            float min = float.MaxValue;
            int min_index = 0;

            for (int v = 0; v < graphSize; v++)
            {
                if (sptSet[v] == false && dist[v] <= min)
                {
                    min = dist[v];
                    min_index = v;
                }
            }

            return min_index;
        }

        /// <summary>
        /// Climbs parent links up to the source, whose parent is -1 and which is not added again.
        /// Each vertex is added on the way back, so the list runs from source to destination.
        /// </summary>
        private void GetPath(int[] parent, int j)
        {
            if (parent[j] == -1)
                return;

            GetPath(parent, parent[j]);

            encodedPath.Add(j);
        }


        public FlowConfigurationWindow(List<Flow> Flows, int source, int destination, int[,] graph,
                                       float[,] costMatrix, Flow comm, Dictionary<string, int> elementEncoding)
        {
            InitializeComponent();
            // Kept before the throughput text is set, since TextChanged restores this brush.
            borderBrush = ThroughputTextBox.BorderBrush;

            mainWindow = (MainWindow)Application.Current.MainWindow;

            // Centres this window over the main window. For example, a main window at Left 100
            // with Width 800 and this Width 400 gives Left 100 + 400 - 200 = 300.
            Left = mainWindow.Left + (mainWindow.Width / 2) - (Width / 2);
            Top = mainWindow.Top + (mainWindow.Height / 2) - (Height / 2);


            ProtocolsComboBox.ItemsSource = Flow.ApplicationLayerProtocols;

            // comm is a saved flow being edited, or null for a new one; only a saved flow can be
            // removed here.
            if (comm != null)
            {
                ThroughputTextBox.Text = comm.Throughput.ToString();
                ProtocolsComboBox.SelectedIndex = Flow.ApplicationLayerProtocols.IndexOf(comm.Protocol);
                IsBidirectionalCheckbox.IsChecked = comm.IsBidirectional;
                flow = comm;
                RemoveButton.IsEnabled = true;
            }
            else
            {
                flow = new Flow();
                IsBidirectionalCheckbox.IsChecked = true;
                RemoveButton.IsEnabled = false;
            }
            SourceTextBox.Text = mainWindow.configurationArea.Source.ControlName;
            DestinationTextBox.Text = mainWindow.configurationArea.Destination.ControlName;

            this.graph = graph;
            this.costMatrix = costMatrix;
            this.source = source;
            this.destination = destination;
            this.Flows = Flows;
            this.elementEncoding = elementEncoding;
            decodedPath = new List<Tuple<int, int>>();
        }

        private void ProtocolsComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Closing the list with nothing chosen marks it red.
            if (ProtocolsComboBox.SelectedIndex < 0)
            {
                ProtocolsBorder.BorderBrush = Brushes.Red;
                return;
            }

            // A saved flow keeps its protocol until Save, where Button_Click writes it.
            if (flow.Source == null)
            {
                flow.Protocol = ProtocolsComboBox.SelectedItem.ToString();
            }
            ProtocolsBorder.BorderBrush = null;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!IsFormValid())
            {
                return;
            }

            // Both windows stay disabled and the spinner shows while the search runs off the UI
            // thread.
            mainWindow.loadingSpinner.Visibility = Visibility.Visible;
            mainWindow.IsEnabled = false;
            IsEnabled = false;
            mainWindow.MessageTextBlock.Text = "Calculating route...";

            await Task.Run(() => GetPath());

            mainWindow.loadingSpinner.Visibility = Visibility.Hidden;
            mainWindow.IsEnabled = true;
            IsEnabled = true;

            // With no route, the flow and its links are left as they were, so the user can try a
            // lower throughput.
            if (encodedPath == null)
            {
                MessageBox.Show("A path has not been found, try lowering the throughput.");
                return;
            }

            // Each index is found as a value in elementEncoding, and its key, written as two
            // numbers joined by a colon, is split into the pair. For example, the key "3:1" gives
            // (3, 1).
            for (int i = 0; i < encodedPath.Count; i++)
            {
                string key = elementEncoding.First(x => x.Value == encodedPath[i]).Key;
                decodedPath.Add(new Tuple<int, int>(int.Parse(key.Split(':')[0]), int.Parse(key.Split(':')[1])));
            }

            // A flow with no Source has not been saved yet, so it is added to the list. A saved
            // flow first gives its old throughput back on the links of its old route, as removing
            // it does, since the new route may differ.
            if (flow.Source == null)
            {
                Flows.Add(flow);
            }
            else
            {
                foreach (LinkControl link in mainWindow.configurationArea.GetLinksPartOfFlow(flow))
                {
                    link.UsedBandwidth -= flow.Throughput;
                }
            }

            // Source and Destination follow the selection, which the path starts from.
            flow.Protocol = ProtocolsComboBox.SelectedItem.ToString();
            flow.Source = mainWindow.configurationArea.Source;
            flow.Destination = mainWindow.configurationArea.Destination;
            flow.Throughput = float.Parse(ThroughputTextBox.Text);
            flow.IsBidirectional = IsBidirectionalCheckbox.IsChecked.Value;
            flow.PathList = decodedPath;

            // Must run after flow.Throughput is set, since it adds the new value.
            UpdateUsedBandWidth();

            ConfigurationAreaControl.IsChanged = true;
            DrawPath();
            Close();
        }

        /// <summary>
        /// Colours both line halves of each link on the flow's route.
        /// </summary>
        private void DrawPath()
        {
            List<LinkControl> links = mainWindow.configurationArea.GetLinksPartOfFlow(flow);

            foreach (LinkControl link in links)
            {
                link.startLine.Stroke = Brushes.Green;
                link.endLine.Stroke = Brushes.Green;
            }
        }

        /// <summary>
        /// Walks every link and charges the flow to each one whose start id and start port match a
        /// pair of the new route.
        /// </summary>
        private void UpdateUsedBandWidth()
        {
            List<LinkControl> links = mainWindow.configurationArea.GetAllLinks();

            for (int i = 0; i < links.Count; i++)
            {
                for (int j = 0; j < decodedPath.Count; j++)
                {
                    if (links[i].IDStart == decodedPath[j].Item1 && links[i].PortIndexStart == decodedPath[j].Item2)
                    {
                        // Example: a flow of 25 adds 25 to every matching link of its route.
                        links[i].UsedBandwidth += flow.Throughput;
                        // Stops a link from being charged twice when more than one pair matches
                        // it.
                        break;
                    }
                }
            }
        }

        private void ThroughputTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks the text as it would be after this input: e.Text replaces the selection, or
            // goes in at the caret.
            e.Handled = !(IsValid(ThroughputTextBox.Text.Remove(ThroughputTextBox.SelectionStart, ThroughputTextBox.SelectionLength).Insert(ThroughputTextBox.SelectionStart, e.Text)));
        }

        private bool IsValid(string text)
        {
            float result;

            // Throughput is accepted only above 0 and up to MaxThroughput, 1000.
            if (Single.TryParse(text, out result) && result > 0 && result <= ConfigurationAreaControl.MaxThroughput)
            {
                return true;
            }

            return false;
        }

        private void ThroughputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that IsValid refuses, such as an empty box or pasted letters, is marked red and
            // keeps the last parsed Throughput.
            if (!IsValid(ThroughputTextBox.Text))
            {
                ThroughputTextBox.BorderBrush = Brushes.Red;
                return;
            }

            ThroughputTextBox.BorderBrush = borderBrush;
            Throughput = float.Parse(ThroughputTextBox.Text);
        }

        /// <summary>
        /// Checks both fields before returning, so that every wrong field is marked and not only
        /// the first.
        /// </summary>
        private bool IsFormValid()
        {
            bool isFormValid = true;

            if (ProtocolsComboBox.SelectedIndex == -1)
            {
                ProtocolsBorder.BorderBrush = Brushes.Red;
                isFormValid = false;
            }

            if (!IsValid(ThroughputTextBox.Text))
            {
                ThroughputTextBox.BorderBrush = Brushes.Red;
                isFormValid = false;
            }

            return isFormValid;
        }

        /// <summary>
        /// The button is enabled only for a saved flow. It gives the flow's throughput back on its
        /// links, drops the flow and marks the configuration as changed.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            List<LinkControl> links = mainWindow.configurationArea.GetLinksPartOfFlow(flow);

            foreach (LinkControl link in links)
            {
                link.UsedBandwidth -= flow.Throughput;
            }

            Flows.Remove(flow);
            ConfigurationAreaControl.IsChanged = true;

            Close();
        }
    }
}
