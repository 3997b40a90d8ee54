// Stand-in for the online database server: an HttpListener on the loopback URL it is given, keeping accounts
// (name -> password) in memory. POST login, GET users, POST users, DELETE users/NAME, as OnlineDatabaseManager asks.
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace OnlineDatabaseServer
{
    public class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, string> accounts = new ConcurrentDictionary<string, string>();

        record Account(string username, string password);

        public Server(string url, string username, string password)
        {
            accounts[username] = password;
            listener.Prefixes.Add(url);
            listener.Start();
            _ = Serve();
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    var (status, body) = Answer(context.Request);
                    context.Response.StatusCode = status;
                    if (body != null) JsonSerializer.Serialize(context.Response.OutputStream, body);
                }
                catch (Exception) { context.Response.StatusCode = 400; }
                context.Response.Close();
            }
        }

        (int, object) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            switch (request.HttpMethod + " " + path)
            {
                case "POST login":
                    var login = JsonSerializer.Deserialize<Account>(request.InputStream);
                    return accounts.TryGetValue(login.username, out var password) && password == login.password ? (200, null) : (401, null);
                case "GET users":
                    return (200, new { users = accounts.Keys.Order() });
                case "POST users":
                    var account = JsonSerializer.Deserialize<Account>(request.InputStream);
                    return accounts.TryAdd(account.username, account.password) ? (200, null) : (409, null);
            }
            if (request.HttpMethod == "DELETE" && path.StartsWith("users/"))
                return accounts.TryRemove(Uri.UnescapeDataString(path.Substring(6)), out _) ? (200, null) : (404, null);
            return (404, null);
        }

        public void Dispose() => listener.Close();
    }
}
