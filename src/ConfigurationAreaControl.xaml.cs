namespace NetworkConfigurator
{
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using Newtonsoft.Json;

	/// <summary>
	/// Interaction logic for ConfigurationAreaControl.xaml
	/// </summary>
	public partial class ConfigurationAreaControl : UserControl
	{
		public List<Flow> Flows { get; set; }
		public ToolboxControl Source { get; set; }
		public ToolboxControl Destination { get; set; }
		MainWindow mainWindow;
        public static bool IsChanged { get; set; } = false;
		private const string LinkControlName = "Link";
		public static readonly DependencyProperty ZoomScaleProperty =
			DependencyProperty.Register("ZoomScale",
				typeof(double),
				typeof(ConfigurationAreaControl),
				new UIPropertyMetadata());
		public const float MaxThroughput = 1000;
		public const int DistanceToBorder = 60;
		public const int IncreaseSize = 500;
		public double ZoomScale
		{
			get { return (double)GetValue(ZoomScaleProperty); }
			set { SetValue(ZoomScaleProperty, value); }
		}
		public ConfigurationAreaControl()
		{
			InitializeComponent();
			mainWindow = Application.Current.MainWindow as MainWindow; 
			Flows = new List<Flow>();
		}

		/// <summary>
		/// Builds a graph whose nodes are device ports, not devices, so a path can be traced port
		/// to port. A PC takes one index and a switch or router takes one per port, numbered in
		/// child order. For example, a PC then a 4-port switch give indexes 0 for the PC and 1..4
		/// for the switch ports.
		/// </summary>
		public async Task SetFlow()
		{
			// Code for encoding and decoding elements from flow configuration window
			int numberOfElements = 0;
			int firstPortIndex = 0;
			Dictionary<string, int> elementEncoding = new Dictionary<string, int>();
			Dictionary<int, int> elementIndexesDecoding = new Dictionary<int, int>();

			// Calculate number of ports
			foreach (var item in DrawingArea.Children)
			{
				switch (item.GetType().Name)
				{
					case "PC":
						PC pc = item as PC;
						// number of ports is always 1 for the pc
						elementEncoding[pc.ID + ":" + 0] = numberOfElements++;
						break;
					case "Switch":
						Switch swt = item as Switch;
						firstPortIndex = numberOfElements;
						for (int i = 0; i < swt.NumberOfPorts; i++)
						{
							elementEncoding[swt.ID + ":" + i] = numberOfElements++;
						}
						// Keys the first port index of this device to one past its last, so the
						// loop below can join every pair of ports inside the same device.
						elementIndexesDecoding[firstPortIndex] = numberOfElements; // see removing elements from drawing area
						break;
					case "Router":
						Router router = item as Router;
						firstPortIndex = numberOfElements;
						for (int i = 0; i < router.InterfaceCards.Count; i++)
						{
							elementEncoding[router.ID + ":" + i] = numberOfElements++;
						}
						elementIndexesDecoding[firstPortIndex] = numberOfElements; // see removing elements from drawing area
						break;
				}
			}
			// Both matrices start at zero, so an entry of 0 means no edge. IsPathBetween relies on
			// this to tell edges from gaps.
			int[,] graph = new int[numberOfElements, numberOfElements];
			float[,] costMatrix = new float[numberOfElements, numberOfElements];
			foreach(var item in elementIndexesDecoding)
			{
				// Ports of one device are fully meshed with edges that cost MaxThroughput, so a
				// flow can pass through any switch or router port pair.
				for(int i = item.Key; i < item.Value; i++)
                {
                    for (int j = i + 1; j < item.Value; j++)
                    {
                        if (i != j)
                        {
                            graph[i, j] = 1;
                            graph[j, i] = 1;
                            costMatrix[i, j] = MaxThroughput;
                            costMatrix[j, i] = MaxThroughput;
                        }
                    }
                }
			}
			// A flow between the chosen endpoints matches in either direction, so reselecting B
			// then A finds the flow made for A then B.
			Flow communication = Flows.Find((Flow c) => { return (c.Source == Source && c.Destination == Destination) || (c.Source == Destination && c.Destination == Source); });
			float comThroughput = 0;
			if(communication != null)
			{
				comThroughput = communication.Throughput;
			}
			foreach (LinkControl link in GetAllLinks())
			{
				// Links with an end at -1 are skipped and add no edge, so a dangling link never
				// makes a path.
				if(link.IDStart > -1 && link.IDEnd > -1)
				{
					// Every link end must be a port that the encoding above assigned, or the
					// dictionary lookup throws.
					graph[elementEncoding[link.IDStart + ":" + link.PortIndexStart], elementEncoding[link.IDEnd + ":" + link.PortIndexEnd]] = 1;
					graph[elementEncoding[link.IDEnd + ":" + link.PortIndexEnd], elementEncoding[link.IDStart + ":" + link.PortIndexStart]] = 1;
					// Cost is the spare bandwidth. For example, a 100 link with 30 in use has cost
					// 70.
					costMatrix[elementEncoding[link.IDStart + ":" + link.PortIndexStart], elementEncoding[link.IDEnd + ":" + link.PortIndexEnd]] = link.Bandwidth - link.UsedBandwidth;
					costMatrix[elementEncoding[link.IDEnd + ":" + link.PortIndexEnd], elementEncoding[link.IDStart + ":" + link.PortIndexStart]] = link.Bandwidth - link.UsedBandwidth;
				}
			}
			// The bandwidth the existing flow already holds is added back on its own links, so
			// reconfiguring that flow does not count its old reservation against itself. For
			// example, spare 70 plus 20 held gives 80.
			if(comThroughput > 0)
			{
				List<LinkControl> links = GetLinksPartOfFlow(communication);
				foreach (LinkControl link in links)
				{
					costMatrix[elementEncoding[link.IDStart + ":" + link.PortIndexStart], elementEncoding[link.IDEnd + ":" + link.PortIndexEnd]] += comThroughput;
					costMatrix[elementEncoding[link.IDEnd + ":" + link.PortIndexEnd], elementEncoding[link.IDStart + ":" + link.PortIndexStart]] += comThroughput;
				}
			}

			// The window stays disabled while the search runs off the UI thread, so the drawing
			// cannot change under it.
			mainWindow.loadingSpinner.Visibility = Visibility.Visible;
			mainWindow.IsEnabled = false;
			mainWindow.MessageTextBlock.Text = "Checking connectivity...";
			bool pathExists = false;
			await Task.Run(() =>
			{
				// Source and Destination are looked up at port 0, so both must be devices placed
				// in the encoding, which means PCs here.
				pathExists = IsPathBetween(elementEncoding[Source.ID + ":" + 0], elementEncoding[Destination.ID + ":" + 0], graph);
			});
			mainWindow.loadingSpinner.Visibility = Visibility.Hidden;
			mainWindow.IsEnabled = true;
			
			if (pathExists)
			{
				// Create flow here
				FlowConfigurationWindow fcw = new FlowConfigurationWindow(Flows, elementEncoding[Source.ID + ":" + 0], elementEncoding[Destination.ID + ":" + 0], graph, costMatrix, communication, elementEncoding);
				// Selection and highlight are cleared only after the modal dialog closes.
				fcw.ShowDialog();
				Keyboard.ClearFocus();
				Keyboard.Focus(mainWindow.WidthTextBlock);
				Source = null;
				Destination = null;
				ResetElementStyle();
			} else
			{
				MessageBox.Show("A physical path doesn't exist between the two endpoints.", "Path Finding Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		#region HandlingEvents
		private void DrawingArea_DragOver(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.Copy;
		}

		private void DrawingArea_Drop(object sender, DragEventArgs e)
		{
			if (!e.Handled)
			{
				LinkControl linkCtrl;
				Canvas canvas = sender as Canvas;

				// Only the first data format decides how the drop is handled.
				switch (e.Data.GetFormats()[0])
				{
					case "Object":
						ToolboxControl tc = (ToolboxControl)e.Data.GetData("Object");
						Panel parent = VisualTreeHelper.GetParent(tc) as Panel;
						// The tc.ControlName switch below has no default case, so any other name
						// leaves clone null and the next line throws.
						if (parent != null && e.AllowedEffects.HasFlag(DragDropEffects.Copy))
						{
							// If the object is being dragged from toolbox to drawing area, a new copy is created
							if (parent.Name != canvas.Name)
							{
								// The tc is toolbox item and the clone is a copy of the item (current instance of the item from toolbox) which will be added to drawing area
								ToolboxControl clone = null;
								// We need to handle the copy for link separately, and for the other elements in another
								if (tc.ControlName == LinkControlName)
								{
									linkCtrl = new LinkControl();
									linkCtrl.start.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X - 100);
									linkCtrl.start.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y);
									linkCtrl.end.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X + 100);
									linkCtrl.end.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y);
									canvas.Children.Add(linkCtrl);
									// New links are placed 200 units wide, centred on the cursor.
									LinkControl.NumberOfLinks++;
								}
								else
								{
									switch (tc.ControlName)
									{
										case "PC":
											clone = new PC(tc);
											break;
										case "Switch":
											clone = new Switch(tc);
											break;
										case "Router":
											clone = new Router(tc);
											break;
									}
									// Centring uses Width and Height because a new clone has not
									// been laid out yet, so its ActualWidth and ActualHeight are
									// still 0. An element that is being moved uses the Actual
									// sizes instead.
									clone.SetValue(Canvas.TopProperty, e.GetPosition(sender as Canvas).Y - clone.Height/ 2);
									clone.SetValue(Canvas.LeftProperty, e.GetPosition(sender as Canvas).X - clone.Width / 2);
									clone.AllowDrop = true;
									canvas.Children.Add(clone);
									RearrangeArea(clone);
								}
							}
							else
							{
								// If the object is dragged inside drawing area, we move it according to the position of the cursor
								tc.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y - tc.ActualHeight / 2);
								tc.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X - tc.ActualWidth / 2);
								RearrangeArea(tc);
							}
						}
						break;
					case "string":
						linkCtrl = (LinkControl)e.Data.GetData("LinkControl");
						if ((string)e.Data.GetData("string") == "start")
						{
							linkCtrl.start.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X);
							linkCtrl.start.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y);
						}
						else
						{
							linkCtrl.end.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X);
							linkCtrl.end.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y);
						}
						break;
					case "LinkControl":
						linkCtrl = (LinkControl)e.Data.GetData("LinkControl");
						linkCtrl.start.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X - 50);
						linkCtrl.start.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y);
						linkCtrl.end.SetValue(Canvas.LeftProperty, e.GetPosition(canvas).X + 50);
						linkCtrl.end.SetValue(Canvas.TopProperty, e.GetPosition(canvas).Y);
						break;
					default:
						break;
				}

				IsChanged = true;
			}
		}

		/// <summary>
		/// Rearranges the drawing area if there are elements near the edges. If the element is about to
		/// reach the edge of the drawing area, then the size is increased and elements are moved.
		/// This method is called in Drop event of DrawingArea.
		/// </summary>
		/// <seealso cref="DrawingArea_Drop(object, DragEventArgs)"/>
		/// <param name="tc">The last element that was dropped in the drawing area.</param>
		/// <see cref="TrimExtraSpace"/>
		private void RearrangeArea(ToolboxControl tc)
		{
			double elementTopPosition = (double)tc.GetValue(Canvas.TopProperty);
			double elementBottomPosition = elementTopPosition + tc.ActualHeight;
			UIElementCollection elements = configAreaCtrl.DrawingArea.Children;

			// Growing at the top or left edge means shifting every element by IncreaseSize to keep
			// the layout in place. Growing at the bottom or right only enlarges the canvas.
			if ((double)tc.GetValue(Canvas.TopProperty) < DistanceToBorder)
			{
				DrawingArea.Height += IncreaseSize;
				foreach (UIElement el in elements)
				{
					switch (el.GetType().Name)
					{
						case "PC":
						case "Switch":
						case "Router":
							el.SetValue(Canvas.TopProperty, (double)el.GetValue(Canvas.TopProperty) + IncreaseSize);
							break;
						case MainWindow.LinkControlName:
							LinkControl linkctrl = el as LinkControl;
							// Link ends attached to a device are not shifted here, since only
							// loose ends are moved.
							if (!linkctrl.IsStartConnected)
							{
								linkctrl.start.SetValue(Canvas.TopProperty, (double)linkctrl.start.GetValue(Canvas.TopProperty) + IncreaseSize);
							}
							if (!linkctrl.IsEndConnected)
							{
								linkctrl.end.SetValue(Canvas.TopProperty, (double)linkctrl.end.GetValue(Canvas.TopProperty) + IncreaseSize);
							}
							break;
					}
				}
			}
			else if (DrawingArea.Height - elementBottomPosition < DistanceToBorder)
			{
				DrawingArea.Height += IncreaseSize;
			}

			if ((double)tc.GetValue(Canvas.LeftProperty) < DistanceToBorder)
			{
				DrawingArea.Width += IncreaseSize;
				foreach (UIElement el in elements)
				{
					switch (el.GetType().Name)
					{
						case "PC":
						case "Switch":
						case "Router":
							el.SetValue(Canvas.LeftProperty, (double)el.GetValue(Canvas.LeftProperty) + IncreaseSize);
							break;
						case MainWindow.LinkControlName:
							LinkControl linkCtrl = el as LinkControl;
							if (!linkCtrl.IsStartConnected)
							{
								linkCtrl.start.SetValue(Canvas.LeftProperty, (double)linkCtrl.start.GetValue(Canvas.LeftProperty) + IncreaseSize);
							}
							if (!linkCtrl.IsEndConnected)
							{
								linkCtrl.end.SetValue(Canvas.LeftProperty, (double)linkCtrl.end.GetValue(Canvas.LeftProperty) + IncreaseSize);
							}
							break;
					}
				}
			}
			else if (DrawingArea.Width - (double)tc.GetValue(Canvas.LeftProperty) - tc.ActualWidth < DistanceToBorder * 2)
			{
				DrawingArea.Width += IncreaseSize;
			}

			// Trimming runs after growing, so a canvas that was just enlarged can shrink again on
			// one side when elements sit far from another side.
			TrimExtraSpace();
		}

		/// <summary>
		/// Checks from each of the four direction if there is a lot of space and removes it so that the drawing area is not too big
		/// </summary>
		/// <see cref="RearrangeArea(ToolboxControl)"/>
		private void TrimExtraSpace()
		{
			// holds the elements at the furthest distances on each direction
			double distLeft = DrawingArea.Width;
			double distRight = distLeft;
			double distTop = DrawingArea.Height;
			double distBottom = distTop;
			UIElementCollection elements = DrawingArea.Children;
			foreach (UIElement el in elements)
			{
				// The Left and Top reads are cast to double. A child whose Canvas.Left or Top was
				// never set reads as NaN, and every comparison with NaN is false, so such an
				// element affects none of the four distances. The right and bottom distances are
				// taken from the element's far edge, so they leave out its own size.
				if (distLeft > (double)el.GetValue(Canvas.LeftProperty))
				{
					distLeft = (double)el.GetValue(Canvas.LeftProperty);
				}
				if (distRight > DrawingArea.Width - (double)el.GetValue(Canvas.LeftProperty) - el.RenderSize.Width)
				{
					distRight = DrawingArea.Width - (double)el.GetValue(Canvas.LeftProperty) - el.RenderSize.Width;
				}
				if (distTop > (double)el.GetValue(Canvas.TopProperty))
				{
					distTop = (double)el.GetValue(Canvas.TopProperty);
				}
				if (distBottom > DrawingArea.Height - (double)el.GetValue(Canvas.TopProperty) - el.RenderSize.Height)
				{
					distBottom = DrawingArea.Height - (double)el.GetValue(Canvas.TopProperty) - el.RenderSize.Height;
				}
			}
			// 600 is above IncreaseSize plus DistanceToBorder, which is 560. After 500 is removed,
			// the nearest element keeps more than 100 of margin.
			if(distLeft > 600)
			{
				foreach (UIElement el in elements)
				{
					switch (el.GetType().Name)
					{
						case "PC":
						case "Switch":
						case "Router":
							el.SetValue(Canvas.LeftProperty, (double)el.GetValue(Canvas.LeftProperty) - IncreaseSize);
							break;
						case MainWindow.LinkControlName:
							LinkControl linkCtrl = el as LinkControl;
							if (!linkCtrl.IsStartConnected)
							{
								linkCtrl.start.SetValue(Canvas.LeftProperty, (double)linkCtrl.start.GetValue(Canvas.LeftProperty) - IncreaseSize);
							}
							if (!linkCtrl.IsEndConnected)
							{
								linkCtrl.end.SetValue(Canvas.LeftProperty, (double)linkCtrl.end.GetValue(Canvas.LeftProperty) - IncreaseSize);
							}
							break;
					}
				}
				DrawingArea.Width -= IncreaseSize;
                IsChanged = true;
			}
			if(distRight > 600)
			{
				DrawingArea.Width -= IncreaseSize;
                IsChanged = true;
			}

			if (distTop > 600)
			{
				foreach (UIElement el in elements)
				{
					switch (el.GetType().Name)
					{
						case "PC":
						case "Switch":
						case "Router":
							el.SetValue(Canvas.TopProperty, (double)el.GetValue(Canvas.TopProperty) - IncreaseSize);
							break;
						case MainWindow.LinkControlName:
							LinkControl linkCtrl = el as LinkControl;
							if (!linkCtrl.IsStartConnected)
							{
								linkCtrl.start.SetValue(Canvas.TopProperty, (double)linkCtrl.start.GetValue(Canvas.TopProperty) - IncreaseSize);
							}
							if (!linkCtrl.IsEndConnected)
							{
								linkCtrl.end.SetValue(Canvas.TopProperty, (double)linkCtrl.end.GetValue(Canvas.TopProperty) - IncreaseSize);
							}
							break;
					}
				}
				DrawingArea.Height -= IncreaseSize;
                IsChanged = true;
			}
			if(distBottom > 600)
			{
				DrawingArea.Height -= IncreaseSize;
                IsChanged = true;
			}
		}
		#endregion

		// Selecting a device when CTRL is held
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == Key.LeftCtrl)
			{
				// Only PCs get the thicker border, which marks them as the devices that can be
				// picked as endpoints.
				ChangeElementStyle();
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.Key == Key.LeftCtrl)
			{
				Source = null;
				Destination = null;
				// Releasing Ctrl drops any half-made endpoint choice.
				ResetElementStyle();
			}
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			ResetElementStyle();
		}

		/// <summary>
		/// Places a border around for the selected elements
		/// </summary>
		/// <see cref="ResetElementStyle"/>
		private void ChangeElementStyle()
		{
			foreach (object el in DrawingArea.Children)
			{
                if (el is PC)
                {
                    (el as ToolboxControl).sp.BorderThickness = new Thickness(2);
                }
			}
		}

		/// <summary>
		/// Removes the green border for selected elements
		/// </summary>
		/// <see cref="ChangeElementStyle"/>
		public void ResetElementStyle()
		{
			foreach (object el in DrawingArea.Children)
			{
                if (el is PC)
                {
                    (el as ToolboxControl).sp.BorderThickness = new Thickness(1);
                }
			}
		}

		/// <summary>
		/// Uses depth-first search on the adjacency matrix, where any positive entry is an edge. A
		/// node can be pushed more than once before it is visited, and that only repeats work. If
		/// sourceID equals destinationID, the result is true only when that node has a self-edge.
		/// </summary>
		public static bool IsPathBetween(int sourceID, int destinationID, int[,] graph)
		{
			// Perform the iterative DFS
			Stack<int> stack = new Stack<int>();
			Stack<int> visitedElements = new Stack<int>();
			stack.Push(sourceID);
			while (stack.Count > 0)
			{
				visitedElements.Push(stack.Pop());
				for (int j = 0; j < graph.GetLength(1); j++)
				{
					if (graph[visitedElements.Peek(), j] > 0)
					{
						if (j == destinationID)
						{
							return true;
						}
						// Contains is a linear scan, so the search is cubic in the worst case.
						if (!visitedElements.Contains(j))
						{
							stack.Push(j);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the links that are connected in parallel
		/// </summary>
		/// <param name="linkParam">LinkControl element</param>
		/// <param name="elements">List of items to be searched in</param>
		/// <returns>A list of links connected in parallel with the parameter</returns>
		public static List<LinkControl> GetLinksConnectedInParallelToParameter(LinkControl linkParam, UIElementCollection elements)
		{
			// let's see the links that are connected in parallel
			List<LinkControl> linksParallelConnected = new List<LinkControl>();
			foreach (object el in elements)
			{
				if (el is LinkControl)
				{
					// Compares device IDs only, not ports. Links between the same two devices on
					// different ports count as parallel, and the result includes linkParam itself
					// when it is in elements.
					if ((((el as LinkControl).IDStart == linkParam.IDStart && (el as LinkControl).IDEnd == linkParam.IDEnd) ||
						((el as LinkControl).IDStart == linkParam.IDEnd && (el as LinkControl).IDEnd == linkParam.IDStart)))
					{
						linksParallelConnected.Add(el as LinkControl);
					}
				}
			}
			return linksParallelConnected;
		}

		/// <summary>
		/// Returns the LinkControl elements from the drawing area
		/// </summary>
		public List<LinkControl> GetAllLinks()
		{
			UIElementCollection children = this.DrawingArea.Children;
			List<LinkControl> linkControls = new List<LinkControl>();
			foreach (object item in children)
			{
				if (item is LinkControl)
				{
					linkControls.Add(item as LinkControl);
				}
			}
			return linkControls;
		}

		public List<LinkControl> GetLinksPartOfFlow(Flow comm)
		{
			// A link belongs to the flow when its start device and port appear in PathList. Its
			// end is not checked.
			return GetAllLinks().FindAll(l => comm.PathList.Find(t => t.Item1 == l.IDStart && t.Item2 == l.PortIndexStart) != null);
		}

		private void DrawingArea_MouseDown(object sender, MouseButtonEventArgs e)
		{
			mainWindow.HidePath();
		}
	}
}
