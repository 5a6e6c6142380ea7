/*
 * A tab header control with a title label and a close button, which passes a click on that button
 * on to listeners through its own CloseButtonClicked event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telnet2
{
    /// <summary>
    /// Interaction logic for ClosableTabHeader.xaml
    /// </summary>
    public partial class ClosableTabHeader : UserControl
    {
        public event EventHandler CloseButtonClicked;

        public ClosableTabHeader()
        {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised with null event arguments, and only when a handler is attached;
            // with none, the click does nothing.
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, null);
            }
        }

        public string TabHeader
        {
            get { return (string)tabTitleLabel.Content; }
            set { tabTitleLabel.Content = value; }
        }

        public bool CloseButtonVisable
        {
            get { return closeButton.Visibility == Visibility.Visible; }
            // Showing the button sets the label's right margin to the button's width so the title
            // stays clear of it. Hiding collapses the button so it takes no space and zeroes that
            // margin; the other three margins are kept.
            set
            {
                if (value)
                {
                    closeButton.Visibility = Visibility.Visible;
                    tabTitleLabel.Margin = new Thickness(tabTitleLabel.Margin.Left, tabTitleLabel.Margin.Top, closeButton.Width, tabTitleLabel.Margin.Bottom);
                }
                else
                {
                    closeButton.Visibility = Visibility.Collapsed;
                    tabTitleLabel.Margin = new Thickness(tabTitleLabel.Margin.Left, tabTitleLabel.Margin.Top, 0, tabTitleLabel.Margin.Bottom);
                }
            }
        }
    }
}
