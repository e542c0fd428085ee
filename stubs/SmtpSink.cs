// Stand-in for a mail server: a small SMTP sink on 127.0.0.1 that accepts every message
// (HELO/EHLO, MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT) and keeps it, for the server's e-mail
// notifications. It sends nothing on and supports no extensions, authentication or TLS.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
	public sealed class SmtpSink : IDisposable
	{
		/// <summary>
		/// One message as the sink received it.
		/// </summary>
		public sealed class Message
		{
			public string From { get; set; }
			public List<string> To { get; } = new List<string>();
			public string Data { get; set; }
		}

		private readonly TcpListener listener;
		private readonly BlockingCollection<Message> received = new BlockingCollection<Message>();
		private readonly Thread thread;
		private volatile bool stopped;

		/// <summary>
		/// Listens on 127.0.0.1 at port, or at a free port when port is 0.
		/// </summary>
		public SmtpSink(int port = 0)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			thread = new Thread(Accept) { IsBackground = true, Name = "SmtpSink" };
			thread.Start();
		}

		public int Port { get; }

		/// <summary>
		/// The next message received, or null when none comes within timeout.
		/// </summary>
		public Message Take(TimeSpan timeout)
		{
			return received.TryTake(out Message message, timeout) ? message : null;
		}

		private void Accept()
		{
			while (!stopped)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					client.ReceiveTimeout = 10000;
					NetworkStream stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
					writer.WriteLine("220 localhost SMTP sink");
					var message = new Message();
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
						switch (command)
						{
							case "HELO":
							case "EHLO":
								writer.WriteLine("250 localhost");
								break;
							case "MAIL":
								message = new Message { From = Address(line) };
								writer.WriteLine("250 OK");
								break;
							case "RCPT":
								message.To.Add(Address(line));
								writer.WriteLine("250 OK");
								break;
							case "DATA":
								writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
								var data = new StringBuilder();
								while ((line = reader.ReadLine()) != null && line != ".")
									data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
								message.Data = data.ToString();
								received.Add(message);
								message = new Message();
								writer.WriteLine("250 OK");
								break;
							case "QUIT":
								writer.WriteLine("221 Bye");
								return;
							case "RSET":
								message = new Message();
								writer.WriteLine("250 OK");
								break;
							default:
								writer.WriteLine("250 OK");
								break;
						}
					}
				}
				catch (Exception)
				{
					// A client that breaks off leaves nothing behind.
				}
			}
		}

		private static string Address(string line)
		{
			int start = line.IndexOf('<'), end = line.IndexOf('>');
			return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
		}

		public void Dispose()
		{
			stopped = true;
			listener.Stop();
		}
	}
}
