// Stand-in for rda.SocketsForPCL, which no registry here serves: TcpSocketClient, handed on to
// System.Net.Sockets.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Sockets.Plugin
{
	public class TcpSocketClient : IDisposable
	{
		private readonly TcpClient client = new TcpClient();

		public Stream ReadStream => client.GetStream();

		public Stream WriteStream => client.GetStream();

		public Task ConnectAsync(string address, int port, bool secure = false)
		{
			// This stub throws when secure is true, while the library's TcpSocketClient opens a
			// TLS connection in that case; this one only ever connects in plain TCP.
			if (secure)
			{
				throw new NotSupportedException("This stand-in connects without TLS only.");
			}
			return client.ConnectAsync(address, port);
		}

		public Task DisconnectAsync()
		{
			client.Close();
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			client.Dispose();
		}
	}
}
