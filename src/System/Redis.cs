/*
 * A key-value store with two backends, chosen when it is built. It uses a Redis server through
 * StackExchange.Redis, or, when the host is "localhost", four in-process dictionaries for strings,
 * lists, sorted sets and hashes. Every operation joins its key parts with KeySet and branches on
 * local. List items are stored as JSON from Newtonsoft.Json. The backends differ on missing keys:
 * several local lookups throw KeyNotFoundException, while the server returns empty or null values.
 */
using NLog;
using Newtonsoft.Json;
using Quartz;
using Server.System;
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Server.System
{
    public class Redis
    {
        /// <summary>
        /// A sorted-set member paired with its score. The local backend keeps these in lists sorted
        /// by ascending score.
        /// </summary>
        public class Rank
        {
            public string value;
            public double score;

            public Rank(string value, double score)
            {
                this.value = value;
                this.score = score;
            }
        }

        private ConnectionMultiplexer redis;
        private IDatabase db;
        /// <summary>
        /// Used only by the local backend. Each dictionary holds one data type, so the same joined
        /// key can exist in several of them at once.
        /// </summary>
        private Dictionary<string, string> stringType;
        private Dictionary<string, List<string>> listType;
        private Dictionary<string, List<Rank>> zType;
        private Dictionary<string, Dictionary<string, string>> hashType;
        
        /// <summary>
        /// True when the in-memory dictionaries are used; redis and db are then never assigned.
        /// </summary>
        private bool local = false;
        public Redis(string host = "127.0.0.1", int port = 6379, int db = 0, string password = "")
        {
            if (host == "localhost")
            {
                local = true;
                stringType = new Dictionary<string, string>();
                listType = new Dictionary<string, List<string>>();
                zType = new Dictionary<string, List<Rank>>();
                hashType = new Dictionary<string, Dictionary<string, string>>();
            }
            else
            {
                // An empty password connects with a plain host:port string; otherwise
                // ConfigurationOptions carries the password.
                if (password.Equals(string.Empty))
                {
                    Console.WriteLine("false");
                    redis = ConnectionMultiplexer.Connect($"{host}:{port}");
                    this.db = redis.GetDatabase(db);
                    
                }
                else
                {
                    Console.WriteLine("true");
                    var op = new ConfigurationOptions
                    {
                        EndPoints =
                        {
                            { $"{host}:{port}" }
                        },
                        Password = password
                    };

                    redis = ConnectionMultiplexer.Connect(op);
                    this.db = redis.GetDatabase(db);
                }
            }
        }

        public void test()
        {
            Console.WriteLine("--------------------");
            Console.WriteLine("--------------------");
        }

        /// <summary>
        /// Overwrites any existing value, the same as a plain SET on the server.
        /// </summary>
        public void SetString(string value, params string[] keys)
        {
            if (local)
            {
                if (stringType.ContainsKey(KeySet(keys)))
                    stringType[KeySet(keys)] = value;
                else
                    stringType.Add(KeySet(keys), value);
            }
            else
                db.StringSet(KeySet(keys), value);
        }


        /// <summary>
        /// A missing key gives null in both backends.
        /// </summary>
        public string? GetString(params string[] keys)
        {
            if (local)
                return stringType.GetValueOrDefault(KeySet(keys));
            else
                return db.StringGet(KeySet(keys));
        }


        /// <summary>
        /// Appends one JSON-serialized item to the end of the list and creates the list when it is
        /// absent, as RPUSH does on the server.
        /// </summary>
        public void SetList<T>(T value, params string[] keys)
        {
            if (local)
            {
                if (listType.ContainsKey(KeySet(keys)))
                    listType[KeySet(keys)].Add(JsonConvert.SerializeObject(value));
                else
                    listType.Add(KeySet(keys), new List<string> {JsonConvert.SerializeObject(value)});
            }
            else
                db.ListRightPush(KeySet(keys), JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Replaces the item at a zero-based index; an index out of range throws in both backends.
        /// </summary>
        public void UpdateList<T>(int index, T value, params string[] keys)
        {
            if (local)
                listType[KeySet(keys)][index] = JsonConvert.SerializeObject(value);
            else
                db.ListSetByIndex(KeySet(keys), index, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The backends remove by different rules. Locally the item at index is removed and value
        /// is ignored. On the server the first item whose JSON equals the serialized value is
        /// removed and index is ignored. Both agree only when value is the item stored at index.
        /// </summary>
        public void RemoveList<T>(int index, T? value, params string[] keys)
        {
            if (local)
                listType[KeySet(keys)].RemoveAt(index);
            else
                db.ListRemove(KeySet(keys), JsonConvert.SerializeObject(value), 1);
        }

        /// <summary>
        /// Appends each element in order as its own list item; an empty list adds nothing.
        /// </summary>
        public void SetList<T>(List<T> value, params string[] keys)
        {
            foreach (var v in value)
            {
                SetList(v, keys);
            }
        }

        /// <summary>
        /// Deserializes the item at a zero-based index. On the server a negative index counts from
        /// the end; locally a negative index throws.
        /// </summary>
        public T? GetList<T>(long index, params string[] keys)
        {
            if (local)
                return JsonConvert.DeserializeObject<T>(listType[KeySet(keys)][(int)index]);
            else
                return JsonConvert.DeserializeObject<T>(db.ListGetByIndex(KeySet(keys), index));
        }

        /// <summary>
        /// Returns every item in list order. A missing key gives an empty list from the server but
        /// throws locally.
        /// </summary>
        public List<T?> GetList<T>(params string[] keys)
        {
            var list = new List<T?>();
            if (local)
            {
                var jsons = listType[KeySet(keys)];
                foreach (var json in jsons)
                {
                    list.Add(JsonConvert.DeserializeObject<T>(json));
                }
            }
            else
            {
                var values = db.ListRange(KeySet(keys));
                foreach (var value in values)
                {
                    list.Add(JsonConvert.DeserializeObject<T>(value));
                }
            }

            return list;
        }

        public void SetZ(string value, double score, params string[] keys)
        {
            SetZ(new Rank(value, score), keys);
        }
        
        /// <summary>
        /// Adds or updates a member. Locally, any entry with the same value is removed first so
        /// members stay unique, then the list is re-sorted by ascending score. OrderBy is stable,
        /// so equal scores keep their insertion order.
        /// </summary>
        public void SetZ(Rank rank, params string[] keys)
        {
            if (local)
            {
                if (zType.ContainsKey(KeySet(keys)))
                {
                    zType[KeySet(keys)].RemoveAll(r => r.value == rank.value);
                    zType[KeySet(keys)].Add(rank);
                }
                else
                    zType.Add(KeySet(keys), new List<Rank>{rank});
                
                zType[KeySet(keys)] = zType[KeySet(keys)].OrderBy(r => r.score).ToList();
            }
            else
            {
                db.SortedSetAdd(KeySet(keys), rank.value, rank.score);
            }
            
        }
        
        /// <summary>
        /// Locally, a missing member makes Find return null and reading score throws. On the server
        /// the null result fails the cast to double.
        /// </summary>
        public double GetZScore(string value, params string[] keys)
        {
            if (local)
                return zType[KeySet(keys)].Find(n => n.value == value).score;
            else
                return (double)db.SortedSetScore(KeySet(keys), value);
        }
        
        /// <summary>
        /// Zero-based position in ascending score order. Locally a missing member gives -1, while
        /// the server's null fails the cast to long.
        /// </summary>
        public long GetZRank(string value, params string[] keys)
        {
            if (local)
                return zType[KeySet(keys)].FindIndex(n => n.value == value);
            else
                return (long)db.SortedSetRank(KeySet(keys), value);
        }

        /// <summary>
        /// Returns up to rank members with the lowest scores. With five members and rank 3, the
        /// local branch copies indexes 0 to 2 and the server asks for the inclusive range 0 to 2.
        /// With rank 8, all five come back.
        /// </summary>
        public List<Rank> GetZ(long rank, params string[] keys)
        {
            var ranks = new List<Rank>();
            if (local)
            {
                List<Rank> t = new List<Rank>(zType[KeySet(keys)]);
                if (t.Count > rank)
                {
                    for (long i = 0; i < rank; i++)
                        ranks.Add(t[(int)i]);
                }
                else
                    ranks = new List<Rank>(t);
            }
            else
            {
                var values = db.SortedSetRangeByRank(KeySet(keys), 0, rank - 1);
            
                // Each member costs one more server round trip to fetch its score.
                foreach (var v in values)
                    ranks.Add(new Rank(v, GetZScore(v, keys)));
            }

            return ranks;
        }

        /// <summary>
        /// Sets one field, creating the hash when it is absent and overwriting the field if it
        /// exists.
        /// </summary>
        public void SetHash(string field, string value, params string[] keys)
        {
            if (local)
            {
                if (hashType.ContainsKey(KeySet(keys)))
                {
                    Dictionary<string, string> h = hashType[KeySet(keys)];
                    
                    if (h.ContainsKey(field))
                        h[field] = value;
                    else
                        h.Add(field, value);
                }
                else
                    hashType.Add(KeySet(keys), new Dictionary<string, string>{{field, value}});
            }
            else
            {
                db.HashSet(KeySet(keys), field, value);
            }
        }

        public void SetHash(Dictionary<string, string> hash, params string[] keys)
        {
            foreach (KeyValuePair<string,string> h in hash)
                SetHash(h.Key, h.Value, keys);
        }

        /// <summary>
        /// Copies every field into a new dictionary, so changing the result does not change what is
        /// stored.
        /// </summary>
        public Dictionary<string, string?> GetAllHash(params string[] keys)
        {
            Dictionary<string, string?> h = new Dictionary<string, string?>();
            if (local)
            {
                Dictionary<string, string>? hashs;
                if (hashType.ContainsKey(KeySet(keys)))
                {
                    hashs = hashType[KeySet(keys)];
                    foreach (var values in hashs)
                        h.Add(values.Key, values.Value);
                }
                else
                {
                    // Locally, a missing key registers a new empty hash. The loop over it adds
                    // nothing, so an empty result is returned.
                    hashs = new Dictionary<string, string>();
                    foreach (var values in hashs)
                        h.Add(values.Key, values.Value);
                    
                    hashType.Add(KeySet(keys), hashs);
                }
            }
            else
            {
                var re = db.HashGetAll(KeySet(keys));
                foreach (var v in re)
                    h.Add(v.Name, v.Value);
            }
            return h;
        }
        
        /// <summary>
        /// Locally, a missing key or field throws KeyNotFoundException; the server returns null.
        /// </summary>
        public string? GetHash(string field, params string[] keys)
        {
            if (local)
                return hashType[KeySet(keys)][field];
            else
                return db.HashGet(KeySet(keys), field);
        }

        public void RemoveHash(string field, params string[] keys)
        {
            if (local)
                hashType[KeySet(keys)].Remove(field);
            else
                db.HashDelete(KeySet(keys), field);
        }
        
        /// <summary>
        /// Locally, the key is removed from all four dictionaries because the same joined key may
        /// exist in several. The server deletes whatever type the key holds.
        /// </summary>
        public void RemoveKey(params string[] keys)
        {
            if (local)
            {
                stringType.Remove(KeySet(keys));
                listType.Remove(KeySet(keys));
                zType.Remove(KeySet(keys));
                hashType.Remove(KeySet(keys));
            }
            else
                db.KeyDelete(KeySet(keys));
        }


        /// <summary>
        /// Joins the parts with colons, so ("rank","3") becomes "rank:3"; a single part comes back
        /// unchanged.
        /// </summary>
        private string KeySet(string[] keys)
        {
            return string.Join(":", keys);
        }
    }
}
