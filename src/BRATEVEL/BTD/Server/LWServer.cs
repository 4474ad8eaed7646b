using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BRATEVEL.BTD.Common;
using BRATEVEL.Common;

namespace BRATEVEL.BTD.Server
{
    /// <summary>
    /// The client's link to the lightning-warning server. A background loop finds the server,
    /// keeps one TCP connection to it and hands every received line, without the prefix, to the
    /// message callback. Every line either way is the message prefix, a command and its
    /// comma-separated fields.
    /// </summary>
    public class LWServer
    {
        /// <summary>
        /// Read and written through the settings file; a change takes effect on the next connection.
        /// </summary>
        public ClientNetworkSettings NetworkSettings;
        public List<GoodHost> PreviousHosts = new List<GoodHost>();

        private readonly string _messagePrefix;
        private readonly string _clientName;
        private readonly GenericLogFile _swDebugLogFile;
        private readonly Func<bool> _saveNetworkSettings;
        private readonly Action<string> _messageReceived;
        private readonly Action _serverDisconnected;
        private readonly Action _serverConnected;

        /// <summary>
        /// Where the discovery datagram goes when no server address is specified: by default every
        /// host of the local network.
        /// </summary>
        private string _discoveryAddress = "255.255.255.255";
        private int _discoveryTimeoutms = 2000;
        private int _heartbeatTimeoutms = 15000;
        private int _reconnectDelayms = 2000;

        private readonly object _sendLock = new object();
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private TcpClient _tcpClient;
        private StreamWriter _writer;
        private volatile bool _allowConnect = true;
        private volatile bool _stopping;
        private int _lastGoodMessageTick;

        public LWServer(string messagePrefix, int broadcastPort, int connectionPort, string clientName, GenericLogFile swDebugLogFile,
            Func<bool> saveNetworkSettings, Action<string> messageReceived, Action serverDisconnected, Action serverConnected)
        {
            _messagePrefix = messagePrefix;
            _clientName = clientName;
            _swDebugLogFile = swDebugLogFile;
            _saveNetworkSettings = saveNetworkSettings;
            _messageReceived = messageReceived;
            _serverDisconnected = serverDisconnected;
            _serverConnected = serverConnected;
            NetworkSettings = new ClientNetworkSettings { _broadcastPort = broadcastPort, _connectionPort = connectionPort };
        }

        public bool Connected { get; private set; }

        /// <summary>
        /// The Allow Connect switch: false drops the connection and makes no new one.
        /// </summary>
        public bool AllowConnect
        {
            get { return _allowConnect; }
            set
            {
                _allowConnect = value;
                if (!value)
                {
                    CloseConnection();
                }
            }
        }

        public void IniReadSettings(IniFile iniFile)
        {
            _discoveryAddress = iniFile.ReadString("LWServer", "DiscoveryAddress", _discoveryAddress, true);
            _discoveryTimeoutms = iniFile.ReadInt("LWServer", "DiscoveryTimeoutms", _discoveryTimeoutms, true);
            _heartbeatTimeoutms = iniFile.ReadInt("LWServer", "HeartbeatTimeoutms", _heartbeatTimeoutms, true);
            _reconnectDelayms = iniFile.ReadInt("LWServer", "ReconnectDelayms", _reconnectDelayms, true);
        }

        public void StartServerHandler()
        {
            new Thread(ServerHandler) { IsBackground = true, Name = "LWServer" }.Start();
        }

        /// <summary>
        /// Sends one message, given without the prefix (e.g. "DISCONNECT"). False when not connected
        /// or the send fails.
        /// </summary>
        public bool SendMessage(string message)
        {
            lock (_sendLock)
            {
                if (_writer == null)
                {
                    return false;
                }
                try
                {
                    _writer.Write(_messagePrefix + message + "\n");
                    return true;
                }
                catch (Exception ex)
                {
                    _swDebugLogFile.Write("LWServer send failed: " + message, ex, GenericLogFile.Warning);
                    return false;
                }
            }
        }

        /// <summary>
        /// Drops the connection; the loop then connects again with the current settings.
        /// </summary>
        public void Reconnect()
        {
            CloseConnection();
        }

        /// <summary>
        /// Ends the loop and the connection, without calling the disconnected callback.
        /// </summary>
        public void Stop()
        {
            _stopping = true;
            _stopEvent.Set();
            CloseConnection();
        }

        /// <summary>
        /// Called for every well-formed message; silence past the heartbeat timeout drops the link.
        /// </summary>
        public void GoodMessageReceived()
        {
            _lastGoodMessageTick = Environment.TickCount;
        }

        private void CloseConnection()
        {
            lock (_sendLock)
            {
                _tcpClient?.Close();
            }
        }

