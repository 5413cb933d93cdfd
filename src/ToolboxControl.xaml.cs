/*
 * A piece of equipment on the drawing canvas is dragged, linked, renamed and deleted through this
 * control. A drag starts only when the left button was pressed after the pointer entered, and
 * passes the control itself as copy data. Dropping a link end onto it binds that end's canvas
 * position to this control through OffsetConverter and records its ID on the link. Deleting it
 * first drops every flow whose path includes its ID, giving back each flow's throughput on the
 * links it used, then detaches and shifts the link ends bound to it, frees its ID and removes it
 * from the canvas. Ctrl+clicking PCs picks the source and destination of a new flow, and the
 * shared ConfigurationAreaControl.IsChanged flag is raised after edits.
 */
namespace NetworkConfigurator
{
    using NetworkConfigurator.Converters;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ToolboxControl.xaml
    /// </summary>
    public partial class ToolboxControl : UserControl
    {
        /// <summary>
        /// Taken from IDGenerator in both constructors and freed on delete; links store it as
        /// IDStart or IDEnd, and flows match it against Item1 of their PathList entries.
        /// </summary>
        public int ID { get; set; }
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(ToolboxControl), new UIPropertyMetadata());
        public string ImageSource
        {
            get { return (string)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }
        public static readonly DependencyProperty ControlNameProperty = DependencyProperty.Register("ControlName", typeof(string), typeof(ToolboxControl), new UIPropertyMetadata());
        public string ControlName
        {
            get { return (string)this.GetValue(ControlNameProperty); }
            set { this.SetValue(ControlNameProperty, value); }
        }

        /// <summary>
        /// Holds MainWindow.MouseStateBeforeEnter when the pointer entered with the left button up,
        /// or "" when it entered already pressed.
        /// </summary>
        string mouseState;
        private System.Windows.Media.Brush borderBrush;
        /// <summary>
        /// Read once when the type is first used, so the main window must already exist by then.
        /// </summary>
        private static MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
        public ToolboxControl()
        {
            InitializeComponent();
            ID = IDGenerator.NextID();
            borderBrush = ControlNameTextBox.BorderBrush;
        }
        /// <summary>
        /// Copies only ImageSource; the copy gets a new ID and no ControlName.
        /// </summary>
        public ToolboxControl(ToolboxControl t)
        {
            InitializeComponent();
            ID = IDGenerator.NextID();
            this.ImageSource = t.ImageSource;
            borderBrush = ControlNameTextBox.BorderBrush;
        }

        /// <summary>
        /// A drag starts only if the press happened after entering, so dragging something else
        /// across this control never starts a drag from it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (this.mouseState == MainWindow.MouseStateBeforeEnter)
                {
                    DataObject data = new DataObject();
                    data.SetData("Object", this);
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
                }
            }
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.mouseState = "";
            }
            else { this.mouseState = MainWindow.MouseStateBeforeEnter; }
        }
        /// <summary>
        /// Cross cursor while a copy is allowed, a No cursor otherwise; Handled stops the default
        /// cursors.
        /// </summary>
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
        /// Every drag over the control is offered as a copy, whatever the data holds.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = DragDropEffects.Copy;
        }

        /// <summary>
        /// Only link drops are handled; the "string" entry tells which end was dragged, "start" for
        /// the start and any other value for the end.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);


            if (e.Data.GetDataPresent("LinkControl"))
            {
                LinkControl myData = (LinkControl)e.Data.GetData("LinkControl");
                if ((string)e.Data.GetData("string") == "start")
                {
                    // Reads the other end's binding so both ends of one link cannot sit on the
                    // same control.
                    BindingExpression bin = myData.end.GetBindingExpression(Canvas.LeftProperty);
                    if (bin == null || (bin != null && bin.DataItem != this))
                    {
                        // TwoWay binding to this control's Left through OffsetConverter, with half
                        // of ActualWidth as parameter, e.g. 30 for a 60-wide control; the
                        // half-width is fixed at drop time.
                        Binding binding = new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(Canvas.LeftProperty),
                            Mode = BindingMode.TwoWay,
                            Converter = new OffsetConverter(),
                            ConverterParameter = this.ActualWidth / 2
                        };
                        myData.start.SetBinding(Canvas.LeftProperty, binding);

                        binding = new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(Canvas.TopProperty),
                            Mode = BindingMode.TwoWay,
                            Converter = new OffsetConverter(),
                            ConverterParameter = this.ActualHeight / 2
                        };
                        myData.start.SetBinding(Canvas.TopProperty, binding);
                        // SetMyOffset runs only once both ends are attached.
                        myData.IsStartConnected = true;
                        myData.IDStart = this.ID;
                        if (myData.IsEndConnected)
                        {
                            LinkControl.SetMyOffset(myData);
                        }
                    }
                    else
                    {
                        // The other end already sits here, so the start stays unattached and its
                        // Left and Top are written back with their current values.
                        Canvas.SetLeft(myData.start, Canvas.GetLeft(myData.start));
                        Canvas.SetTop(myData.start, Canvas.GetTop(myData.start));
                    }


                }
                else
                {
                    BindingExpression bin = myData.start.GetBindingExpression(Canvas.LeftProperty);
                    if (bin == null || (bin != null && bin.DataItem != this))
                    {
                        Binding binding = new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(Canvas.LeftProperty),
                            Mode = BindingMode.TwoWay,
                            Converter = new OffsetConverter(),
                            ConverterParameter = this.ActualWidth / 2
                        };
                        myData.end.SetBinding(Canvas.LeftProperty, binding);

                        binding = new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(Canvas.TopProperty),
                            Mode = BindingMode.TwoWay,
                            Converter = new OffsetConverter(),
                            ConverterParameter = this.ActualHeight / 2
                        };
                        myData.end.SetBinding(Canvas.TopProperty, binding);
                        myData.IsEndConnected = true;
                        myData.IDEnd = this.ID;
                        if (myData.IsStartConnected)
                        {
                            LinkControl.SetMyOffset(myData);
                        }
                    }
                    else
                    {
                        Canvas.SetLeft(myData.end, Canvas.GetLeft(myData.end));
                        Canvas.SetTop(myData.end, Canvas.GetTop(myData.end));
                    }
                }
                // Raised for every link drop, whether or not an end was attached.
                ConfigurationAreaControl.IsChanged = true;
            }
        }
        /// <summary>
        /// True when every card has a plugged link; an empty collection also returns true.
        /// </summary>
        public static bool AreAllNICsOccupied(ObservableCollection<NetworkInterfaceCard> interfaceCards)
        {
            foreach (NetworkInterfaceCard nic in interfaceCards)
            {
                if (nic.PluggedLink == null)
                {
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// Same deletion as the Delete key in OnKeyUp.
        /// </summary>
        private void DeleteControl_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            UIElementCollection children = mw.configurationArea.DrawingArea.Children;
            DeleteToolboxControl(children, this);


        }

        private void DeleteToolboxControl(UIElementCollection elements, ToolboxControl tc)
        {
            int cnt = 0;
            List<Flow> flows = mainWindow.configurationArea.Flows;
            if(IsPartOfFlow(flows))
            {
                // Answering No cancels the whole delete before anything changes.
                if(MessageBox.Show("This equipment is part of a flow/s.\nIf you delete it the flow/s will also be deleted. Do you want to proceed?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            }
            // Matches on this control's ID; both callers pass this as tc, so it agrees with tc.ID.
            List<Flow> myComms = flows.FindAll(c => c.PathList.Find(t => t.Item1 == ID) != null);
            foreach(Flow f in myComms)
            {
                // Each link on a removed flow's path gets that flow's throughput back, e.g. a
                // 10-unit flow on a link using 30 leaves 20.
                List<LinkControl> usedLinks = mainWindow.configurationArea.GetLinksPartOfFlow(f);
                foreach (LinkControl lc in usedLinks)
                {
                    lc.UsedBandwidth -= f.Throughput;
                }
            }
            // Flows are removed only after their bandwidth has been given back.
            flows.RemoveAll(c => myComms.Contains(c));
            foreach (object x in elements)
            {
                // Links are found by comparing the type name with MainWindow.LinkControlName.
                if (x.GetType().Name == MainWindow.LinkControlName)
                {
                    LinkControl myx = x as LinkControl;
                    BindingExpression startBinding = myx.start.GetBindingExpression(Canvas.LeftProperty);
                    BindingExpression endBinding;
                    if (startBinding != null && startBinding.DataItem == tc)
                    {
                        // The position is read before the bindings are replaced, since replacing
                        // them can move the end.
                        double left = Canvas.GetLeft(myx.start);
                        double top = Canvas.GetTop(myx.start);
                        myx.start.SetBinding(Canvas.LeftProperty, "");
                        myx.start.SetBinding(Canvas.TopProperty, "");
                        myx.IsStartConnected = false;
                        myx.IDStart = -1;
                        myx.PortIndexStart = -1;
                        // Freed ends drop 60 below where they were and shift 15 more to the right
                        // for each end freed earlier, e.g. the third one moves 30 right, so they
                        // do not pile up.
                        Canvas.SetLeft(myx.start, left + 15 * cnt);
                        Canvas.SetTop(myx.start, top + 60);
                        cnt++;
                    }

                    endBinding = myx.end.GetBindingExpression(Canvas.LeftProperty);
                    if (endBinding != null && endBinding.DataItem == tc)
                    {
                        double left = Canvas.GetLeft(myx.end);
                        double top = Canvas.GetTop(myx.end);
                        myx.end.SetBinding(Canvas.LeftProperty, "");
                        myx.end.SetBinding(Canvas.TopProperty, "");
                        myx.IsEndConnected = false;
                        myx.IDEnd = -1;
                        myx.PortIndexEnd = -1;
                        Canvas.SetLeft(myx.end, left + 15 * cnt);
                        Canvas.SetTop(myx.end, top + 60);
                        cnt++;
                    }
                }
            }
            // The ID goes back to IDGenerator only after no link still refers to it.
            IDGenerator.FreeID(tc.ID);
            elements.Remove(tc);
            ConfigurationAreaControl.IsChanged = true;
        }
        /// <summary>
        /// Same test as the flow lookup in DeleteToolboxControl.
        /// </summary>
        private bool IsPartOfFlow(List<Flow> flows)
        {
            Flow myComm = flows.Find(c => c.PathList.Find(t => t.Item1 == ID)!= null);
            if (myComm == null) return false;
            return true;

        }

        /// <summary>
        /// Clicks on the name areas are ignored so renaming does not also select the control.
        /// </summary>
        private async void ToolboxControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && ControlNameTextBlock.IsMouseOver == false && ControlNameTextBox.IsMouseOver == false)
            {   

                var target = sender as Border;
                Keyboard.Focus(target); // Grab the keyboard focus
                e.Handled = true;   // We don't want anyone else messing with this event.
                ConfigurationAreaControl c = ((MainWindow)System.Windows.Application.Current.MainWindow).configurationArea;
                // Ctrl+click on a PC: the first sets Source; a click on a different PC sets
                // Destination, awaits SetFlow and resets element styles; clicking the source again
                // does nothing.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) && this is PC)
                {
                    if(c.Source == null)
                    {
                        c.Source = this;
                        return;
                    }
                    if (this != c.Source)
                    {
                        c.Destination = this;
                        await c.SetFlow();
                        c.ResetElementStyle();
                    }
                }
            }
            return;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            Canvas c = mw.configurationArea.DrawingArea;
            // Deletes only while sp holds keyboard focus.
            if (e.Key == System.Windows.Input.Key.Delete && Keyboard.FocusedElement ==sp)
            {
                DeleteToolboxControl(c.Children, this);
                
            }
        }

        /// <summary>
        /// A double-click swaps the label for the edit box and remembers the current name so an
        /// emptied edit can restore it.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ControlNameTextBox.Visibility = Visibility.Visible;
                ControlNameTextBlock.Visibility = Visibility.Collapsed;
                ControlNameTextBox.Focus();
                ControlNameTextBox.CaretIndex = 10;
                e.Handled = true;
                originalName = ControlName;
            }
        }
        string originalName;

        private void ControlNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox.Text.Length > 0)
            {
                textbox.BorderBrush = borderBrush;
                return;
            }
            textbox.BorderBrush = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// IsChanged is raised on every edit end, even when the name did not change; an empty box
        /// gets the remembered name back.
        /// </summary>
        private void ControlNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ControlNameTextBlock.Visibility = Visibility.Visible;
            ControlNameTextBox.Visibility = Visibility.Collapsed;
            ConfigurationAreaControl.IsChanged = true;
            if (ControlNameTextBox.Text == "") 
            {
                ControlNameTextBox.Text = originalName;
            }
        }
    }
}
