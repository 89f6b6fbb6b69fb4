// Stand-in for the game's servers, command line: --login-port N (4004) --game-port N (3000) --max-players N --world NAME
// --immortal LEVEL (new characters are immortals of that access level) --edit-mode --mod-bundle NAME:TYPE:LOCATION (repeatable).
using System;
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
                    default:
                        Console.Error.WriteLine("usage: GameServer [--login-port N] [--game-port N] [--max-players N] [--world NAME] [--immortal LEVEL] [--edit-mode] [--mod-bundle NAME:TYPE:LOCATION]...");
                        return 2;
                }
                ++i;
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
