/*
 * Runs the device app in this process through Phone and captures everything it writes to Console.
 * It also plays the server over a loopback TCP listener. The constructor points Settings at the
 * listener, so the app connects there once Start launches it. Handshake, Send and Receive then
 * exchange frames of UTF-8 text wrapped in bytes 1 and 2. Test parallelization is turned off
 * because Console output and Settings are shared across the whole process. Dispose quits a running
 * app and restores the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenriZa.Tests
{
	/// <summary>
	/// The app on the device program, its screen as printed, and a server on 127.0.0.1 that the
	/// test plays.
	/// </summary>
	public sealed class Rig : TextWriter
	{
		public const string Skin = "S1^Foreground~#FF0000`FontSize~12`FontWeight~Bold|S2^Background~#0000FF`RowHeight~40";

		private readonly StringBuilder printed = new StringBuilder();
		private readonly TextWriter console = Console.Out;
		/// <summary>
		/// Port 0 lets the system choose a free port, which the constructor reads back into
		/// Settings.Port.
		/// </summary>
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private TcpClient client;
		/// <summary>
		/// Count of characters of Printed already consumed by WaitFor, so a later call only sees
		/// newer screens.
		/// </summary>
		private int read;

		public Rig()
		{
			listener.Start();
			Settings.HostName = "127.0.0.1";
			Settings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Settings.DeviceType = "griddevice";
			Settings.DeviceId = "6";
			Settings.AutoLogin = false;
			Settings.AutoShowKeyboard = false;
		}

		public Phone Phone { get; } = new Phone();

		public override Encoding Encoding => Encoding.UTF8;

		public string Printed
		{
			get
			{
				lock (printed)
				{
					return printed.ToString();
				}
			}
		}

		public void Start()
		{
			Console.SetOut(this);
			Phone.Launch(typeof(App).Assembly);
		}

		public void Touch(params string[] lines)
		{
			foreach (var line in lines)
			{
				Assert.True(Phone.Touch(line).Wait(10000), "the app did not take " + line);
			}
		}

		/// <summary>
		/// Waits for a screen printed after the last one waited for that holds every text, and
		/// returns it.
		/// </summary>
		public string WaitFor(params string[] texts)
		{
			for (var waited = 0; waited < 15000; waited += 20)
			{
				// Screens are separated by a "----" line. Every part is tested, so an earlier
				// screen that lacks some text is skipped over.
				var screens = Printed.Substring(read).Split("----" + Environment.NewLine);
				for (var i = 0; i < screens.Length; i++)
				{
					if (Array.TrueForAll(texts, screens[i].Contains))
					{
						// For a match at i=1 in ["A","B","C"], this adds the length of "A----\nB",
						// which leaves read just after B. The next split then starts with an empty
						// part.
						read += string.Join("----" + Environment.NewLine, screens, 0, i + 1).Length;
						return screens[i];
					}
				}
				Thread.Sleep(20);
			}
			throw new TimeoutException("No screen showed " + string.Join(", ", texts) + ":" + Environment.NewLine + Printed);
		}

		public void Accept()
		{
			var accepted = listener.AcceptTcpClientAsync();
			Assert.True(accepted.Wait(15000), "the app did not connect");
			client = accepted.Result;
			client.GetStream().ReadTimeout = 15000;
		}

		public void Send(string text)
		{
			// Byte 1 opens a frame and byte 2 closes it.
			var frame = new List<byte> { 1 };
			frame.AddRange(Encoding.UTF8.GetBytes(text));
			frame.Add(2);
			client.GetStream().Write(frame.ToArray());
		}

		/// <summary>
		/// The next frame's text, or null when the app has closed the connection.
		/// </summary>
		public string Receive()
		{
			var frame = new List<byte>();
			int b;
			// ReadByte returns -1 once the app closes the stream, and the 15-second ReadTimeout
			// keeps this loop from hanging forever.
			while ((b = client.GetStream().ReadByte()) != 2)
			{
				if (b < 0)
				{
					return null;
				}
				frame.Add((byte)b);
			}
			// The opening byte 1 was collected with the text, so it is trimmed here.
			return Encoding.UTF8.GetString(frame.ToArray()).TrimStart('\u0001');
		}

		/// <summary>
		/// The server's side of the handshake, for a device of the stored type and id.
		/// </summary>
		public void Handshake(string skinReply = "SkinInformation|" + Skin)
		{
			Accept();
			Send("RequestSubscriptionInformation");
			// The app must echo the type and id that the constructor wrote into Settings.
			Assert.Equal("SubscriptionInformation|" + Settings.DeviceType + "|" + Settings.DeviceId + "|LicenseCode|Version", Receive());
			Send("DeviceInformation|1|4|6");
			Assert.Equal("RequestSkinInformation|" + Settings.DeviceId, Receive());
			Send(skinReply);
			Assert.Equal("StartProcess|" + Settings.DeviceId, Receive());
		}

		public void CloseConnection()
		{
			client.Close();
		}

		public override void Write(char value)
		{
			Write(value.ToString());
		}

		public override void Write(string value)
		{
			lock (printed)
			{
				printed.Append(value);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Quit is only touched while the app is still running, and the wait is capped at 5
			// seconds.
			if (!Phone.Ended.IsCompleted)
			{
				Phone.Touch("quit").Wait(5000);
			}
			Console.SetOut(console);
			client?.Dispose();
			listener.Stop();
			base.Dispose(disposing);
		}
	}
}
