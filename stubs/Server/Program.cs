// Game-server stand-in: the console start. Usage: Server [port=18080]; stops on Ctrl-C.
using System;
using System.Threading;

namespace Veltafen.Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
			var server = new GameServer(port);
			server.Start();
			Console.WriteLine("Game-server stand-in listening on " + server.BaseUrl + " (Ctrl-C to stop)");

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			server.Stop();
			return 0;
		}
	}
}
