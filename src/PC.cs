/*
 * A toolbox item standing for a PC with exactly one network card, given fixed placeholder
 * addresses. Double-clicking opens its editor and marks the configuration area changed. Dropping a
 * link end onto it plugs that link into the card if the card is free.
 */
using System.Windows;
using System.Windows.Input;

namespace NetworkConfigurator
{
    public class PC : ToolboxControl
    {
        public NetworkInterfaceCard InterfaceCard { get; set; }

        public PC()
        {
            ControlName = "PC " + ID;
            ImageSource = "Images/pc.png";

            InterfaceCard = new NetworkInterfaceCard
            {
                IPAddress = "1.2.3.4",
                MACAddress = "aa:bb:cc:dd:ee:ff"
            };
        }

        public PC(ToolboxControl tc) : base(tc)
        {
            ControlName = tc.ControlName + " " + ID;

            InterfaceCard = new NetworkInterfaceCard
            {
                IPAddress = "1.2.3.4",
                MACAddress = "aa:bb:cc:dd:ee:ff"
            };
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // A double-click while the mouse is over the name text opens no editor.
            if (ControlNameTextBlock.IsMouseOver) return;

            MainWindow mw = (MainWindow)Application.Current.MainWindow;

            PCEditorWindow pced = new PCEditorWindow(this, mw);
            pced.ShowDialog();
            // Set after the modal editor closes, whether or not anything was edited.
            ConfigurationAreaControl.IsChanged = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            e.Handled = true;

            if (!e.Data.GetDataPresent("LinkControl")) { return; }
            
            LinkControl lc = (LinkControl)e.Data.GetData("LinkControl");

            // The "string" entry names which end of the link is being dropped: "start" fills the
            // link's start port and anything else its end port. The port number is 0 in both cases
            // because the PC has only one card.
            if ((string)e.Data.GetData("string") == "start")
            {
                if (InterfaceCard.PluggedLink == null)
                { 
                    InterfaceCard.PluggedLink = lc;
                    lc.PortIndexStart = 0;
                    base.OnDrop(e);

                }
                else
                {
                    // A refused drop does not reach base.OnDrop, and the link gets no port from
                    // this PC.
                    MessageBox.Show("The PC's network interface card is already occupied. Unplug then try again.", "NIC occupied", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                if (InterfaceCard.PluggedLink == null)
                {
                    InterfaceCard.PluggedLink = lc;
                    lc.PortIndexEnd = 0;
                    base.OnDrop(e);

                }
                else
                {
                    MessageBox.Show("The PC's network interface card is already occupied. Unplug then try again.", "NIC occupied", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
