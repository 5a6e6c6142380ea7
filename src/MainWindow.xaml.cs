/*
 * Hosts a tab control in which each tab holds a TelnetComponent, with a spare last tab titled "+".
 * Focusing the "+" tab turns it into a normal closable tab and appends a new "+" tab. Connection
 * events from a component retitle the tab whose Content is that component. Closing a tab or the
 * window disconnects silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Remoting.Lifetime;

namespace Telnet2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            NewTelnetTab();

            // The window starts with one "+" tab; focusing it runs item_GotFocus, which converts
            // it and adds the next "+" tab.
            tabHandler.SelectedIndex = 0;
            ((ClosableTabItem)tabHandler.Items[0]).Focus();
        }

        private void NewTelnetTab()
        {
            TelnetComponent newTelnet = new TelnetComponent();
            newTelnet.DisconnectedFromServer += telnet_DisconnectedFromServer;
            newTelnet.ConnectionMadeToServer += telnet_ConnectionMadeToServer;

            ClosableTabItem item = new ClosableTabItem() { HeaderText = "+", Content = newTelnet, CloseButtonIsVisible = false };
            item.GotFocus += item_GotFocus;
            item.CloseButtonClicked += item_CloseButtonClicked;

            tabHandler.Items.Add(item);
        }

        void item_CloseButtonClicked(object sender, EventArgs e)
        {
            // When the selected tab is closed, this moves the selection to the previous tab first,
            // so removing it does not land the selection on the "+" tab.
            if (tabHandler.SelectedItem == sender && tabHandler.SelectedIndex > 0)
            {
                tabHandler.SelectedIndex -= 1;
            }

            ((TelnetComponent)((ClosableTabItem)sender).Content).Disconnect(true);
            // Disconnect(true) is silent, so no DisconnectedFromServer event tries to retitle a
            // tab that is being removed.
            tabHandler.Items.Remove(sender);
        }

        void item_GotFocus(object sender, RoutedEventArgs e)
        {
            // The "+" title marks the spare tab. It is renamed before NewTelnetTab runs, so
            // focusing this tab again does not add another one.
            if (((ClosableTabItem)sender).HeaderText == "+")
            {
                ((ClosableTabItem)sender).HeaderText = "Disconnected";
                ((ClosableTabItem)sender).CloseButtonIsVisible = true;

                NewTelnetTab();
            }
        }

        void telnet_ConnectionMadeToServer(object sender, ConnectionMadeToServerEventArgs e)
        {
            // The tab is found by matching its Content to the sending component; First throws if
            // no tab holds it.
            ClosableTabItem item = tabHandler.Items.Cast<ClosableTabItem>().Where(x => x.Content == sender).First();
            item.HeaderText = e.Address;
        }

        void telnet_DisconnectedFromServer(object sender, EventArgs e)
        {
            ClosableTabItem item = tabHandler.Items.Cast<ClosableTabItem>().Where(x => x.Content == sender).First();
            item.HeaderText = "Disconnected";
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every tab, including the unused "+" one, is disconnected silently.
            foreach (ClosableTabItem item in tabHandler.Items.Cast<ClosableTabItem>())
            {
                ((TelnetComponent)item.Content).Disconnect(true);
            }
        }
    }
}
