/*
 * Runs a loopback TCP server on a port the OS picks, which hands a configuration to a connecting
 * worker process and turns its line-based replies into events. Run starts the listener, publishes
 * Port and serves one client at a time, awaiting each Process before the next accept. Process
 * sends the configuration and a start command, each ended by '#', then reads '>'-prefixed
 * "NAME:fields" lines until stopped, a malformed line or the end of the stream. Failures raise
 * StateChanged "exiting" and call Stop, which clears the shared isRunning flag both loops check.
 * Configuration must be set before a client connects.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Hydra.Sdk.Windows.EventArgs;

namespace WindowsService
{
	internal class HydraServer
	{
		private readonly IPAddress address;
		private readonly object isRunningLocker = new object();
		private volatile bool isRunning;
		private TcpListener listener;

		internal HydraServer()
		{
			address = IPAddress.Loopback;
		}

		public event EventHandler<StateChangedEventArgs> StateChanged;
		public event EventHandler<BytesCountChangedEventArgs> BytesCountChanged;
		public event EventHandler<UnsecureDomainBlockedEventArgs> UnsecureDomainBlocked;
		public event EventHandler<UnsafeResourceBlockedEventArgs> UnsafeResourceBlocked;

		public int Port { get; private set; }

		public string Configuration { get; set; }

		/// <summary>
		///     Gets or sets the value indicating whether client is running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				lock (isRunningLocker)
				{
					return isRunning;
				}
			}
			set
			{
				lock (isRunningLocker)
				{
					isRunning = value;
				}
			}
		}

		public async void Run()
		{
			// Port 0 lets the OS choose a free port, which is only known after Start.
			listener = new TcpListener(address, 0);
			listener.Start();

			Port = ((IPEndPoint) listener.LocalEndpoint).Port;
			IsRunning = true;

			while (isRunning)
				try
				{
					var client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
					// Awaiting Process here means a second client waits until the first session
					// ends.
					await Process(client).ConfigureAwait(false);
				}
				catch (Exception)
				{
					// Any failure reports "exiting" and stops the accept loop; Stop ending the
					// pending accept is no failure.
					if (isRunning)
						StateChanged?.Invoke(this, new StateChangedEventArgs(DateTime.Now, "exiting"));
					Stop();
				}
		}

		public void Stop()
		{
			// The flag is cleared before the listener stops, so the failed accept in Run sees it
			// false and raises no "exiting" event.
			IsRunning = false;
			listener?.Stop();
		}

		private async Task Process(TcpClient client)
		{
			try
			{
				using (var stream = client.GetStream())
				using (var reader = new StreamReader(stream))
				using (var writer = new StreamWriter(stream))
				{
					writer.AutoFlush = true;

					// Removing line breaks and tabs sends the configuration as one line.
					var config =
						Configuration.Replace("\r", string.Empty).Replace("\n", string.Empty)
							.Replace("\t", string.Empty);
					//send configuration
					writer.Write(config);
					writer.Write("#");

					// start worker process; the configuration goes in as a JSON string, so backslashes
					// are escaped before quotes
					// ReSharper disable once UseStringInterpolation
					var runCommand = string.Format("{{\"cmd\":{{\"name\":\"start_hydra\",\"json_config\":\"{0}\"}}}}",
						config.Replace("\\", "\\\\").Replace("\"", "\\\""));
					// For a configuration {"k":1} this writes
					// {"cmd":{"name":"start_hydra","json_config":"{\"k\":1}"}}.
					writer.Write(runCommand);
					writer.Write("#");

					while (isRunning)
					{
						// Null means the worker closed the stream.
						var line = await reader.ReadLineAsync().ConfigureAwait(false);

						if (line == null || !line.StartsWith(">"))
							break;

						line = line.Substring(1);

						// ">STATE:30,A,B" gives name "STATE" and data "30,A,B"; a second ':' or an
						// empty side fails the length check and ends the session.
						var command = line.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);

						if (command.Length != 2)
							break;

						var name = command[0];
						// Empty fields keep their places.
						var data = command[1].Split(new[] {','}, StringSplitOptions.None);

						// Names other than STATE and BYTECOUNT are ignored.
						ProcessCommand(name, data);
					}

					// After a break the client is closed and Run goes back to accepting.
					client.Close();
				}
			}
			catch (Exception)
			{
				// Also reached when ProcessCommand throws on a non-numeric or missing field.
				if (client.Connected)
					client.Close();

				StateChanged?.Invoke(this, new StateChangedEventArgs(DateTime.Now, "exiting"));
				Stop();
			}
		}

		/// <summary>
		/// process command from the worker process
		/// </summary>
		/// <param name="name"></param>
		/// <param name="data"></param>
		private void ProcessCommand(string name, string[] data)
		{
			switch (name)
			{
				case "STATE":
					// STATE needs at least three fields; "30,A,B" reports status "A" with a
					// timestamp 30 seconds past the current UTC time.
					var expirationSeconds = long.Parse(data[0]);
					string status = data[1], previousStatus = data[2];
					var timestamp = DateTime.UtcNow.AddSeconds(expirationSeconds);
					StateChanged?.Invoke(this, new StateChangedEventArgs(timestamp, status));
					break;
				case "BYTECOUNT":
					// BYTECOUNT needs two numeric fields: session bytes in, then out.
					var sessionIn = long.Parse(data[0]);
					var sessionOut = long.Parse(data[1]);
					BytesCountChanged?.Invoke(this, new BytesCountChangedEventArgs(sessionIn, sessionOut));
					break;
			}
		}
	}
}
