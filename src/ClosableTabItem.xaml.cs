/*
 * A tab item whose header is a ClosableTabHeader built in the constructor. Header close clicks are
 * raised again as this item's CloseButtonClicked, with the item as sender, and the header's title
 * and close-button state are exposed through pass-through properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telnet2
{
    /// <summary>
    /// Interaction logic for ClosableTabItem.xaml
    /// </summary>
    public partial class ClosableTabItem : TabItem
    {
        public event EventHandler CloseButtonClicked;

        public ClosableTabItem()
        {
            InitializeComponent();

            ClosableTabHeader header = new ClosableTabHeader();
            header.CloseButtonClicked += header_CloseButtonClicked;

            this.Header = header;
        }

        void header_CloseButtonClicked(object sender, EventArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, null);
            }
        }

        /// <summary>
        /// These properties cast Header back to ClosableTabHeader, so assigning any other object to
        /// Header makes them throw InvalidCastException.
        /// </summary>
        public string HeaderText
        {
            get { return ((ClosableTabHeader)this.Header).TabHeader; }
            set { ((ClosableTabHeader)this.Header).TabHeader = value; }
        }

        public bool CloseButtonIsVisible
        {
            get { return ((ClosableTabHeader)this.Header).CloseButtonVisable; }
            set { ((ClosableTabHeader)this.Header).CloseButtonVisable = value; }
        }
    }
}
