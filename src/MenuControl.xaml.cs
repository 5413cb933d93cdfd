/*
 * Handles the main menu: it opens the flow list, shows or hides the toolbox rows of the main
 * window's grid, pushes the configuration area's flows through FlowPusher and keeps
 * FlowPusher.BaseUri in step with a text box. Every handler works on the application's main window
 * cast to MainWindow, so the control must be hosted in an application whose main window is that
 * type.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace NetworkConfigurator
{
    /// <summary>
    /// Interaction logic for MenuControl.xaml
    /// </summary>
    public partial class MenuControl : UserControl
    {
        /// <summary>
        /// Cached once in the constructor, so Application.Current.MainWindow must already be set
        /// when this control is built; PushFlows_Click reads the window from here.
        /// </summary>
        private MainWindow mainWindow;

        public MenuControl()
        {
            InitializeComponent();
            mainWindow = (MainWindow)Application.Current.MainWindow;
        }

        private void AllFlows_Click(object sender, RoutedEventArgs e)
        {
            // With at least one flow, the modal list window opens and the method returns before
            // the notice; with none, only the notice is shown.
            if (((MainWindow)Application.Current.MainWindow).configurationArea.Flows.Count > 0)
            {
                AllFlowsWindow allFlowsWindow = new AllFlowsWindow();
                allFlowsWindow.ShowDialog();
                return;
            }

            MessageBox.Show("No flows have been established.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void ToolboxMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            // The menu item's own checked state picks the layout: checked gives grid rows 1 and 2
            // heights of 15 and 60, unchecked collapses both to 0.
            if ((sender as MenuItem).IsChecked)
            {
                mw.grid1.RowDefinitions[1].Height = new GridLength(15);
                mw.grid1.RowDefinitions[2].Height = new GridLength(60);
                return;
            }
            mw.grid1.RowDefinitions[1].Height = new GridLength(0);
            mw.grid1.RowDefinitions[2].Height = new GridLength(0);
        }

        private async void PushFlows_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow.configurationArea.Flows.Count == 0)
            {
                MessageBox.Show("No flows have been established.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The spinner is shown and the window disabled before the await; the success path and
            // both catch blocks each hide the spinner and enable the window again.
            mainWindow.loadingSpinner.Visibility = Visibility.Visible;
            mainWindow.IsEnabled = false;
            mainWindow.MessageTextBlock.Text = "Pushing flows...";
            try
            {
                await FlowPusher.PushFlows(mainWindow.configurationArea.Flows);
                mainWindow.loadingSpinner.Visibility = Visibility.Hidden;
                mainWindow.IsEnabled = true;
                MessageBox.Show("Flows successfully pushed.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (HttpRequestException ex)
            {
                mainWindow.loadingSpinner.Visibility = Visibility.Hidden;
                mainWindow.IsEnabled = true;
                // A refused status has no inner exception, so only a failed connection adds a line.
                MessageBox.Show(ex.Message + "\n" + ex.InnerException?.Message, "Flow pushing error.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                mainWindow.loadingSpinner.Visibility = Visibility.Hidden;
                mainWindow.IsEnabled = true;
                // Any failure other than an HttpRequestException shows this fixed text, not the
                // exception's message.
                MessageBox.Show("An unknown error occured.", "Flow pushing error.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on each keystroke, so a push uses whatever address text the box holds at the
            // moment of the click.
            FlowPusher.BaseUri = ((TextBox)sender).Text;
        }
    }
}
