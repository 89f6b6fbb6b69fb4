// Stand-in for the game's servers, command line: --login-port N (4004) --game-port N (3000) --max-players N --world NAME
// --immortal LEVEL (new characters are immortals of that access level) --edit-mode --mod-bundle NAME:TYPE:LOCATION (repeatable)
// --list-server NAME,ADDRESS,STATE,PLAYERS (repeatable; STATE open, full or whitelist; listed after its own, nothing serves it)
// --locked-slots N (locked character slots).
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] _args)
        {
            int loginPort = 4004;
            int gamePort = 3000;
            var options = new GameServerOptions();
            var listed = new List<string[]>();
            const string usage = "usage: GameServer [--login-port N] [--game-port N] [--max-players N] [--world NAME] [--immortal LEVEL] [--edit-mode] [--mod-bundle NAME:TYPE:LOCATION]... [--list-server NAME,ADDRESS,open|full|whitelist,PLAYERS]... [--locked-slots N]";
            for (int i = 0; i < _args.Length; ++i)
            {
                string value = i + 1 < _args.Length ? _args[i + 1] : null;
                switch (_args[i])
                {
                    case "--login-port":
                        loginPort = int.Parse(value);
                        break;
                    case "--game-port":
                        gamePort = int.Parse(value);
                        break;
                    case "--max-players":
                        options.MaxPlayers = int.Parse(value);
                        break;
                    case "--world":
                        options.WorldName = value;
                        break;
                    case "--immortal":
                        options.ImmortalType = value;
                        break;
                    case "--edit-mode":
                        options.EditMode = true;
                        --i;
                        break;
                    case "--mod-bundle":
                        string[] bundle = value.Split(new[] { ':' }, 3);
                        options.ModBundles.Add(new ShardsMessages.RegionToClient.ModBundleData
                        {
                            ModBundleName = bundle[0],
                            ModBundleType = (ModBundleData.BundleType)Enum.Parse(typeof(ModBundleData.BundleType), bundle[1]),
                            ModBundleLocation = bundle[2],
                        });
                        break;
                    case "--list-server":
                        listed.Add(value.Split(','));
                        break;
                    case "--locked-slots":
                        options.LockedCharacterSlots = int.Parse(value);
                        break;
                    default:
                        Console.Error.WriteLine(usage);
                        return 2;
                }
                ++i;
            }
            foreach (string[] spec in listed)
            {
                if (spec.Length != 4 || Array.IndexOf(new[] { "open", "full", "whitelist" }, spec[2]) < 0)
                {
                    Console.Error.WriteLine(usage);
                    return 2;
                }
                options.ListedServers.Add(new ShardsMessages.LoginToClient.ServerListItem
                {
                    serverName = spec[0],
                    addressStr = spec[1],
                    serverDescription = "Listed only; nothing serves it",
                    curMaps = options.WorldName,
                    modName = "",
                    whitelistRequired = spec[2] == "whitelist",
                    maxPlayers = spec[2] == "full" ? 0 : options.MaxPlayers,
                    curPlayers = int.Parse(spec[3]),
                });
            }

            var server = new GameServerStandIn();
            var ports = server.Start(loginPort, gamePort, options);
            Console.WriteLine("Login server on 127.0.0.1:" + ports.LoginPort + ", game server on 127.0.0.1:" + ports.GamePort
                + ", world " + options.WorldName + ", at most " + options.MaxPlayers + " players");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
