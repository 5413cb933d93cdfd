/*
 * A toolbox item standing for a router with a list of network cards. Double-clicking opens its
 * editor and marks the configuration area changed. Dropping a link end onto it opens a modal
 * dialog to pick which card the link plugs into.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace NetworkConfigurator
{
    public class Router : ToolboxControl
    {
        private const int StartingNumberOfInterfaceCards = 4;

        public ObservableCollection<NetworkInterfaceCard> InterfaceCards { get; set; }

        /// <summary>
        /// Creates no card list; only the overload taking a ToolboxControl fills InterfaceCards.
        /// </summary>
        public Router()
        {

        }

        public Router(ToolboxControl tc) : base(tc)
        {
            ControlName = "Router " + ID;

            InterfaceCards = new ObservableCollection<NetworkInterfaceCard>();
            for (int i = 0; i < StartingNumberOfInterfaceCards; ++i)
            {
                InterfaceCards.Add(new NetworkInterfaceCard
                {
                    Index = i,
                    IPAddress = "192.168.0." + (i + 1),
                    MACAddress = "12:34:56:78:91:2" + i,
                    PluggedLink = null
                });
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (ControlNameTextBlock.IsMouseOver) return;

            MainWindow mw = (MainWindow)Application.Current.MainWindow;

            RouterEditorWindow reW = new RouterEditorWindow(this, mw);
            reW.ShowDialog();
            ConfigurationAreaControl.IsChanged = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            e.Handled = true;

            // When AreAllNICsOccupied reports true, the picker opens with no link and an empty
            // side, and the drop goes no further, not even to base.OnDrop.
            if (AreAllNICsOccupied(InterfaceCards))
            {
                SelectNetworkInterfaceCard(this, null, "");
                return;
            }

            if (e.Data.GetDataPresent("LinkControl"))
            {
                LinkControl lc = (LinkControl)e.Data.GetData("LinkControl");

                if ((string)e.Data.GetData("string") == "start")
                {
                    SelectNetworkInterfaceCard(this, lc, "start");
                }
                else
                {
                    SelectNetworkInterfaceCard(this, lc, "end");
                }
                // ShowDialog blocks, so by the time base.OnDrop runs the dialog has closed and any
                // chosen port index is already on the link.
                base.OnDrop(e);
            }
        }

        /// <summary>
        /// If side = start this function is called from a start drop (i.e a Router is the start of a link)
        /// If side = end this function is called from an end drop (i.e a Router is the end of a link)
        /// </summary>
        private void SelectNetworkInterfaceCard(Router r, LinkControl link, string side)
        {
            NetworkInterfaceCardSelection nics = new NetworkInterfaceCardSelection(r, link, side);
            nics.ShowDialog();
        }
    }
}
