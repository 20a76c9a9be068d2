// Stand-in for the game's servers: one small HTTP server on 127.0.0.1 that answers the paths the
// scripts call (accounts, the cloud save blob, telemetry, the magazine feed, debug uploads).
// The HTTP stand-ins (WWW, BestHTTP) send every request to the base URL in GAME_SERVER, keeping the
// path and query, so only paths matter here. Everything is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

/// <summary>
/// The servers' stand-in. Start(port) listens on http://127.0.0.1:port/ (port 0 picks a free one);
/// Url is the base URL to put in GAME_SERVER.
/// </summary>
public class GameServer : IDisposable {

	private const int DefaultPort = 8090;

	/// <summary>
	/// What the client appends to a password before hashing it for login
	/// (ParadoxAccountManager.Login); register sends the password itself.
	/// </summary>
	private const string PasswordSalt = "PEPPER_PLACEHOLDER";

	private class Account {
		public long id;
		public string email;
		public string passwordHash;
	}

	private readonly object gate = new object();
	private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
	private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
	private readonly Dictionary<string, byte[]> blobs = new Dictionary<string, byte[]>();
	private long nextId = 1;
	private HttpListener listener;
	private Thread thread;
	private int telemetryUploads, telemetryEvents, debugUploads, passwordResets;

	/// <summary>Folder holding feed.json and the images; default Content/ beside the program.</summary>
	private string ContentFolder { get; set; }

	/// <summary>Where requests are logged; default the console.</summary>
	public TextWriter Log { get; set; }

	private int Port { get; set; }

	/// <summary>Base URL without a trailing slash, e.g. http://127.0.0.1:8090 (the value for GAME_SERVER).</summary>
	public string Url { get { return "http://127.0.0.1:" + Port; } }

	public int TelemetryUploads { get { lock (gate) { return telemetryUploads; } } }
	public int TelemetryEvents { get { lock (gate) { return telemetryEvents; } } }
	public int DebugUploads { get { lock (gate) { return debugUploads; } } }
	public int PasswordResets { get { lock (gate) { return passwordResets; } } }

	public GameServer() {
		ContentFolder = Path.Combine(AppContext.BaseDirectory, "Content");
		Log = Console.Out;
	}

	#region Program

	/// <summary>Usage: GameServer [port] [--stdin-stops]. Runs until killed, or until standard input closes.</summary>
	public static int Main(string[] args) {
		int port = DefaultPort;
		bool stdinStops = false;
		foreach (string arg in args) {
			if (arg == "--stdin-stops") {
				stdinStops = true;
			} else if (!int.TryParse(arg, out port)) {
				Console.Error.WriteLine("usage: GameServer [port] [--stdin-stops]");
				return 2;
			}
		}

		GameServer server = new GameServer();
		server.Start(port);
		Console.WriteLine("listening on " + server.Url + "/");
		if (stdinStops) {
			while (Console.In.ReadLine() != null) {
			}
		} else {
			Thread.Sleep(Timeout.Infinite);
		}
		server.Stop();
		return 0;
	}

	#endregion

	#region Start and stop

	public void Start(int port = 0) {
		if (port == 0) {
			port = FreePort();
		}
		Port = port;
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		thread = new Thread(Listen);
		thread.IsBackground = true;
		thread.Name = "GameServer";
		thread.Start();
	}

	public void Stop() {
		if (listener == null) {
			return;
		}
		listener.Close();
		listener = null;
		thread.Join(2000);
	}

	public void Dispose() {
		Stop();
	}