        private void ServerHandler()
        {
            while (!_stopping)
            {
                if (_allowConnect)
                {
                    try
                    {
                        IPAddress address = FindServer();
                        if (address != null)
                        {
                            RunConnection(address);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!_stopping)
                        {
                            _swDebugLogFile.Write("LWServer connection error", ex, GenericLogFile.Warning);
                        }
                    }
                }
                _stopEvent.WaitOne(_reconnectDelayms);
            }
        }

        /// <summary>
        /// The specified address, else the sender of the first answer to a discovery datagram.
        /// </summary>
        private IPAddress FindServer()
        {
            ClientNetworkSettings settings = NetworkSettings;
            if (settings._specifyServerAddress)
            {
                return IPAddress.Parse(settings._specifiedServerAddress);
            }
            using (UdpClient udpClient = new UdpClient())
            {
                udpClient.EnableBroadcast = true;
                udpClient.Client.ReceiveTimeout = _discoveryTimeoutms;
                byte[] request = Encoding.UTF8.GetBytes(_messagePrefix + "DISCOVER," + _clientName);
                udpClient.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(_discoveryAddress), settings._broadcastPort));
                IPEndPoint server = null;
                string answer = Encoding.UTF8.GetString(udpClient.Receive(ref server));
                if (!answer.StartsWith(_messagePrefix + "SERVER"))
                {
                    _swDebugLogFile.Write("LWServer unexpected discovery answer: " + answer, GenericLogFile.Warning);
                    return null;
                }
                return server.Address;
            }
        }

        private void RunConnection(IPAddress address)
        {
            ClientNetworkSettings settings = NetworkSettings;
            TcpClient tcpClient = new TcpClient();
            try
            {
                tcpClient.Connect(address, settings._connectionPort);
                tcpClient.ReceiveTimeout = _heartbeatTimeoutms;
                NetworkStream stream = tcpClient.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                lock (_sendLock)
                {
                    _tcpClient = tcpClient;
                    _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                }
                if (!_allowConnect || _stopping)
                {
                    return;
                }
                _lastGoodMessageTick = Environment.TickCount;
                Connected = true;
                _swDebugLogFile.Write("LWServer connected to " + address + ":" + settings._connectionPort, GenericLogFile.Detailed);
                SendMessage("CONNECT," + _clientName + "," + settings._networkUserName + "," + settings._networkPasswordHash);
                RememberGoodHost(address.ToString(), settings);
                _serverConnected();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(_messagePrefix))
                    {
                        _messageReceived(line.Substring(_messagePrefix.Length));
                    }
                    else
                    {
                        _swDebugLogFile.Write("LWServer line without prefix: " + line, GenericLogFile.Warning);
                    }
                    if (unchecked(Environment.TickCount - _lastGoodMessageTick) > _heartbeatTimeoutms)
                    {
                        _swDebugLogFile.Write("LWServer heartbeat timeout", GenericLogFile.Warning);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!_stopping)
                {
                    _swDebugLogFile.Write("LWServer connection lost", ex, GenericLogFile.Warning);
                }
            }
            finally
            {
                lock (_sendLock)
                {
                    _tcpClient = null;
                    _writer = null;
                }
                tcpClient.Close();
                if (Connected)
                {
                    Connected = false;
                    if (!_stopping)
                    {
                        _serverDisconnected();
                    }
                }
            }
        }

        /// <summary>
        /// Puts the host just connected to at the top of the previous hosts and saves them, unless
        /// it is already there.
        /// </summary>
        private void RememberGoodHost(string address, ClientNetworkSettings settings)
        {
            if (PreviousHosts.Count > 0 && PreviousHosts[0].SpecifiedServerAddress == address && PreviousHosts[0].BroadcastPort == settings._broadcastPort
                && PreviousHosts[0].ConnectionPort == settings._connectionPort && PreviousHosts[0].SpecifyServerAddress == settings._specifyServerAddress
                && PreviousHosts[0].UserName == settings._networkUserName && PreviousHosts[0].PasswordHash == settings._networkPasswordHash)
            {
                return;
            }
            PreviousHosts.RemoveAll(host => host.SpecifiedServerAddress == address && host.ConnectionPort == settings._connectionPort);
            PreviousHosts.Insert(0, new GoodHost
            {
                Name = address + ":" + settings._connectionPort,
                BroadcastPort = settings._broadcastPort,
                ConnectionPort = settings._connectionPort,
                SpecifyServerAddress = settings._specifyServerAddress,
                SpecifiedServerAddress = address,
                UserName = settings._networkUserName,
                PasswordHash = settings._networkPasswordHash
            });
            if (!_saveNetworkSettings())
            {
                _swDebugLogFile.Write("LWServer could not save the previous hosts", GenericLogFile.Warning);
            }
        }
    }
}
