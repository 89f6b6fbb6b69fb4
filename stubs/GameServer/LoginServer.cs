// Stand-in for the game's login server (module "login"): sign-in, server list, server select, queue and wait.
using System;
using System.Collections.Generic;
using System.Linq;
using MessageCore;
using ShardsMessages.ClientToLogin;
using ShardsMessages.LoginToClient;
using ShardsMessages.SharedClientMessages;
using LoginFailed = ShardsMessages.LoginToClient.LoginFailedMessage;

namespace GameServer
{
    internal class LoginServer : ServerModule
    {
        private readonly Dictionary<string, Account> signedIn = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> waiting = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> steamTickets = new Dictionary<string, string>();
        private readonly List<string> queue = new List<string>();

        public LoginServer(MessageSystem _system, GameServerStandIn _host)
            : base(_system, "login", _host)
        {
            On<LoginHandshake>(LoginHandshake.MessageName, HandleHandshake);
            On<ServerSelected>(ServerSelected.MessageName, HandleServerSelected);
            On<LoginLinkAccountToSteamID>(LoginLinkAccountToSteamID.MessageName, HandleLinkAccount);
            On<LoginCreateAccountForSteamID>(LoginCreateAccountForSteamID.MessageName, HandleCreateAccount);
        }

        // Lets queued logins in as places free, and waiting ones once their user has left the game.
        public void Update()
        {
            foreach (var wait in waiting.Where(w => !host.Game.IsInGame(w.Value)).ToList())
            {
                waiting.Remove(wait.Key);
                SignIn(wait.Key, wait.Value);
            }
            bool changed = false;
            while (queue.Count > 0 && host.PlayerCount < host.Options.MaxPlayers)
            {
                string session = queue[0];
                queue.RemoveAt(0);
                Accept(session);
                changed = true;
            }
            if (changed)
            {
                SendQueuePositions();
            }
        }

        public void SendServerListToAll()
        {
            foreach (string session in signedIn.Keys)
            {
                Send(session, ServerListMessage.MessageName, host.ServerList());
            }
        }

        protected override void OnModuleDisconnect(string _sessionId, string _moduleName)
        {
            base.OnModuleDisconnect(_sessionId, _moduleName);
            signedIn.Remove(_sessionId);
            waiting.Remove(_sessionId);
            steamTickets.Remove(_sessionId);
            if (queue.Remove(_sessionId))
            {
                SendQueuePositions();
            }
        }

        private void HandleHandshake(string _session, LoginHandshake _message)
        {
            string name = (_message.Username ?? "").Trim();
            if (name == "")
            {
                if (string.IsNullOrEmpty(_message.AuthCode))
                {
                    Fail(_session, "Please enter your user name.");
                    return;
                }
                Account linked = host.Accounts.Values.FirstOrDefault(a => a.SteamTicket == _message.AuthCode);
                if (linked != null)
                {
                    SignIn(_session, linked);
                    return;
                }
                steamTickets[_session] = _message.AuthCode;
                Send(_session, LoginLinkOrCreateAccountMessage.MessageName, new LoginLinkOrCreateAccountMessage());
                return;
            }

            Account account;
            if (!host.Accounts.TryGetValue(name, out account))
            {
                account = new Account { Name = name, Password = _message.Password ?? "", UserId = Guid.NewGuid().ToString("N") };
                host.Accounts[name] = account;
                host.Log("login: account " + name + " made");
            }
            else if (account.Password != (_message.Password ?? ""))
            {
                Fail(_session, "Wrong password for " + name + ".");
                return;
            }
            SignIn(_session, account);
        }

        private void HandleLinkAccount(string _session, LoginLinkAccountToSteamID _message)
        {
            string ticket;
            Account account;
            if (!steamTickets.TryGetValue(_session, out ticket))
            {
                Send(_session, LoginLinkAccountFailedMessage.MessageName, new LoginLinkAccountFailedMessage { Reason = "There is no Steam sign-in to link." });
            }
            else if (!host.Accounts.TryGetValue(_message.Username ?? "", out account) || account.Password != (_message.Password ?? ""))
            {
                Send(_session, LoginLinkAccountFailedMessage.MessageName, new LoginLinkAccountFailedMessage { Reason = "Wrong user name or password." });
            }
            else
            {
                account.SteamTicket = ticket;
                SignIn(_session, account);
            }
        }

        private void HandleCreateAccount(string _session, LoginCreateAccountForSteamID _message)
        {
            string ticket;
            string email = (_message.EmailAddress ?? "").Trim();
            string reason = null;
            if (!steamTickets.TryGetValue(_session, out ticket))
            {
                reason = "There is no Steam sign-in to make an account for.";
            }
            else if (!email.Contains("@"))
            {
                reason = "Please enter a valid email address.";
            }
            else if (host.Accounts.ContainsKey(email))
            {
                reason = "An account with this email address already exists.";
            }
            if (reason != null)
            {
                Send(_session, LoginLinkAccountFailedMessage.MessageName, new LoginLinkAccountFailedMessage { Reason = reason });
                return;
            }
            var account = new Account { Name = email, UserId = Guid.NewGuid().ToString("N"), SteamTicket = ticket };
            host.Accounts[email] = account;
            SignIn(_session, account);
        }

        private void SignIn(string _session, Account _account)
        {
            if (host.Game.IsInGame(_account))
            {
                waiting[_session] = _account;
                Send(_session, LoginWaitMessage.MessageName, new LoginWaitMessage { Reason = _account.Name + " is still in the world. Waiting for it to leave..." });
                return;
            }
            signedIn[_session] = _account;
            Send(_session, LoginSuccessMessage.MessageName, new LoginSuccessMessage
            {
                UserId = _account.UserId,
                NewsMessage = "Welcome to " + host.Options.ServerName + ". Players in the world: " + host.PlayerCount + ".",
            });
            Send(_session, ServerListMessage.MessageName, host.ServerList());
        }

        private void HandleServerSelected(string _session, ServerSelected _message)
        {
            if (!signedIn.ContainsKey(_session))
            {
                Refuse(_session, "You are not signed in.");
            }
            else if (!IsOwnAddress(_message.AddressStr))
            {
                Refuse(_session, "No server answers at " + _message.AddressStr + ".");
            }
            else if (host.PlayerCount >= host.Options.MaxPlayers || queue.Count > 0)
            {
                queue.Add(_session);
                SendQueuePositions();
            }
            else
            {
                Accept(_session);
            }
        }

        private void Accept(string _session)
        {
            host.Reserve(signedIn[_session]);
            Send(_session, ServerSelectResponseMessage.MessageName, new ServerSelectResponseMessage { Success = true, Reason = "" });
        }

        private void Refuse(string _session, string _reason)
        {
            Send(_session, ServerSelectResponseMessage.MessageName, new ServerSelectResponseMessage { Success = false, Reason = _reason });
        }

        private void Fail(string _session, string _reason)
        {
            Send(_session, LoginFailed.MessageName, new LoginFailed { Reason = _reason });
        }

        private void SendQueuePositions()
        {
            for (int i = 0; i < queue.Count; ++i)
            {
                Send(queue[i], LoginQueueUpdateMessage.MessageName, new LoginQueueUpdateMessage { Position = i + 1, Size = queue.Count });
            }
        }

        private bool IsOwnAddress(string _address)
        {
            string[] parts = (_address ?? "").Trim().Split(':');
            int port;
            return parts.Length == 2 && (parts[0] == "127.0.0.1" || parts[0] == "localhost")
                && int.TryParse(parts[1], out port) && port == host.GamePort;
        }
    }
}
