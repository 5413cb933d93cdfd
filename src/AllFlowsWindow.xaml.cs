/*
 * Lists the flows of the main window's configuration area and lets the user remove or edit each
 * one, with every row's buttons carrying their Flow as DataContext. Remove takes the flow's
 * throughput back off the links on its route and drops the flow. Edit points the configuration
 * area at the flow's endpoints and awaits SetFlow while this window is disabled. After either, the
 * list is rebound, and the window closes once no flows remain.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NetworkConfigurator
{
    /// <summary>
    /// Interaction logic for AllFlowsWindow.xaml
    /// </summary>
    public partial class AllFlowsWindow : Window
    {
        MainWindow mainWindow;
        List<Flow> Flows;

        public AllFlowsWindow()
        {
            InitializeComponent();

            mainWindow = (MainWindow)Application.Current.MainWindow;

            Flows = mainWindow.configurationArea.Flows;

            flowsListBox.DataContext = Flows;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            Flow flow = (sender as Button).DataContext as Flow;

            foreach (LinkControl link in mainWindow.configurationArea.GetLinksPartOfFlow(flow))
            {
                link.UsedBandwidth -= flow.Throughput;
            }

            Flows.Remove(flow);
            ConfigurationAreaControl.IsChanged = true;

            // Setting ItemsSource to null and back makes the ListBox rebuild its rows, since a
            // List<T> sends no change notices.
            flowsListBox.ItemsSource = null;
            flowsListBox.ItemsSource = Flows;

            if (Flows.Count == 0)
            {
                Close();
            }
        }

        private async void Edit_Click(object sender, RoutedEventArgs e)
        {
            Flow flow = (sender as Button).DataContext as Flow;

            mainWindow.configurationArea.Source = flow.Source;
            mainWindow.configurationArea.Destination = flow.Destination;

            IsEnabled = false;

            await mainWindow.configurationArea.SetFlow();

            IsEnabled = true;

            flowsListBox.ItemsSource = null;
            flowsListBox.ItemsSource = Flows;

            if (Flows.Count == 0)
            {
                Close();
            }
        }
    }
}
