using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Collections.Generic;

namespace NetworkConfigurator
{
    /// <summary>
    /// Class LinkControl. Representation of a Link in the configuration area.
    /// </summary>
    public partial class LinkControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Link ID number counter.
        /// </summary>
        public static ushort NumberOfLinks = 0;

        /// <summary>
        /// Read once when the type is first used, so the main window must already exist by then.
        /// </summary>
        private static MainWindow mainWindow = (MainWindow) Application.Current.MainWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Flag indicating whether the start point of the link is connected to a piece of equipment.
        /// </summary>
        public bool IsStartConnected { get; set; }

        /// <summary>
        /// Flag indicating whether the end point of the link is connected to a piece of equipment.
        /// </summary>
        public bool IsEndConnected { get; set; }

        /// <summary>
        /// Gets/sets the ID of the toolbox control connected to the start point of the link.
        /// </summary>
        public int IDStart { get; set; }

        /// <summary>
        /// Gets/sets the ID of the toolbox control connected to the end point of the link.
        /// </summary>
        public int IDEnd { get; set; }

        /// <summary>
        /// Gets/sets the port index of the toolbox control connected to the start point of the link.
        /// </summary>
        public int PortIndexStart
        {
            get
            {
                return portIndexStart;
            }
            set
            {
                portIndexStart = value;
                OnPropertyChanged("PortIndexStart");
            }
        }

        /// <summary>
        /// Gets/sets the port index of the toolbox control connected to the end point of the link.
        /// </summary>
        public int PortIndexEnd
        {
            get
            {
                return portIndexEnd;
            }
            set
            {
                portIndexEnd = value;
                OnPropertyChanged("PortIndexEnd");
            }
        }

