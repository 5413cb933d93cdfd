/*
 * A dialog in which the user picks which of a router's cards a link plugs into, with the Router as
 * its DataContext. The choice is applied only when the window closes. Closing is cancelled, and an
 * error text shown, while the converter maps the card list to Visible and no card is selected.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NetworkConfigurator.Converters;

namespace NetworkConfigurator
{
    /// <summary>
    /// Interaction logic for NetworkInterfaceCardSelection.xaml
    /// </summary>
    public partial class NetworkInterfaceCardSelection : Window
    {
        LinkControl link;
        string side;
        Router r;

        public NetworkInterfaceCardSelection(Router r, LinkControl link, string side)
        {
            InitializeComponent();

            this.link = link;
            this.side = side;
            DataContext = r;
            this.r = r;

            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            // Centres the dialog over the main window: with the main window at Left 100 and Width
            // 800 and the dialog 300 wide, Left is 100 + 400 - 150 = 350.
            this.Left = mw.Left + mw.Width / 2 - this.Width / 2;
            this.Top = mw.Top + mw.Height / 2 - this.Height / 2;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            NetworkInterfaceCard currentNIC = NICComboBox.SelectedItem as NetworkInterfaceCard;

            ValueToVisibilityConverter converter = new ValueToVisibilityConverter();
            bool exist = (Visibility)converter.Convert(r.InterfaceCards, null, "OccupiedNICs", null) == Visibility.Visible;

            if (exist)
            {
                if (currentNIC == null)
                {
                    closingErrorTextBlock.Visibility = Visibility.Visible;
                    e.Cancel = true;
                    return;
                }
                currentNIC.PluggedLink = link;

                // Side "start" sets the link's start port and any other value its end port; the
                // port number is the card's position in the router's list.
                if (side == "start")
                {
                    link.PortIndexStart = r.InterfaceCards.IndexOf(currentNIC);
                }
                else
                {
                    link.PortIndexEnd = r.InterfaceCards.IndexOf(currentNIC);
                }
            }
        }
    }
}
