/*
 * A toolbox item standing for a switch with 24 ports. Each port is a slot in PortsList and is
 * empty while null. Dropping a link end onto the switch puts the link in the lowest empty slot and
 * records that slot's index as the link's start or end port.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace NetworkConfigurator
{
    public class Switch : ToolboxControl
    {
        /// <summary>
        /// Both constructors give every switch this same value.
        /// </summary>
        public string MininetID { get; set; }
        public int NumberOfOccupiedPorts { get; set; }
        public int NumberOfPorts { get; set; }
        public List<LinkControl> PortsList { get; set; }

        public Switch()
        {
            ControlName = "Switch " + ID;
            ImageSource = "Images/switch.png";
            MininetID = "00:00:00:00:00:00:00:01";

            PortsList = new List<LinkControl>(NumberOfOccupiedPorts);

            NumberOfPorts = 24;

            // Adds 24 null slots, so port i is PortsList[i] and every port starts empty; OnDrop
            // assigns by index and relies on these slots existing.
            for (int i = 0; i < 24; ++i) PortsList.Add(null); //Initialize List
        }

        public Switch(ToolboxControl tc) : base(tc)
        {
            ControlName = "Switch " + ID;
            MininetID = "00:00:00:00:00:00:00:01";

            PortsList = new List<LinkControl>(NumberOfOccupiedPorts);

            NumberOfPorts = 24;

            for (int i = 0; i < 24; ++i) PortsList.Add(null); //Initialize List
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Returns before base.OnMouseDoubleClick when the mouse is over the name text, so in
            // that case the base handler is not reached either.
            if (ControlNameTextBlock.IsMouseOver) return;

            base.OnMouseDoubleClick(e);

            MainWindow mw = (MainWindow)Application.Current.MainWindow;

            SwitchEditorWindow sew = new SwitchEditorWindow(this, mw);
            sew.ShowDialog();
            ConfigurationAreaControl.IsChanged = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            e.Handled = true;

            if (!e.Data.GetDataPresent("LinkControl")) { return; }

            LinkControl lc = (LinkControl)e.Data.GetData("LinkControl");

            // The counter, not a scan, decides whether the switch is full; OnDrop adds one to it
            // for each slot it fills.
            if (NumberOfOccupiedPorts < NumberOfPorts)
            {
                int index = FindFreePortIndex();

                PortsList[index] = lc;
                ++NumberOfOccupiedPorts;

                // As with the PC and router, "start" sets the link's start port and any other
                // value its end port.
                if ((string)e.Data.GetData("string") == "start")
                {
                    lc.PortIndexStart = index;
                }
                else
                {
                    lc.PortIndexEnd = index;
                }

                base.OnDrop(e);
            }
            else
            {
                MessageBox.Show("All ports are occupied.");
            }
        }

        /// <summary>
        /// Returns the lowest null slot, so with ports 0 and 1 taken and 2 free the next link gets
        /// port 2; -1 means no slot is free.
        /// </summary>
        private int FindFreePortIndex()
        {
            for (int i = 0; i < NumberOfPorts; ++i)
            {
                if (PortsList[i] == null) return i;
            }
            return -1;
        }
    }
}
