// The client's shared message library: messages the login server sends to the client.
namespace ShardsMessages.LoginToClient
{
    public class LoginSuccessMessage
    {
        public const string MessageName = "LoginToClient.LoginSuccessMessage";
        public string UserId;
        public string NewsMessage;
    }

    public class LoginFailedMessage
    {
        public const string MessageName = "LoginToClient.LoginFailedMessage";
        public string Reason;
    }

    public class ServerSelectResponseMessage
    {
        public const string MessageName = "LoginToClient.ServerSelectResponseMessage";
        public bool Success;
        public string Reason;
    }

    public class LoginQueueUpdateMessage
    {
        public const string MessageName = "LoginToClient.LoginQueueUpdateMessage";
        public int Position;
        public int Size;
    }

    public class LoginLinkOrCreateAccountMessage
    {
        /// <summary>
        /// Has no fields; the type alone is the message.
        /// </summary>
        public const string MessageName = "LoginToClient.LoginLinkOrCreateAccountMessage";
    }

    public class LoginLinkAccountFailedMessage
    {
        public const string MessageName = "LoginToClient.LoginLinkAccountFailedMessage";
        public string Reason;
    }

    public class ServerListMessage
    {
        public const string MessageName = "LoginToClient.ServerListMessage";
        public ServerListItem[] ServerList;
    }

    /// <summary>
    /// Unlike the other messages these field names are lower-case. Under a serializer that matches
    /// by name, renaming any of them breaks agreement with the sender.
    /// </summary>
    public class ServerListItem
    {
        public string addressStr;
        public string serverName;
        public string serverDescription;
        public string curMaps;
        public bool whitelistRequired;
        public string modName;
        public int curPlayers;
        public int maxPlayers;
        public bool isOffical;
    }
}
