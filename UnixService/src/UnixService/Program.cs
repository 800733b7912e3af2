/*
 * Runs the agent as a console process: it sets DNS refresh, settings and logging, starts a thread
 * that waits for SIGINT or SIGTERM, hooks Ctrl-C, then registers the Linux agent and starts the
 * engine. The signal thread and the Ctrl-C handler both end in shutdown, which stops the engine.
 */
using System;
using System.Configuration;
using System.Net;
using System.Threading;
using AlveNix.Cag.Core;
using AlveNix.Cag.Core.Agent;
using Mono.Unix;
using Mono.Unix.Native;
using NLog;
using NLog.Config;

namespace UnixService
{
	class Program
	{
		internal static void Main (string[] args)
		{
			try {
				// Zero makes each new connection resolve its host name again instead of reusing a
				// cached address; the catch lets startup continue on runtimes that lack the
				// setter.
				ServicePointManager.DnsRefreshTimeout = 0;
			} catch (NotImplementedException) { }
			SettingsFileRecovery.HealUserSettings ();

			LogManager.Configuration = new XmlLoggingConfiguration ("nlog.config");
			ConfigurationItemFactory.Default.LayoutRenderers.RegisterDefinition("InvariantCulture", typeof(InvariantCultureLayoutRendererWrapper));

			Settings settings = Settings.Default;
			settings.CommonAppDataFolder = "/usr/local/share/AlveNix";
			// Saving persists the fixed shared-data path before the engine starts.
			settings.Save ();

			UnixSignal[] signals = new UnixSignal[] {
				new UnixSignal (Signum.SIGINT),
				new UnixSignal (Signum.SIGTERM),
			};

			// Blocks on SIGINT or SIGTERM, calls shutdown when one arrives and then ends, so that
			// the process can exit.
			Thread signal_thread = new Thread (delegate () {
				// WaitAny returns the index of the signal that fired, which selects its entry in
				// signals.
				int id = UnixSignal.WaitAny (signals);
				Signum signal = signals [id].Signum;

				Console.WriteLine ("Caught signal {0}", signal);

				shutdown ();
			});
			signal_thread.Start ();
			Console.WriteLine ("Starting...");
			Console.WriteLine ("Ctrl-C to quit");
			// Cancel is left unset, so the process still terminates after shutdown returns.
			Console.CancelKeyPress += delegate {
				shutdown ();
			};

			LinuxAgent.Registrations.Register ();
			AgentEngine.Start (true, true);
		}

		static void shutdown ()
		{
			Console.WriteLine ("Stopping...");
			AgentEngine.Stop ();
		}
	}
}
