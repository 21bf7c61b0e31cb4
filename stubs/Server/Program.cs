// Stand-in for the FenriZa server, which can't be had here: a person plays it. It listens on
// 127.0.0.1 (port 17178, or the one given), one connection at a time, prints each frame that the app
// sends and the connection's opening and closing, and sends each line typed as one frame (0x01, the
// text, 0x02). It answers nothing by itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
	public static class Program
	{
		private static NetworkStream connection;

		public static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 17178;
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("Listening on 127.0.0.1:" + port + "; each line typed is sent as a frame.");
			new Thread(Type) { IsBackground = true }.Start();
			while (true)
			{
				using (var client = listener.AcceptTcpClient())
				{
					Console.WriteLine("* connection opened");
					connection = client.GetStream();
					Read(connection);
					connection = null;
					Console.WriteLine("* connection closed");
				}
			}
		}

		private static void Read(Stream stream)
		{
			var frame = new List<byte>();
			try
			{
				int b;
				while ((b = stream.ReadByte()) >= 0)
				{
					if (b == 2)
					{
						Console.WriteLine("< " + Encoding.UTF8.GetString(frame.ToArray()).TrimStart('\u0001'));
						frame.Clear();
					}
					else
					{
						frame.Add((byte)b);
					}
				}
			}
			catch (IOException)
			{
			}
		}

		private static void Type()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var frame = new List<byte> { 1 };
				frame.AddRange(Encoding.UTF8.GetBytes(line));
				frame.Add(2);
				try
				{
					(connection ?? throw new IOException()).Write(frame.ToArray());
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException)
				{
					Console.WriteLine("* not sent: no connection");
				}
			}
			Environment.Exit(0);
		}
	}
}
