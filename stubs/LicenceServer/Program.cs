// Stand-in for the licence server that Encryption.cs asks (both of its hosts). It listens on
// 127.0.0.1 only and is reached as the HTTP proxy (http_proxy=http://127.0.0.1:PORT), so requests
// arrive with the code's own absolute URLs. Every request is answered "2", the server's code for an
// invalid serial number: it always refuses. Port: first argument, else LICENCE_SERVER_PORT, else 8765.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

static class Program
{
	const string Refusal = "2";

	static void Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("LICENCE_SERVER_PORT") ?? "8765";
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
		listener.Start();
		Console.WriteLine("licence server stand-in listening on 127.0.0.1:" + port);
		for (;;) {
			TcpClient client = listener.AcceptTcpClient();
			Task.Run(() => Answer(client));
		}
	}

	static void Answer(TcpClient client)
	{
		try {
			using (client)
			using (NetworkStream stream = client.GetStream()) {
				string requestLine = ReadLine(stream);
				int length = 0;
				bool expectContinue = false;
				for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream)) {
					int colon = line.IndexOf(':');
					if (colon < 0)
						continue;
					string name = line.Substring(0, colon).Trim();
					string value = line.Substring(colon + 1).Trim();
					if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(value);
					else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase))
						expectContinue = value.Equals("100-continue", StringComparison.OrdinalIgnoreCase);
				}
				if (expectContinue)
					Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				byte[] body = new byte[length];
				for (int read = 0; read < length; ) {
					int n = stream.Read(body, read, length - read);
					if (n == 0)
						break;
					read += n;
				}
				Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + Refusal.Length
					+ "\r\nConnection: close\r\n\r\n" + Refusal);
				Console.WriteLine(requestLine + " -> " + Refusal);
			}
		} catch (Exception e) {
			Console.WriteLine("request failed: " + e.Message);
		}
	}

	static string ReadLine(Stream stream)
	{
		StringBuilder line = new StringBuilder();
		for (int c = stream.ReadByte(); c >= 0 && c != '\n'; c = stream.ReadByte()) {
			if (c != '\r')
				line.Append((char)c);
		}
		return line.ToString();
	}

	static void Write(Stream stream, string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		stream.Write(bytes, 0, bytes.Length);
	}
}
