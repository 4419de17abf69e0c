// Game-server stand-in: the console start. Usage: Server [port=18080] [seed file]; stops on Ctrl-C, SIGTERM or when stdin closes.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Veltafen.Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
			var server = new GameServer(port, args.Length > 1 ? args[1] : null);
			server.Start();
			Console.WriteLine("Game-server stand-in listening on " + server.BaseUrl + " (Ctrl-C to stop)");

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
			{
				// A closed stdin stops the server, except when stdin is /dev/null (a shell's background job).
				if (!StdinIsDevNull())
					new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
				stop.Wait();
			}
			server.Stop();
			return 0;
		}

		private static bool StdinIsDevNull()
		{
			try { return File.ResolveLinkTarget("/proc/self/fd/0", false)?.FullName == "/dev/null"; }
			catch (Exception) { return false; }
		}
	}
}