	private static int FreePort() {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	private void Listen() {
		HttpListener l = listener;
		while (l.IsListening) {
			HttpListenerContext context;
			try {
				context = l.GetContext();
			} catch (Exception) {
				return; // stopped
			}
			ThreadPool.QueueUserWorkItem(_ => Handle(context));
		}
	}

	#endregion

	#region Routing

	private void Handle(HttpListenerContext context) {
		HttpListenerRequest request = context.Request;
		string method = request.HttpMethod;
		string path = request.Url.AbsolutePath;
		try {
			byte[] body;
			using (MemoryStream ms = new MemoryStream()) {
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string[] parts = path.Trim('/').Split('/');

			if (Is(parts, 2, "accounts", "password-reset")) {
				Expect(context, method, "POST", () => PasswordReset(context, body));
			} else if (Is(parts, 3, "accounts", "sessions")) {
				Expect(context, method, "PUT", () => Login(context));
			} else if (Is(parts, 1, "accounts")) {
				Expect(context, method, "POST", () => Register(context, body));
			} else if (Is(parts, 5, "storage", "blob", "specific")) {
				Blob(context, method, parts[3] + "/" + parts[4], body);
			} else if (Is(parts, 1, "kopp2")) {
				Expect(context, method, "POST", () => Telemetry(context, body));
			} else if (Is(parts, 2, "debug", "upload.php")) {
				Expect(context, method, "POST", () => DebugUpload(context, body));
			} else if (Is(parts, 4, "head", "feeds") && parts[3] == "content") {
				Expect(context, method, "GET", () => Feed(context, parts[2]));
			} else if (method == "GET") {
				ContentFile(context, path);
			} else {
				Fail(context, 404, "not-found", "no such path: " + path);
			}
		} catch (Exception e) {
			Write(method + " " + path + ": " + e.Message);
			try {
				Fail(context, 500, "server-error", e.Message);
			} catch (Exception) {
			}
		}
	}

	/// <summary>True when the path has count segments and starts with these ones.</summary>
	private static bool Is(string[] parts, int count, params string[] start) {
		if (parts.Length != count) {
			return false;
		}
		for (int i = 0; i < start.Length; i++) {
			if (!string.Equals(parts[i], start[i], StringComparison.OrdinalIgnoreCase)) {
				return false;
			}
		}
		return true;
	}

	private void Expect(HttpListenerContext context, string method, string wanted, Action answer) {
		if (method != wanted) {
			Fail(context, 405, "invalid-request", "use " + wanted);
			return;
		}
		answer();
	}

	#endregion

	#region Accounts

	/// <summary>POST /accounts {"email","password","details":{...}} → {"result":"OK","id":"N"}.</summary>
	private void Register(HttpListenerContext context, byte[] body) {
		JsonElement json;
		if (!TryParse(body, out json)) {
			Fail(context, 400, "invalid-request", "body is not JSON");
			return;
		}
		string email = Text(json, "email");
		string password = Text(json, "password");
		if (email == null || !email.Contains("@")) {
			Fail(context, 400, "invalid-email", "no valid e-mail");
			return;
		}
		if (string.IsNullOrEmpty(password)) {
			Fail(context, 400, "invalid-password", "no password");
			return;
		}
		Account account;
		lock (gate) {
			if (accounts.ContainsKey(email)) {
				account = null;
			} else {
				account = new Account { id = nextId++, email = email, passwordHash = Sha256Hex(password + PasswordSalt) };
				accounts.Add(email, account);
			}
		}
		if (account == null) {
			Fail(context, 409, "account-exists", "e-mail already registered");
			return;
		}
		Write("register " + email + " → id " + account.id);
		Reply(context, 200, new Dictionary<string, object> { { "result", "OK" }, { "id", account.id.ToString() } });
	}

	/// <summary>
	/// PUT /accounts/sessions/GAME, Authorization {"hawkb64":{"email":BASE64,"sha256(password+salt)":HEX}}
	/// → {"result":"OK","id":N,"session":{"userid","token","timestamp"}}.
	/// </summary>
	private void Login(HttpListenerContext context) {
		JsonElement auth, hawk;
		string emailB64 = null, hash = null;
		if (TryParse(context.Request.Headers["Authorization"], out auth) && auth.ValueKind == JsonValueKind.Object
		    && auth.TryGetProperty("hawkb64", out hawk)) {
			emailB64 = Text(hawk, "email");
			hash = Text(hawk, "sha256(password+salt)");
		}
		if (emailB64 == null || hash == null) {
			Fail(context, 400, "invalid-request", "no hawkb64 Authorization");
			return;
		}
		string email;
		try {
			email = Encoding.UTF8.GetString(Convert.FromBase64String(emailB64));
		} catch (FormatException) {
			Fail(context, 400, "invalid-email", "e-mail is not base64");
			return;
		}

		Account account;
		string token = null;
		lock (gate) {
			accounts.TryGetValue(email, out account);
			if (account != null && string.Equals(account.passwordHash, hash, StringComparison.OrdinalIgnoreCase)) {
				token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
				sessions.Add(token, account);
			}
		}
		if (account == null) {
			Write("login " + email + ": no such account");
			Fail(context, 404, "account-missing", "no such account");
			return;
		}
		if (token == null) {
			Write("login " + email + ": wrong password");
			Fail(context, 401, "not-authorized", "wrong password");
			return;
		}
		Write("login " + email + " → session " + token.Substring(0, 8) + "…");
		Dictionary<string, object> session = new Dictionary<string, object> {
			{ "userid", account.id.ToString() },
			{ "token", token },
			{ "timestamp", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") } };
		Reply(context, 200, new Dictionary<string, object> { { "result", "OK" }, { "id", account.id }, { "session", session } });
	}

	/// <summary>POST /accounts/password-reset {"email","emailTemplate"} → {"result":"OK"}, or invalid-request for an unknown e-mail.</summary>
	private void PasswordReset(HttpListenerContext context, byte[] body) {
		JsonElement json;
		string email = TryParse(body, out json) ? Text(json, "email") : null;
		bool known;
		lock (gate) {
			known = email != null && accounts.ContainsKey(email);
			if (known) {
				passwordResets++;
			}
		}
		if (!known) {
			Write("password reset for unknown e-mail " + email);
			Fail(context, 400, "invalid-request", "no such account");
			return;
		}
		Write("password reset requested for " + email);
		Reply(context, 200, new Dictionary<string, object> { { "result", "OK" } });
	}

	/// <summary>The account of the Authorization header {"session":{"token":T}}; null after answering a refusal.</summary>
	private Account SessionAccount(HttpListenerContext context) {
		JsonElement auth, session;
		string token = null;
		if (TryParse(context.Request.Headers["Authorization"], out auth) && auth.ValueKind == JsonValueKind.Object
		    && auth.TryGetProperty("session", out session)) {
			token = Text(session, "token");
		}
		if (string.IsNullOrEmpty(token)) {
			Fail(context, 401, "not-authorized", "no session token");
			return null;
		}
		Account account;
		lock (gate) {
			sessions.TryGetValue(token, out account);
		}
		if (account == null) {
			Fail(context, 401, "session-does-not-exist", "unknown session token");
		}
		return account;
	}

	#endregion

	#region Cloud save blob

	/// <summary>
	/// /storage/blob/specific/GAME/NAME with a session: GET answers the stored bytes (or 404 not-found),
	/// PUT stores the body as sent, DELETE removes it.
	/// </summary>
	private void Blob(HttpListenerContext context, string method, string name, byte[] body) {
		if (method != "GET" && method != "PUT" && method != "DELETE") {
			Fail(context, 405, "invalid-request", "use GET, PUT or DELETE");
			return;
		}
		Account account = SessionAccount(context);
		if (account == null) {
			return;
		}
		string key = account.id + "/" + name;
		byte[] stored;
		bool found;
		lock (gate) {
			found = blobs.TryGetValue(key, out stored);
			if (method == "PUT") {
				blobs[key] = body;
			} else if (method == "DELETE") {
				blobs.Remove(key);
			}
		}
		if (method == "PUT") {
			Write("blob " + name + " of " + account.email + ": stored " + body.Length + " bytes");
			Reply(context, 200, new Dictionary<string, object> { { "result", "OK" } });
		} else if (!found) {
			Write("blob " + name + " of " + account.email + ": " + method + " not found");
			Fail(context, 404, "not-found", "no such blob");
		} else if (method == "GET") {
			Write("blob " + name + " of " + account.email + ": sent " + stored.Length + " bytes");
			Send(context, 200, "application/octet-stream", stored);
		} else {
			Write("blob " + name + " of " + account.email + ": deleted");
			Reply(context, 200, new Dictionary<string, object> { { "result", "OK" } });
		}
	}

	#endregion

	#region Telemetry and uploads

	/// <summary>POST /kopp2 with a JsonTemplate ({"userid",...,"data":[{"timestamp","event",...}]}) → 200 {"result":"OK"}.</summary>
	private void Telemetry(HttpListenerContext context, byte[] body) {
		JsonElement json, data;
		if (!TryParse(body, out json) || json.ValueKind != JsonValueKind.Object) {
			Fail(context, 400, "invalid-request", "body is not a JSON object");
			return;
		}
		List<string> names = new List<string>();
		if (json.TryGetProperty("data", out data) && data.ValueKind == JsonValueKind.Array) {
			foreach (JsonElement item in data.EnumerateArray()) {
				names.Add(Text(item, "event") ?? "?");
			}
		}
		int uploads;
		lock (gate) {
			uploads = ++telemetryUploads;
			telemetryEvents += names.Count;
		}
		Write("telemetry #" + uploads + " from user " + (Text(json, "userid") ?? "?") + ": " + names.Count + " events ["
		      + string.Join(", ", names) + "]");
		Reply(context, 200, new Dictionary<string, object> { { "result", "OK" } });
	}

	/// <summary>POST /debug/upload.php, a form with title, type and data (url-encoded or multipart) → 200 "OK".</summary>
	private void DebugUpload(HttpListenerContext context, byte[] body) {
		Dictionary<string, string> form = ReadForm(context.Request.ContentType, body);
		string data;
		if (!form.TryGetValue("data", out data)) {
			Send(context, 400, "text/plain", Encoding.UTF8.GetBytes("no data field"));
			return;
		}
		string title, type;
		form.TryGetValue("title", out title);
		form.TryGetValue("type", out type);
		int uploads;
		lock (gate) {
			uploads = ++debugUploads;
		}
		Write("debug upload #" + uploads + ": title=" + title + " type=" + type + " data=" + data.Length + " chars");
		Send(context, 200, "text/plain", Encoding.UTF8.GetBytes("OK"));
	}

	private static Dictionary<string, string> ReadForm(string contentType, byte[] body) {
		Dictionary<string, string> form = new Dictionary<string, string>();
		string text = Encoding.UTF8.GetString(body);
		contentType = contentType ?? "";
		int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
		if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0) {
			string boundary = "--" + contentType.Substring(b + 9).Trim('"', ' ');
			foreach (string part in text.Split(boundary)) {
				int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				int n = part.IndexOf("name=\"", StringComparison.Ordinal);
				if (split < 0 || n < 0 || n > split) {
					continue;
				}
				string name = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
				string value = part.Substring(split + 4);
				if (value.EndsWith("\r\n", StringComparison.Ordinal)) {
					value = value.Substring(0, value.Length - 2);
				}
				form[name] = value;
			}
		} else {
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int eq = pair.IndexOf('=');
				string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}
		return form;
	}

	#endregion

	#region Feed and images

	/// <summary>GET /head/feeds/GAME/content → Content/feed.json, a JSON list of TweetInfo entries.</summary>
	private void Feed(HttpListenerContext context, string game) {
		Write("feed for " + game + " (Accept-Language " + context.Request.Headers["Accept-Language"] + ")");
		ContentFile(context, "/feed.json");
	}

	/// <summary>GET of any other path → the file at that path under ContentFolder (images), or 404.</summary>
	private void ContentFile(HttpListenerContext context, string path) {
		string root = Path.GetFullPath(ContentFolder);
		string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
		if (!file.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file)) {
			Write("GET " + path + ": not found");
			Fail(context, 404, "not-found", "no such file: " + path);
			return;
		}
		string extension = Path.GetExtension(file).ToLowerInvariant();
		if (extension == ".json") {
			// The shipped JSON files start with // comment lines; the client gets plain JSON.
			StringBuilder json = new StringBuilder();
			foreach (string line in File.ReadAllLines(file)) {
				if (!line.TrimStart().StartsWith("//", StringComparison.Ordinal)) {
					json.Append(line).Append('\n');
				}
			}
			Send(context, 200, "application/json", Encoding.UTF8.GetBytes(json.ToString()));
		} else {
			string type = extension == ".png" ? "image/png" : extension == ".jpg" ? "image/jpeg" : "application/octet-stream";
			Send(context, 200, type, File.ReadAllBytes(file));
		}
	}

	#endregion

	#region Helpers

	private void Fail(HttpListenerContext context, int status, string errorCode, string message) {
		Reply(context, status, new Dictionary<string, object> {
			{ "result", "Failure" }, { "errorCode", errorCode }, { "errorMessage", message } });
	}

	private static void Reply(HttpListenerContext context, int status, Dictionary<string, object> json) {
		Send(context, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(json));
	}

	private static void Send(HttpListenerContext context, int status, string contentType, byte[] data) {
		HttpListenerResponse response = context.Response;
		response.StatusCode = status;
		response.ContentType = contentType;
		response.ContentLength64 = data.Length;
		response.OutputStream.Write(data, 0, data.Length);
		response.Close();
	}

	private static bool TryParse(byte[] body, out JsonElement json) {
		return TryParse(Encoding.UTF8.GetString(body), out json);
	}

	private static bool TryParse(string text, out JsonElement json) {
		json = default(JsonElement);
		if (string.IsNullOrEmpty(text)) {
			return false;
		}
		try {
			using (JsonDocument doc = JsonDocument.Parse(text)) {
				json = doc.RootElement.Clone();
			}
			return true;
		} catch (JsonException) {
			return false;
		}
	}

	/// <summary>The string property of a JSON object, or null.</summary>
	private static string Text(JsonElement json, string name) {
		JsonElement value;
		if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String) {
			return value.GetString();
		}
		return null;
	}

	private static string Sha256Hex(string text) {
		return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
	}

	private void Write(string line) {
		TextWriter log = Log;
		if (log == null) {
			return;
		}
		lock (log) {
			log.WriteLine("[server] " + line);
		}
	}

	#endregion
}
