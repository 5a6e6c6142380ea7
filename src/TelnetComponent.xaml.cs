/*
 * A telnet-style client panel that connects over TCP, optionally wrapped in SSL, sends typed lines
 * and shows received lines. Connecting runs on a background thread, which on success starts a
 * second background thread that reads lines until the stream ends or fails, and then calls
 * Disconnect. The client, writer and state fields are shared by these threads and the UI thread,
 * and every control change goes through Dispatcher.Invoke. Connection and disconnection are
 * reported to the host through events raised on the UI thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Net.Security;

namespace Telnet2
{
    /// <summary>
    /// Interaction logic for TelnetComponent.xaml
    /// </summary>
    public partial class TelnetComponent : UserControl
    {
        enum MessageType { System, User, Server, Error };
        enum RunningState { Stopped, Running, Errored };

        private TcpClient client;
        private Thread listeningThread;
        /// <summary>
        /// Set to Running just before the listener starts and to Stopped by Disconnect; the
        /// listener reads it to tell a deliberate close from a dropped connection.
        /// </summary>
        private RunningState state;
        private StreamWriter writer;

        public delegate void ConnectionMadeToServerEventHandler(object sender, ConnectionMadeToServerEventArgs e);
        public event ConnectionMadeToServerEventHandler ConnectionMadeToServer;
        public event EventHandler DisconnectedFromServer;
        public event EventHandler CloseRequested;

        public TelnetComponent()
        {
            InitializeComponent();
        }

        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            // While connected, the button acts as Disconnect. Closing the stream ends the
            // listener's read, and the listener then calls Disconnect itself.
            if (state == RunningState.Running)
            {
                client.GetStream().Close();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(addressBox.Text))
                {
                    MessageBox.Show("You must specify an address.", "Error");
                    return;
                }

                int port;

                // TryParse rejects non-numbers, and the range check keeps 1 to IPEndPoint.MaxPort
                // (65535), so "0" or "70000" shows the error.
                if (!int.TryParse(portBox.Text, out port) || port < 1 || port > IPEndPoint.MaxPort)
                {
                    MessageBox.Show("Port must be a number between 1 and 65535.", "Error");
                    return;
                }

                outputBox.Text = "";

                connectButton.IsEnabled = false;
                addressBox.IsEnabled = false;
                portBox.IsEnabled = false;

                WriteLine("Attempting connection...");

                // The TcpClient constructor blocks while it resolves and connects, so that work
                // runs off the UI thread. As a background thread it ends with the window instead of
                // keeping the process alive.
                Thread thread = new Thread(ConnectToServer);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void ConnectToServer()
        {
            string server = "";
            int port = 0;
            bool ssl = false;

            // The control values are read on the UI thread. Parse cannot fail because the port was
            // validated and the box disabled before this thread started.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    server = addressBox.Text;
                    port = int.Parse(portBox.Text);
                    ssl = sslBox.IsChecked ?? false;
                }));

            try
            {
                client = new TcpClient(server, port);

                Stream stream = client.GetStream();

                if (ssl)
                {
                    SslStream sslStream = new SslStream(stream);
                    // The server's certificate is checked against the address as typed, used as
                    // the host name.
                    sslStream.AuthenticateAsClient(server);
                    stream = sslStream;
                }

                // The writer wraps the plain or SSL stream; with AutoFlush on, each line from
                // sendButton_Click goes out as soon as it is written.
                writer = new StreamWriter(stream);
                writer.AutoFlush = true;

                // This is set before the listener starts, so a read error at any time after the
                // connection sees Running and reaches Disconnect.
                state = RunningState.Running;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    connectButton.Content = "Disconnect";
                    connectButton.IsEnabled = true;
                    portBox.IsEnabled = false;
                    addressBox.IsEnabled = false;

                    inputBox.IsEnabled = true;
                    sendButton.IsEnabled = true;
                }));

                WriteLine("Connected.");

                this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The event is raised on the UI thread with the address as typed, which
                        // the host shows as the tab title.
                        if (ConnectionMadeToServer != null)
                        {
                            ConnectionMadeToServer(this, new ConnectionMadeToServerEventArgs(server));
                        }
                    }));

                // The listener starts last, so a Disconnect it runs comes after the connected state
                // is shown. It gets the plain or SSL stream so it reads through the same layer the
                // writer uses.
                listeningThread = new Thread(ServerListener);
                listeningThread.IsBackground = true;
                listeningThread.Start(stream);
            }
            catch
            {
                // A failed SSL handshake leaves the TCP connection open, so it is closed here.
                if (client != null)
                {
                    client.Close();
                }

                // Any exception from resolving, connecting or the handshake ends here. The inputs
                // are re-enabled so another attempt can be made.
                WriteLine("Unable to connect.");

                this.Dispatcher.Invoke(new Action(() =>
                {
                    connectButton.IsEnabled = true;
                    addressBox.IsEnabled = true;
                    portBox.IsEnabled = true;
                }));
            }
        }

        private void ServerListener(object stream)
        {
            try
            {
                StreamReader reader = new StreamReader((Stream)stream);
                string str = "";

                // ReadLine returns null at end of stream, which ends the loop without writing a
                // line.
                while ((str = reader.ReadLine()) != null)
                {
                    WriteLine(str, MessageType.Server);
                }

                Disconnect();
            }
            catch
            {
                // A failure after Disconnect has already set Stopped is ignored, so Disconnect
                // does not run twice; any other failure counts as the connection dropping.
                if (state != RunningState.Stopped)
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Callable from any thread: it marks the state Stopped, resets the controls, and disposes
        /// the writer, which closes the stream under it. It then closes the network stream if still
        /// connected. With silent set, the host gets no DisconnectedFromServer event; this is used
        /// when a tab or the window closes. Any exception is written to the output as an error line
        /// rather than propagating.
        /// </summary>
        public void Disconnect(bool silent = false)
        {
            try
            {
                WriteLine("Disconnecting from server.");

                // Stopped is set before the stream is closed, so the listener's resulting read
                // failure is ignored instead of calling Disconnect again.
                state = RunningState.Stopped;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    connectButton.Content = "Connect";
                    portBox.IsEnabled = true;
                    addressBox.IsEnabled = true;

                    inputBox.IsEnabled = false;
                    sendButton.IsEnabled = false;
                }));

                writer.Dispose();

                if (client.Connected)
                {
                    client.GetStream().Close();
                }

                WriteLine("Disconnected.");

                if (!silent)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (DisconnectedFromServer != null)
                        {
                            DisconnectedFromServer(this, null);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLine(ex.Message, MessageType.Error);
            }
        }

        /// <summary>
        /// The line goes to the writer first, so it is echoed with the [sent] prefix only after it
        /// has been handed to the connection.
        /// </summary>
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                writer.WriteLine(inputBox.Text);
                WriteLine(inputBox.Text, MessageType.User);

                inputBox.Text = "";
            }
            catch (Exception ex)
            {
                // A connection that broke before the listener noticed makes the write throw; the
                // line stays in the input box and the error is shown.
                WriteLine(ex.Message, MessageType.Error);
            }
        }

        /// <summary>
        /// Callable from any thread, because the append runs through Dispatcher.Invoke, which waits
        /// until the UI thread has run it. Each message becomes one line, prefixed by its type
        /// except for server text; for example, WriteLine("Connected.") appends "[system]
        /// Connected.".
        /// </summary>
        private void WriteLine(string str, MessageType messageType = MessageType.System)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (messageType)
                {
                    case MessageType.Server:
                        outputBox.Text += str + Environment.NewLine;
                        break;

                    case MessageType.System:
                        outputBox.Text += "[system] " + str + Environment.NewLine;
                        break;

                    case MessageType.User:
                        outputBox.Text += "[sent] " + str + Environment.NewLine;
                        break;

                    case MessageType.Error:
                        outputBox.Text += "[error] " + str + Environment.NewLine;
                        break;

                    default:
                        outputBox.Text += str + Environment.NewLine;
                        break;
                }

                outputBox.ScrollToEnd();
            }));
        }

        private void inputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter sends the line and is marked handled so the box does not also take it.
                // Shift+Enter is left to the box's own handling.
                if (!e.KeyboardDevice.IsKeyDown(Key.LeftShift) && !e.KeyboardDevice.IsKeyDown(Key.RightShift))
                {
                    e.Handled = true;

                    sendButton_Click(this, null);
                }
            }
        }
    }
}
