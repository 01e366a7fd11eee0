// Stand-in for the maker's feedback server, written from what BugReporter sends: a local HTTP server (HttpListener) for its
// PHPs/ scripts. upload_screenshot.php and upload_log.php take the file of a multipart form post (?name= the game), store it in a
// folder of its own under <folder>/PHPs and answer its path relative to PHPs/; user_feedback.php stores each message (?message=)
// with its recipients (?mail=) and sender (?sender=) as a numbered file under <folder>/Messages.
// The stand-in WWW / UnityWebRequest send here when GAME_STANDIN_SERVER names this server's address.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StandIn
{
	public sealed class FeedbackServer : IDisposable
	{
		readonly HttpListener m_Listener = new HttpListener();
		readonly string m_Folder;

		// Answers at a base address such as http://127.0.0.1:8731/ and stores under folder.
		public FeedbackServer(string address, string folder)
		{
			m_Folder = folder;
			m_Listener.Prefixes.Add(address.TrimEnd('/') + "/");
			m_Listener.Start();
			Task.Run(Serve);
		}

		public void Dispose()
		{
			m_Listener.Close();
		}

		async Task Serve()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await m_Listener.GetContextAsync();
				}
				catch (Exception)
				{
					return; // closed
				}
				string reply;
				try
				{
					reply = Handle(context.Request);
					context.Response.StatusCode = reply != null ? 200 : 404;
				}
				catch (Exception e)
				{
					reply = e.Message;
					context.Response.StatusCode = 500;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		string Handle(HttpListenerRequest request)
		{
			switch (Path.GetFileName(request.Url.AbsolutePath))
			{
				case "upload_screenshot.php": return Store("screenshots", request);
				case "upload_log.php": return Store("logs", request);
				case "user_feedback.php": return Send(request.QueryString["mail"], request.QueryString["sender"], request.QueryString["message"]);
			}
			return null;
		}

		// The form's file part (the one with a file name) goes to PHPs/<kind>/<name>/<n>/<file name>; the reply is that path less PHPs/.
		string Store(string kind, HttpListenerRequest request)
		{
			string fileName;
			byte[] data = FilePart(request, out fileName);
			if (data == null)
				throw new InvalidDataException("no file in the form");
			string dir = Path.Combine(m_Folder, "PHPs", kind, Path.GetFileName(request.QueryString["name"] ?? ""));
			Directory.CreateDirectory(dir);
			string relative = kind + "/" + Path.GetFileName(dir) + "/" + (Directory.GetDirectories(dir).Length + 1) + "/" + Path.GetFileName(fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_Folder, "PHPs", relative)));
			File.WriteAllBytes(Path.Combine(m_Folder, "PHPs", relative), data);
			return relative;
		}

		string Send(string mail, string sender, string message)
		{
			string dir = Path.Combine(m_Folder, "Messages");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, (Directory.GetFiles(dir).Length + 1) + ".txt"), "To: " + mail + "\nFrom: " + sender + "\n\n" + message + "\n");
			return "";
		}

		// Of a multipart/form-data body, the bytes and file name of the first part that carries a file name.
		static byte[] FilePart(HttpListenerRequest request, out string fileName)
		{
			fileName = null;
			byte[] body;
			using (var ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string type = request.ContentType ?? "";
			int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0)
				return null;
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + type.Substring(b + 9).Split(';')[0].Trim('"', ' '));
			byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
			for (int start = IndexOf(body, delimiter, 0), next; start >= 0; start = next)
			{
				next = IndexOf(body, delimiter, start + delimiter.Length);
				int end = IndexOf(body, headEnd, start);
				if (next < 0 || end < 0 || end > next)
					break;
				string head = Encoding.UTF8.GetString(body, start, end - start);
				int f = head.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
				if (f < 0)
					continue;
				f += 10;
				fileName = head.Substring(f, head.IndexOf('"', f) - f);
				// The part's bytes end at the line break before the next delimiter.
				return body.AsSpan(end + 4, next - 2 - (end + 4)).ToArray();
			}
			return null;
		}

		static int IndexOf(byte[] data, byte[] value, int from)
		{
			int i = data.AsSpan(from).IndexOf(value);
			return i < 0 ? -1 : from + i;
		}
	}
}
