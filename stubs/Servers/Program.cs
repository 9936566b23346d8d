// Starts the stand-ins for the master server and the game server on 127.0.0.1.
// Options: --master-port 8856 --game-port 9050 --wait 10 --countdown 5 --match 120 (seconds).
using System;
using System.Globalization;
using System.Threading;

namespace Servers
{
    public class Stand : IDisposable
    {
        public Master Master;
        public GameServer Game;

        public static Stand Start(params string[] args)
        {
            float Option(string name, float value)
            {
                var i = Array.IndexOf(args, "--" + name);
                return i >= 0 && i + 1 < args.Length ? float.Parse(args[i + 1], CultureInfo.InvariantCulture) : value;
            }

            int masterPort = (int)Option("master-port", 8856), gamePort = (int)Option("game-port", 9050);
            var master = new Master(masterPort, gamePort);
            var game = new GameServer(master, gamePort, Option("wait", 10), Option("countdown", 5), Option("match", 120));
            Console.WriteLine($"master on http://127.0.0.1:{masterPort}/, game server on 127.0.0.1:{gamePort}");
            return new Stand { Master = master, Game = game };
        }

        public void Dispose()
        {
            Game.Dispose();
            Master.Dispose();
        }

        public static void Main(string[] args)
        {
            using (Start(args)) Thread.Sleep(Timeout.Infinite);
        }
    }
}
