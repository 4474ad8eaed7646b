namespace BRATEVEL.BTD.Common
{
    /// <summary>
    /// How the client finds and logs in to the server, as kept in the plain-text settings file.
    /// </summary>
    public class ClientNetworkSettings
    {
        public int _broadcastPort = BTDModel.DefaultBroadcastPort;
        public int _connectionPort = BTDModel.DefaultConnectionPort;
        public bool _specifyServerAddress;
        public string _specifiedServerAddress = "";
        public string _networkUserName = "";
        /// <summary>
        /// Base64 of the password hash.
        /// </summary>
        public string _networkPasswordHash = "";
    }

    /// <summary>
    /// A server the client has connected to before.
    /// </summary>
    public class GoodHost
    {
        public string Name = "";
        public int BroadcastPort;
        public int ConnectionPort;
        public bool SpecifyServerAddress;
        public string SpecifiedServerAddress = "";
        public string UserName = "";
        /// <summary>
        /// Base64 of the password hash.
        /// </summary>
        public string PasswordHash = "";
    }
}
