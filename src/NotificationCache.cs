/*
 * Keeps a Guid-keyed map of pending items in memory and mirrors it to a JSON file in the plugin
 * data directory, so entries survive a restart. The constructor reloads the file if it exists.
 * Each AddOrUpdate or Delete that changes the map rewrites the whole file under one lock.
 * Enumeration hands out the live dictionary's enumerator.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    /// <summary>
    /// Кэш запросов обновления статуса
    /// </summary>
    public class NotificationCache<T>
    {
        private readonly string _cacheFilePath;

        /// <summary>
        /// Кэш.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, T> _cache = new ConcurrentDictionary<Guid, T>();
        /// <summary>
        /// Guards each change together with its file write, so two writers cannot interleave their
        /// snapshots on disk.
        /// </summary>
        private object _locker = new object();

        public NotificationCache(string cacheFileName)
        {
            if (cacheFileName == null)
            {
                throw new ArgumentNullException(nameof(cacheFileName));
            }

            _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), cacheFileName);
            if (File.Exists(_cacheFilePath))
            {
                PluginContext.Log.Info("Загрузка кэша " + typeof(T).Name + " из файла " + _cacheFilePath + "...");
                var dictionary = JsonConvert.DeserializeObject<Dictionary<Guid, T>>(File.ReadAllText(_cacheFilePath));
                // A file that holds JSON null deserializes to null and leaves an empty cache.
                if(dictionary != null) _cache = new ConcurrentDictionary<Guid, T>(dictionary);
                else _cache = new ConcurrentDictionary<Guid, T>();
            }
        }

        /// <summary>
        /// Проверить, есть ли сообщение в кэше.
        /// </summary>
        /// <param name="requestId">The request identifier.</param>
        public bool Contains(Guid requestId)
        {
            lock (_locker)
            {
                return _cache.ContainsKey(requestId);
            }
        }

        public void AddOrUpdate(Guid orderId, T param)
        {
            // Guid.Empty keys are dropped silently, with no error and no file write.
            if (orderId != Guid.Empty)
            {
                lock (_locker)
                {
                    if (param == null)
                    {
                        throw new ArgumentNullException(nameof(param));
                    }
                    // An existing entry for the same id is replaced, so only the latest value per
                    // id is kept.
                    _cache.AddOrUpdate(orderId, param, (guid, value) => param);
                    var dictionary = _cache.ToDictionary(t => t.Key, t => t.Value);
                    File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(dictionary));
                }
            }
        }

        public void Delete(Guid requestId)
        {
            lock (_locker)
            {
                // Contains takes the same lock again, which works because C# locks are reentrant
                // on one thread; the file is rewritten only when an entry was present.
                if (Contains(requestId))
                {
                    _cache.TryRemove(requestId, out _);
                    var dictionary = _cache.ToDictionary(t => t.Key, t => t.Value);
                    File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(dictionary) );
                }
            }
        }

        /// <summary>
        /// The lock covers only getting the enumerator, and iteration runs outside it, which
        /// ConcurrentDictionary tolerates even if entries change meanwhile; this method also lets
        /// foreach run directly over the cache.
        /// </summary>
        public IEnumerator<KeyValuePair<Guid, T>> GetEnumerator()
        {
            lock (_locker)
            {
                return _cache.GetEnumerator();
            }
        }
    }
}
