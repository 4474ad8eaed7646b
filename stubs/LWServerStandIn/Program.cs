// Stands in for the lightning-warning server that the messenger (LWServer) connects to. It works on
// loopback only: it answers discovery datagrams, accepts messenger connections up to a maximum number
// of clients, sends heartbeats, answers module-info requests with its own module data, and sends every
// line typed on standard input to the connected clients.
//
// Usage: mono LWServerStandIn.exe [connectionPort] [broadcastPort] [maxClients] [heartbeatSeconds]
// Every line either way is the prefix (e.g. "$BTD,"), a command and its comma-separated fields; the
// prefix is the one each client used in its CONNECT line. Lines typed on standard input are sent with
// that prefix added, e.g. "WARNING:,0,1,1,0,0".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace LWServerStandIn
{
    internal class Client
    {
        public string Prefix;
        public StreamWriter Writer;
        public TcpClient TcpClient;

        public void Send(string message)
        {
            lock (this)
            {
                Writer.Write(Prefix + message + "\n");
            }
        }
    }

    internal static class Program
    {
        private static readonly List<Client> clients = new List<Client>();
        private static int maxClients = 2;

        private static void Main(string[] args)
        {
            int connectionPort = args.Length > 0 ? int.Parse(args[0]) : 48801;
            int broadcastPort = args.Length > 1 ? int.Parse(args[1]) : 48800;
            maxClients = args.Length > 2 ? int.Parse(args[2]) : maxClients;
            int heartbeatSeconds = args.Length > 3 ? int.Parse(args[3]) : 5;

            new Thread(() => AnswerDiscovery(broadcastPort)) { IsBackground = true }.Start();
            TcpListener listener = new TcpListener(IPAddress.Loopback, connectionPort);
            listener.Start();
            new Thread(() => AcceptClients(listener)) { IsBackground = true }.Start();
            new Thread(() => SendHeartbeats(heartbeatSeconds)) { IsBackground = true }.Start();
            Console.WriteLine("LWServerStandIn listening on 127.0.0.1:" + connectionPort + ", discovery on port " + broadcastPort + ", at most " + maxClients + " clients");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() != "")
                {
                    SendToAll(line.Trim());
                }
            }
        }

        private static void AnswerDiscovery(int broadcastPort)
        {
            using (UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, broadcastPort)))
            {
                while (true)
                {
                    IPEndPoint from = null;
                    string request = Encoding.UTF8.GetString(udpClient.Receive(ref from));
                    int at = request.IndexOf("DISCOVER,", StringComparison.Ordinal);
                    if (at < 0)
                    {
                        continue;
                    }
                    Console.WriteLine("Discovery from " + from + ": " + request);
                    byte[] answer = Encoding.UTF8.GetBytes(request.Substring(0, at) + "SERVER," + Environment.MachineName);
                    udpClient.Send(answer, answer.Length, from);
                }
            }
        }

        private static void AcceptClients(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcpClient = listener.AcceptTcpClient();
                new Thread(() => ServeClient(tcpClient)) { IsBackground = true }.Start();
            }
        }

        private static void ServeClient(TcpClient tcpClient)
        {
            Client client = null;
            try
            {
                NetworkStream stream = tcpClient.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line = reader.ReadLine();
                int at = line == null ? -1 : line.IndexOf("CONNECT,", StringComparison.Ordinal);
                if (at < 0)
                {
                    return;
                }
                Console.WriteLine("Connect from " + tcpClient.Client.RemoteEndPoint + ": " + line);
                Client newClient = new Client { Prefix = line.Substring(0, at), TcpClient = tcpClient, Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true } };
                lock (clients)
                {
                    if (clients.Count >= maxClients)
                    {
                        newClient.Send("CONNECT-REJECT,MAX-CLIENTS");
                        Console.WriteLine("Rejected: already " + clients.Count + " clients");
                        return;
                    }
                    client = newClient;
                    clients.Add(client);
                }
                client.Send("CONNECT-ACCEPT");
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("Received: " + line);
                    if (!line.StartsWith(client.Prefix, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    string[] fields = line.Substring(client.Prefix.Length).Split(',');
                    if (fields[0] == "GET-MODULE-INFO" && fields.Length == 2)
                    {
                        client.Send(ModuleInfo(int.Parse(fields[1], CultureInfo.InvariantCulture)));
                    }
                    else if (fields[0] == "DISCONNECT")
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Client connection lost: " + ex.Message);
            }
            finally
            {
                if (client != null)
                {
                    lock (clients)
                    {
                        clients.Remove(client);
                    }
                    Console.WriteLine("Client disconnected");
                }
                tcpClient.Close();
            }
        }

        /// <summary>
        /// This program's own data: its version, a serial number made from the machine name and the
        /// module index, the date of its executable and its name as the part number.
        /// </summary>
        private static string ModuleInfo(int index)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return "MODULE-INFO," + index.ToString(CultureInfo.InvariantCulture) + "," + assembly.GetName().Version + ","
                + Environment.MachineName.ToUpperInvariant() + "-" + index.ToString(CultureInfo.InvariantCulture) + ","
                + File.GetLastWriteTime(assembly.Location).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ","
                + assembly.GetName().Name;
        }

        private static void SendHeartbeats(int heartbeatSeconds)
        {
            while (true)
            {
                Thread.Sleep(heartbeatSeconds * 1000);
                SendToAll("HEARTBEAT");
            }
        }

        private static void SendToAll(string message)
        {
            lock (clients)
            {
                foreach (Client client in clients.ToArray())
                {
                    try
                    {
                        client.Send(message);
                    }
                    catch (Exception)
                    {
                        client.TcpClient.Close();
                    }
                }
            }
            Console.WriteLine("Sent to " + clients.Count + " clients: " + message);
        }
    }
}