        /// <summary>
        /// Gets/sets the offset of this link, so that links do not overlay on the configuration area.
        /// </summary>
        public int Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
                OnPropertyChanged("Offset");
            }
        }

        private int offset;

        private int portIndexStart;

        private int portIndexEnd;

        /// <summary>
        /// Gets/sets the name of the link.
        /// </summary>
        public string LinkName
        {
            get
            {
                return linkName;
            }
            set
            {
                linkName = value;
                OnPropertyChanged("LinkName");
            }
        }

        /// <summary>
        /// Gets/sets the bandwidth of the link in Mbps.
        /// </summary>
        public float Bandwidth { get; set; }

        /// <summary>
        /// Represents the sum of throughputs of all flow/s that pass through this link.
        /// </summary>
        public float UsedBandwidth { get; set; }

        private string mouseState;

        private string linkName;

        private Brush borderBrush;

        private string originalName;

        /// <summary>
        /// Upper limit of the link bandwidth value.
        /// </summary>
        public const float BandwidthUpperLimit = 1000.0f;

        /// <summary>
        /// Lower limit of the link bandwidth value.
        /// </summary>
        public const float BandwidthLowerLimit = 0.001f;

        /// <summary>
        /// LinkControl constructor.
        /// Initializes a newly created instance of the LinkControl class with default property values.
        /// </summary>
        public LinkControl()
        {
            InitializeComponent();

            IDStart = -1;
            IDEnd = -1;

            PortIndexStart = -1;
            PortIndexEnd = -1;

            IsStartConnected = false;
            IsEndConnected = false;

            LinkName = "LINK " + NumberOfLinks;
            borderBrush = LinkNameTextBox.BorderBrush;

            Bandwidth = 100.0f;
        }

        /// <summary>
        /// OnPropertyChanged triggers event for changed properties.
        /// </summary>
        /// <param name="property">Changed propertys name.</param>
        private void OnPropertyChanged([CallerMemberName] string property = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Handles mouse move over an end of the link.
        /// </summary>
        /// <param name="sender">Rectangle representing an end of a link.</param>
        /// <param name="e">Mouse button event args.</param>
        private void Ends_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only if the button went down after the pointer entered; pressing
            // outside and sliding in does not start one.
            if (Mouse.LeftButton == MouseButtonState.Pressed && mouseState == MainWindow.MouseStateBeforeEnter)
            {
                DataObject data = new DataObject();

                // The "string" entry tells the drop target which end is being dragged: "start" or
                // "end".
                data.SetData("LinkControl", this);

                if ((sender as Rectangle).Name == "start")
                {
                    data.SetData("string", "start");
                }
                else
                {
                    data.SetData("string", "end");
                }

                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Handles link drag and drop feedback.
        /// </summary>
        /// <param name="e">GiveFeedBack event arguments.</param>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
            if (e.Effects.HasFlag(DragDropEffects.Copy))
            {
                Mouse.SetCursor(Cursors.Cross);
            }
            else
            {
                Mouse.SetCursor(Cursors.No);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles link line mouse move.
        /// </summary>
        /// <param name="sender">Link visual representation.</param>
        /// <param name="e">Mouse button event args.</param>
        private void Line_MouseMove(object sender, MouseEventArgs e)
        {
            // The whole link can be dragged only while neither end is attached to equipment.
            if (Mouse.LeftButton == MouseButtonState.Pressed && mouseState == MainWindow.MouseStateBeforeEnter && IsStartConnected == false && IsEndConnected == false)
            {
                DataObject data = new DataObject();

                data.SetData("LinkControl", this);

                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
            }

        }

        /// <summary>
        /// Handles mouse entering the link.
        /// </summary>
        /// <param name="e">Mouse button event args.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // The MouseMove handlers compare the state with MainWindow.MouseStateBeforeEnter; any
            // other value blocks dragging.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                mouseState = "";
            }
            else
            {
                mouseState = MainWindow.MouseStateBeforeEnter;
            }
        }

        /// <summary>
        /// Handles link double click, detaching the nearer connected end.
        /// </summary>
        /// <param name="e">Mouse button event args.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // A double click on the name is left to in-place renaming and detaches nothing.
            if (LinkNameTextBlock.IsMouseOver == true)
            {
                return;
            }

            List<Flow> flows = mainWindow.configurationArea.Flows;
            Point newPosition = e.GetPosition((Canvas)this.Parent);

            // Declining the prompt leaves the link untouched; accepting removes the flows even if
            // no end is detached afterwards.
            if (IsPartOfFlow(flows) == true && MessageBox.Show("This equipment is part of a flow/s.\nIf you delete it the flow/s will also be deleted. Do you want to proceed?",
                                                     "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            RemoveFlows(flows);

            // Euclidean distance from the click to each end's top-left corner, e.g. an end at
            // (0,0) and a click at (3,4) gives 5.
            double distanceStart = System.Math.Sqrt(System.Math.Pow((Canvas.GetLeft(start)) - newPosition.X, 2) + System.Math.Pow((Canvas.GetTop(start)) - newPosition.Y, 2));
            double distanceEnd = System.Math.Sqrt(System.Math.Pow((Canvas.GetLeft(end)) - newPosition.X, 2) + System.Math.Pow((Canvas.GetTop(end)) - newPosition.Y, 2));

            Random rnd = new Random();

            // The nearer end is detached only if it is connected; when the nearer end is free,
            // nothing is detached.
            if (distanceStart < distanceEnd && IsStartConnected == true)
            {
                // The position is read before the binding is cleared, because clearing it drops
                // the bound value.
                double canvasLeft = Canvas.GetLeft(start);
                double canvasTop = Canvas.GetTop(start);

                // Neighbours are rearranged while this link still counts as parallel to them and
                // keeps its old Offset.
                RearrageLinks();

                ToolboxControl boundControl = start.GetBindingExpression(Canvas.LeftProperty).DataItem as ToolboxControl;

                RemoveMeFromEquipment(boundControl);

                // An empty path replaces the binding to the equipment, so the end stops following
                // it.
                start.SetBinding(Canvas.LeftProperty, "");
                start.SetBinding(Canvas.TopProperty, "");

                IsStartConnected = false;
                IDStart = -1;
                PortIndexStart = -1;
                Offset = 0;

                // Random.Next excludes the upper bound: x moves by -50..49 and y by 25..49, so the
                // freed end lands below and clear of the equipment.
                Canvas.SetLeft(start, canvasLeft + rnd.Next(-50, 50));
                Canvas.SetTop(start, canvasTop + rnd.Next(25, 50));
            }
            else if (distanceStart >= distanceEnd && IsEndConnected == true)
            {
                double canvasLeft = Canvas.GetLeft(end);
                double canvasTop = Canvas.GetTop(end);

                RearrageLinks();

                ToolboxControl boundControl = end.GetBindingExpression(Canvas.LeftProperty).DataItem as ToolboxControl;

                RemoveMeFromEquipment(boundControl);

                end.SetBinding(Canvas.LeftProperty, "");
                end.SetBinding(Canvas.TopProperty, "");

                IsEndConnected = false;
                IDEnd = -1;
                PortIndexEnd = -1;
                Offset = 0;

                Canvas.SetLeft(end, canvasLeft + rnd.Next(-50, 50));
                Canvas.SetTop(end, canvasTop + rnd.Next(25, 50));
            }

            ConfigurationAreaControl.IsChanged = true;
        }

        /// <summary>
        /// Rearanges links so that they dont linger above equipment and their links.
        /// </summary>
        private void RearrageLinks()
        {
            List<LinkControl> linksParallel = ConfigurationAreaControl.GetLinksConnectedInParallelToParameter(this, mainWindow.configurationArea.DrawingArea.Children);

            // The search result includes this link itself, which must not be shifted.
            linksParallel.Remove(this);

            if (linksParallel.Count == 0)
            {
                return;
            }

            foreach (LinkControl link in linksParallel)
            {
                // Links with a lower offset than this one move up by one to fill the gap it
                // leaves.
                if (link.Offset < Offset)
                {
                    link.Offset++;
                }
            }

            int min = FindOffset(linksParallel, Math.Min);
            int max = FindOffset(linksParallel, Math.Max);

            // When all remaining offsets are equal, the first one is reset to the centre line.
            if (min == max)
            {
                linksParallel[0].Offset = 0;
            }

            while (Math.Abs(max) - 1 > Math.Abs(min))
            {
                foreach (LinkControl link in linksParallel)
                {
                   link.Offset--;
                }

                // The Min and Max results are stored swapped here; the loop condition therefore
                // compares them reversed until it is reset below.
                max = FindOffset(linksParallel, Math.Min);
                min = FindOffset(linksParallel, Math.Max);
            }

            // Recomputed in the proper order before the second balancing pass.
            max = FindOffset(linksParallel, Math.Max);
            min = FindOffset(linksParallel, Math.Min);

            while (Math.Abs(max) - 1 > Math.Abs(min))
            {
                foreach (LinkControl link in linksParallel)
                {
                    link.Offset++;
                }

                max = FindOffset(linksParallel, Math.Max);
                min = FindOffset(linksParallel, Math.Min);
            }
        }

        /// <summary>
        /// Finds offset using a function and list of links.
        /// </summary>
        /// <param name="links">List of links.</param>
        /// <param name="func">Math function ex. Max(), Min().</param>
        /// <returns>Found offset.</returns>
        private int FindOffset(List<LinkControl> links, Func<sbyte, sbyte, sbyte> func)
        {
            // Throws on an empty list; callers return early when it is empty.
            int result = links[0].Offset;

            foreach (LinkControl link in links)
            {
                // Values are narrowed to sbyte, so offsets outside -128..127 wrap around.
                result = func((sbyte)result, (sbyte)link.Offset);
            }

            return result;
        }

        /// <summary>
        /// Removes flow/s from parameter list.
        /// </summary>
        /// <param name="flows">List of flows.</param>
        private void RemoveFlows(List<Flow> flows)
        {
            // Only flows whose path passes the start port of this link are selected.
            List<Flow> myComms = flows.FindAll(c => c.PathList.Find(t => t.Item1 == IDStart && t.Item2 == PortIndexStart) != null);

            foreach (Flow flow in myComms)
            {
                List<LinkControl> links = mainWindow.configurationArea.GetLinksPartOfFlow(flow);

                foreach (LinkControl link in links)
                {
                    // Bandwidth is subtracted from every link on the flow before the flow is
                    // removed, so UsedBandwidth stays the sum of the remaining flows.
                    link.UsedBandwidth -= flow.Throughput;
                }
            }

            flows.RemoveAll(c => myComms.Contains(c));
        }


        /// <summary>
        /// Checks if this link is part of a flow/s.
        /// </summary>
        /// <param name="flows">List of flows.</param>
        /// <returns>True, if this link is part of a flow/s; otherwise, false.</returns>
        private bool IsPartOfFlow(List<Flow> flows)
        {
            // A flow counts when its path contains both end IDs, whatever the ports are.
            Flow find = flows.Find(c => c.PathList.Find(t => t.Item1 == IDStart) != null && c.PathList.Find(t => t.Item1 == IDEnd ) != null);

            if (find == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes this object from binded toolbox object.
        /// </summary>
        /// <param name="boundControl">Toolbox control.</param>
        private void RemoveMeFromEquipment(ToolboxControl boundControl)
        {
            // The branch is chosen by the runtime type name, so a subclass with another name
            // matches no case.
            switch (boundControl.GetType().Name)
            {
                case "PC":
                    (boundControl as PC).InterfaceCard.PluggedLink = null;
                    break;

                case "Router":
                    foreach (NetworkInterfaceCard nic in (boundControl as Router).InterfaceCards)
                    {
                        if (nic.PluggedLink == this)
                        {
                            nic.PluggedLink = null;
                            break;
                        }
                    }
                    break;

                case "Switch":
                    Switch sw = boundControl as Switch;

                    foreach (LinkControl link in sw.PortsList)
                    {
                        if (link == this)
                        {
                            // The port index from the side whose ID matches this switch is used to
                            // clear the slot.
                            if(IDStart == sw.ID)
                            {
                                sw.PortsList[link.PortIndexStart] = null;
                            }
                            else
                            {
                                sw.PortsList[link.PortIndexEnd] = null;
                            }
                            

                            // Only decremented once the link is found, so the occupied count stays
                            // matched to the slots.
                            sw.NumberOfOccupiedPorts--;
                            break;
                        }
                    }

                    break;
            }
        }


        /// <summary>
        /// Handles delete control menu item click.
        /// </summary>
        /// <param name="sender">MenuItem.</param>
        /// <param name="e">Event Args.</param>
        private void DeleteControl_Click(object sender, RoutedEventArgs e)
        {
            List<Flow> flows = mainWindow.configurationArea.Flows;

            if (IsPartOfFlow(flows) == true && MessageBox.Show("This equipment is part of a flow/s.\nIf you delete it the flow/s will also be deleted. Do you want to proceed?",
                                                     "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            RemoveFlows(flows);

            // A null binding means the end is free, so there is no equipment to update.
            BindingExpression startBinding = start.GetBindingExpression(Canvas.LeftProperty);

            if (startBinding != null)
            {
                ToolboxControl boundControl = startBinding.DataItem as ToolboxControl;

                RemoveMeFromEquipment(boundControl);
            }

            BindingExpression endBinding = end.GetBindingExpression(Canvas.LeftProperty);

            if (endBinding != null)
            {
                ToolboxControl boundControl = endBinding.DataItem as ToolboxControl;

                RemoveMeFromEquipment(boundControl);
            }

            // Parallel offsets are rebalanced while this link is still in the drawing area.
            RearrageLinks();
            mainWindow.configurationArea.DrawingArea.Children.Remove(this);
            ConfigurationAreaControl.IsChanged = true;
        }

        /// <summary>
        /// Handles edit control menu item click.
        /// </summary>
        /// <param name="sender">MenuItem.</param>
        /// <param name="e">Event Args.</param>
        private void EditControl_Click(object sender, RoutedEventArgs e)
        {
            MainWindow window = (MainWindow)Application.Current.MainWindow;

            LinkEditorWindow let = new LinkEditorWindow(this, window);

            let.ShowDialog();
            ConfigurationAreaControl.IsChanged = true;
        }

        /// <summary>
        /// Handles link name textbox text changed.
        /// </summary>
        /// <param name="sender">TextBox.</param>
        /// <param name="e">Event args.</param>
        private void LinkNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;

            if (box.Text.Length > 0)
            {
                box.BorderBrush = borderBrush;
            }
            else
            {
                box.BorderBrush = Brushes.Red;
            }
        }

        /// <summary>
        /// Handles inplace edit option of labels.
        /// </summary>
        /// <param name="sender">TextBlock.</param>
        /// <param name="e">Event args.</param>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                LinkNameTextBox.Visibility = Visibility.Visible;
                LinkNameTextBlock.Visibility = Visibility.Hidden;
                LinkNameTextBox.Focus();
                // Places the caret after the default "LINK " prefix plus a few digits; longer
                // names leave it mid-text.
                LinkNameTextBox.CaretIndex = 9;
                e.Handled = true;

                // Saved so an empty name can be restored when editing ends.
                originalName = LinkName;
            }
        }

        /// <summary>
        /// Handles inplace edit option when losing focus on textbox.
        /// </summary>
        /// <param name="sender">TextBox.</param>
        /// <param name="e">Event args.</param>
        private void LinkNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            LinkNameTextBlock.Visibility = Visibility.Visible;
            LinkNameTextBox.Visibility = Visibility.Hidden;
            ConfigurationAreaControl.IsChanged = true;

            // A name left empty on losing focus falls back to the name it had before editing.
            if (LinkNameTextBox.Text == "")
            {
                LinkNameTextBox.Text = originalName;
            }
        }

        /// <summary>
        /// Sets correct offset for parameter link.
        /// </summary>
        /// <param name="linkParam">Link to have the value set to correct offset</param>
        public static void SetMyOffset(LinkControl linkParam)
        {
            List <LinkControl> links = ConfigurationAreaControl.GetLinksConnectedInParallelToParameter(linkParam, mainWindow.configurationArea.DrawingArea.Children);
            
            // With fewer than two parallel links, including this one, the offset is left as is.
            if (links.Count < 2)
            {
                return;
            }

            int minimum = links[0].Offset;
            int maximum = links[0].Offset;

            foreach (LinkControl link in links)
            {
                if (link.Offset < minimum)
                {
                    minimum = link.Offset;
                }
                if (link.Offset > maximum)
                {
                    maximum = link.Offset;
                }
            }

            // The new link goes on the less crowded side, e.g. offsets -1..2 give -2, and offsets
            // -2..1 give 2.
            if (Math.Abs(minimum) < Math.Abs(maximum))
            {
                linkParam.Offset = minimum - 1;
            }
            else
            {
                linkParam.Offset = maximum + 1;
            }

        }
    }
}
