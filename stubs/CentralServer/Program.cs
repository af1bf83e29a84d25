// Stand-in for the central server, which can't be had here. It answers the routes that
// ServerDBHelper posts to, in JSON written by DataContractJsonSerializer with the project's
// contracts, and keeps users (from users.json beside it), sessions, entities and the sync log in
// memory. An entity is keyed by its id member: the first public property whose name ends in "Id".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using RalreRix.DataContracts;
using RalreRix.Enums;

namespace CentralServer
{
    public class StandIn
    {
        private class Session
        {
            public RemoteUserContract User;
            public Guid DatabaseId;
            public List<Action> Pending;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<RemoteUserContract> users;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Dictionary<Guid, string>> entities = new Dictionary<string, Dictionary<Guid, string>>();
        private readonly List<SyncContract> log = new List<SyncContract>();

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Central server stand-in listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1 at the port, serving requests one at a time on a background thread.</summary>
        public static HttpListener Start(int port)
        {
            StandIn server = new StandIn();
            server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            return server.listener;
        }

        private StandIn()
        {
            using (FileStream seed = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "users.json")))
            {
                users = Read<List<RemoteUserContract>>(seed);
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }

                string[] route = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                byte[] reply;
                try { reply = Answer(route[0], route.Length > 1 ? route[1] : null, context.Request.InputStream, context.Request.Headers["AuthenticationToken"] ?? ""); }
                catch (UnauthorizedAccessException) { context.Response.StatusCode = 401; reply = new byte[0]; }
                catch (Exception) { context.Response.StatusCode = 400; reply = new byte[0]; }

                try
                {
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
                catch (Exception) { } // the listener answered by itself (a post with no length), or the client left
            }
        }

        private byte[] Answer(string call, string typeName, Stream body, string token)
        {
            sessions.TryGetValue(token, out Session session);
            ServiceResponseContract refused = new ServiceResponseContract { Success = false, ErrorMessage = "Not logged in." };
            switch (call)
            {
                case "Ping":
                    return Write(true);
                case "Login":
                    RemoteUserContract login = Read<RemoteUserContract>(body);
                    RemoteUserContract user = users.FirstOrDefault(u => u.UserName == login.UserName && u.Password == login.Password);
                    if (user == null)
                    {
                        return Write(new RemoteUserContract());
                    }
                    RemoteUserContract reply = WithoutPassword(user);
                    reply.SessionId = Guid.NewGuid();
                    reply.GeneratedTokenForUser = Guid.NewGuid().ToString("N");
                    sessions[reply.GeneratedTokenForUser] = new Session { User = user };
                    return Write(reply);
                case "SetDatabase":
                    Guid databaseId = Read<CustomerDatabaseContract>(body).DatabaseId;
                    if (session == null || !session.User.AvailableDatabases.Any(d => d.DatabaseId == databaseId))
                    {
                        return Write(false);
                    }
                    session.DatabaseId = databaseId;
                    return Write(true);
                case "Logout":
                    return Write(sessions.Remove(token));
                case "Save":
                case "Delete":
                case "StartTransaction":
                case "CommitTransaction":
                    return Write(session == null ? refused : Change(call, typeName, body, session));
            }

            if (session == null)
            {
                throw new UnauthorizedAccessException();
            }
            switch (call)
            {
                case "GetDatabaseUsers":
                    Guid usersOf = Read<CustomerDatabaseContract>(body).DatabaseId;
                    return Write(users.Where(u => u.AvailableDatabases.Any(d => d.DatabaseId == usersOf)).Select(WithoutPassword).ToList());
                case "Get":
                    List<Guid> ids = Read<List<Guid>>(body);
                    Dictionary<Guid, string> stored = Store(typeName);
                    return Encoding.UTF8.GetBytes("[" + String.Join(",", ids.Where(stored.ContainsKey).Select(id => stored[id])) + "]");
                case "GetSync":
                    int after = Read<SyncContract>(body).Version;
                    return Write(log.Where(s => s.Version > after).OrderBy(s => s.Version).ToList());
                case "GetServerVersion":
                    return Write(log.Select(s => s.Version).DefaultIfEmpty(0).Max());
                default:
                    throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Saves, deletes and the transaction around them. Inside a transaction the changes are held
        /// until the commit, which applies them and logs them all at once.
        /// </summary>
        private ServiceResponseContract Change(string call, string typeName, Stream body, Session session)
        {
            if (call == "StartTransaction")
            {
                session.Pending = new List<Action>();
                return new ServiceResponseContract { Success = true };
            }
            if (call == "CommitTransaction")
            {
                if (session.Pending == null)
                {
                    return new ServiceResponseContract { Success = false, ErrorMessage = "No transaction was started." };
                }
                session.Pending.ForEach(apply => apply());
                session.Pending = null;
                return new ServiceResponseContract { Success = true };
            }

            Type type = typeof(SyncContract).Assembly.GetTypes().First(t => t.Name == typeName);
            string json = new StreamReader(body).ReadToEnd();
            object entity = new DataContractJsonSerializer(type).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            PropertyInfo idMember = type.GetProperties().First(p => p.Name.EndsWith("Id"));
            Guid id = (Guid)idMember.GetValue(entity);
            bool save = call == "Save";

            Action apply = () =>
            {
                if (save) { Store(typeName)[id] = json; } else { Store(typeName).Remove(id); }
                log.Add(new SyncContract
                {
                    Version = log.Count + 1, ActionTable = typeName, ActionColumn = idMember.Name, ActionValue = id,
                    Action = (int)(save ? SyncActionEnum.Save : SyncActionEnum.Delete), ActionTime = DateTime.Now.Ticks,
                    ActionUserId = session.User.UserId, SerializedEntityToSync = json
                });
            };
            if (session.Pending != null) { session.Pending.Add(apply); } else { apply(); }
            return new ServiceResponseContract { Success = true };
        }

        private Dictionary<Guid, string> Store(string typeName)
        {
            if (!entities.ContainsKey(typeName))
            {
                entities[typeName] = new Dictionary<Guid, string>();
            }
            return entities[typeName];
        }

        private static RemoteUserContract WithoutPassword(RemoteUserContract user)
        {
            RemoteUserContract copy = Read<RemoteUserContract>(new MemoryStream(Write(user)));
            copy.Password = null;
            return copy;
        }

        private static T Read<T>(Stream json)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(json);
        }

        private static byte[] Write<T>(T value)
        {
            MemoryStream json = new MemoryStream();
            new DataContractJsonSerializer(typeof(T)).WriteObject(json, value);
            return json.ToArray();
        }
    }
}
