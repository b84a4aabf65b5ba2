// Not an SDK stand-in itself: the backend that the Steam and Stove stand-ins share. One instance is one
// signed-in user. Lobbies, user names and each user's inbox live in a folder on this machine (setting
// PLATFORM_SHARED_DIR, default <temp>/platform-shared), so player processes here see each other's lobbies
// and messages and nothing leaves the machine. Files are written to a temp name and renamed; lobby edits
// hold a lock file; receivers poll their inbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace LocalPlatform
{
    public class LobbyMember
    {
        public ulong Id;
        public string Name;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
    }

    public class LobbyState
    {
        public ulong Id, Owner;
        public int MaxMembers;
        public bool Joinable = true, Public;
        public long Created;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public List<LobbyMember> Members = new List<LobbyMember>();
        public LobbyMember Member(ulong id) => Members.Find(m => m.Id == id);
    }

    // One message in a user's inbox. From/Name are the sender; Who is the member an update is about.
    public class Note
    {
        public string Kind, Name, Text;
        public ulong From, Lobby, Who;
        public byte[] Data;
        public int Channel;
        public uint Conn, Peer;
    }

    public class LocalPlatformUser
    {
        public readonly ulong Id;
        public readonly string Name, Root, Home;
        static readonly object Gate = new object();
        static long lastStamp;
        readonly object inbox = new object();
        readonly Dictionary<ulong, (DateTime, LobbyState, bool)> cache = new Dictionary<ulong, (DateTime, LobbyState, bool)>();

        public LocalPlatformUser(string platform, ulong id, string name, string sharedDir = null)
        {
            Id = id;
            Name = name;
            Root = Path.Combine(sharedDir ?? SharedDir, platform);
            Home = Path.Combine(Root, "users", id.ToString());
            Directory.CreateDirectory(Path.Combine(Home, "inbox"));
            Directory.CreateDirectory(Path.Combine(Root, "lobbies"));
            WriteAtomic(Path.Combine(Home, "name"), System.Text.Encoding.UTF8.GetBytes(name));
        }

        public static string SharedDir => Env("PLATFORM_SHARED_DIR") ?? Path.Combine(Path.GetTempPath(), "platform-shared");

        public static string Env(string key)
        {
            var v = Environment.GetEnvironmentVariable(key);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        // The account a process signs in as: name and id from the settings, the id derived from the name when unset.
        public static (string, ulong) Account(string nameKey, string idKey, ulong idBase)
        {
            string name = Env(nameKey) ?? Environment.UserName;
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            if (Env(idKey) is not string id) return (name, idBase + h % 1000000000);
            return (name, ulong.TryParse(id, out var v) ? v : throw new FormatException($"{idKey} is not a user id: {id}"));
        }

        public static void WriteAtomic(string path, byte[] data)
        {
            string tmp = path + "." + Guid.NewGuid().ToString("N") + ".~tmp";
            File.WriteAllBytes(tmp, data);
            File.Move(tmp, path, true);
        }

        public T ReadJson<T>(string file) where T : class
        {
            var p = Path.Combine(Home, file);
            return File.Exists(p) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(p)) : null;
        }

        public void WriteJson(string file, object value) => WriteAtomic(Path.Combine(Home, file), System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        public string NameOf(ulong id)
        {
            try { return File.ReadAllText(Path.Combine(Root, "users", id.ToString(), "name")); }
            catch (IOException) { return null; }
        }

        public bool Post(ulong to, Note note)
        {
            string dir = Path.Combine(Root, "users", to.ToString(), "inbox");
            if (!Directory.Exists(dir)) return false;
            note.From = Id;
            note.Name = Name;
            long stamp;
            lock (Gate) stamp = lastStamp = Math.Max(DateTime.UtcNow.Ticks, lastStamp + 1);
            string file = Path.Combine(dir, $"{stamp:D19}-{Environment.ProcessId}.json");
            WriteAtomic(file, System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(note)));
            return true;
        }

        // Takes this user's waiting messages, oldest first.
        public List<Note> Fetch()
        {
            var list = new List<Note>();
            lock (inbox)
            {
                var files = Directory.GetFiles(Path.Combine(Home, "inbox"), "*.json");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files)
                {
                    try { list.Add(JsonConvert.DeserializeObject<Note>(File.ReadAllText(f))); File.Delete(f); }
                    catch (IOException) { break; }
                }
            }
            return list;
        }

        T Locked<T>(Func<T> f)
        {
            lock (Gate)
            {
                for (int i = 0; ; i++)
                {
                    try
                    {
                        using (new FileStream(Path.Combine(Root, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                            return f();
                    }
                    catch (IOException) when (i < 5000) { Thread.Sleep(1); }
                }
            }
        }

        string LobbyPath(ulong id) => Path.Combine(Root, "lobbies", id + ".json");

        static LobbyState Read(string path)
        {
            try { return JsonConvert.DeserializeObject<LobbyState>(File.ReadAllText(path)); }
            catch (IOException) { return null; }
        }

        // The lobby as last written; cached while the file's time is old enough to tell a later write apart.
        public LobbyState Lobby(ulong id)
        {
            var now = DateTime.UtcNow;
            var fi = new FileInfo(LobbyPath(id));
            if (!fi.Exists) return null;
            var t = fi.LastWriteTimeUtc;
            lock (cache)
                if (cache.TryGetValue(id, out var c) && c.Item1 == t && c.Item3) return c.Item2;
            var s = Read(fi.FullName);
            lock (cache) cache[id] = (t, s, now - t > TimeSpan.FromMilliseconds(100));
            return s;
        }

        public List<LobbyState> Lobbies() =>
            Directory.GetFiles(Path.Combine(Root, "lobbies"), "*.json").Select(Read).Where(s => s != null).ToList();

        // Applies an edit under the lock; saves it (or deletes a lobby nobody is in) when the edit returns true.
        public LobbyState Edit(ulong id, Func<LobbyState, bool> edit) => Locked(() =>
        {
            var s = Read(LobbyPath(id));
            if (s == null || !edit(s)) return null;
            if (s.Members.Count == 0) File.Delete(LobbyPath(id));
            else WriteAtomic(LobbyPath(id), System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(s)));
            return s;
        });

        public LobbyState CreateLobby(int maxMembers, bool listed)
        {
            var s = new LobbyState { Id = 109775240000000000UL + (ulong)Random.Shared.NextInt64(1, uint.MaxValue), Owner = Id, MaxMembers = maxMembers, Public = listed, Created = DateTime.UtcNow.Ticks };
            s.Members.Add(new LobbyMember { Id = Id, Name = Name });
            Locked(() => { WriteAtomic(LobbyPath(s.Id), System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(s))); return s; });
            return s;
        }

        // 0 joined (or already in), 1 no such lobby, 2 full, 3 not joinable.
        public int Join(ulong id)
        {
            int r = 1;
            var s = Edit(id, s =>
            {
                r = s.Member(Id) != null ? -1 : !s.Joinable ? 3 : s.Members.Count >= s.MaxMembers ? 2 : 0;
                if (r == 0) s.Members.Add(new LobbyMember { Id = Id, Name = Name });
                return r == 0;
            });
            if (s != null) Tell(s, new Note { Kind = "joined" }, false);
            return Math.Max(r, 0);
        }

        public bool Leave(ulong id)
        {
            ulong owner = 0;
            var s = Edit(id, s =>
            {
                owner = s.Owner;
                if (s.Members.RemoveAll(m => m.Id == Id) == 0) return false;
                if (s.Owner == Id && s.Members.Count > 0) s.Owner = s.Members[0].Id;
                return true;
            });
            if (s == null) return false;
            Tell(s, new Note { Kind = "left" }, false);
            if (s.Owner != owner) Tell(s, new Note { Kind = "user", Who = s.Owner }, false);
            return true;
        }

        // A fresh sign-in: out of every lobby a crashed session left this user in, and an empty inbox.
        public void Reset()
        {
            LeaveAll();
            Fetch();
        }

        public void LeaveAll()
        {
            foreach (var s in Lobbies())
                if (s.Member(Id) != null) Leave(s.Id);
        }

        public bool SetMemberData(ulong id, string key, string value) => Edit(id, s =>
        {
            var m = s.Member(Id);
            if (m != null) m.Data[key] = value;
            return m != null;
        }) != null;

        public void Tell(LobbyState s, Note note, bool self)
        {
            note.Lobby = s.Id;
            foreach (var m in s.Members)
                if (self || m.Id != Id) Post(m.Id, note);
        }

        // The listed, joinable lobbies whose data matches every filter, oldest first.
        public List<LobbyState> Query(IEnumerable<(string, string)> filters) =>
            Lobbies().Where(s => s.Public && s.Joinable && s.Members.Count > 0
                && filters.All(f => s.Data.TryGetValue(f.Item1, out var v) && v == f.Item2)).OrderBy(s => s.Created).ToList();
    }
}
