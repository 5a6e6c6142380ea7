/*
 * Event data carrying the address a telnet tab has connected to.
 */
using System;

namespace Telnet2
{
    public class ConnectionMadeToServerEventArgs : EventArgs
    {
        public string Address { get; set; }

        public ConnectionMadeToServerEventArgs(string address)
        {
            Address = address;
        }
    }
}
