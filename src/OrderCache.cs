using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    /// <summary>
    /// Thread-safe order cache keyed by order id and mirrored to a JSON file in the plugin data
    /// folder, so entries survive a restart.
    /// </summary>
    public class OrderCache<T> : IOrderCache<T>, IDisposable, IEnumerable<KeyValuePair<Guid, T>>
        where T : class
    {
        // путь к файлу кэша
        private readonly string _cacheFilePath;
        // объект для синхронизации
        private object _locker = new object();
        // Кэш заказов из СДС. Ключ - OrderId
        private readonly ConcurrentDictionary<Guid, T> _cache = new ConcurrentDictionary<Guid, T>();
        
        /// <summary>
        /// A missing file leaves the cache empty; a file holding the JSON null gives an empty cache
        /// rather than a null one.
        /// </summary>
        public OrderCache(string cacheFileName)
        {
            if (cacheFileName == null)
            {
                throw new ArgumentNullException(nameof(cacheFileName));
            }

            // Задание пути файла содержащего данные по заказам
            _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), cacheFileName);
            if (File.Exists(_cacheFilePath))
            {
                // Загрузка кэша из файла
                PluginContext.Log.Info("Загрузка кэша " + typeof(T).Name + " из файла " + _cacheFilePath + "...");
                Dictionary<Guid, T> dictionary = JsonConvert.DeserializeObject<Dictionary<Guid, T>>(File.ReadAllText(_cacheFilePath));
                if (dictionary != null)
                    _cache = new ConcurrentDictionary<Guid, T>(dictionary);
                else
                    _cache = new ConcurrentDictionary<Guid, T>();
            }
        }

        public void Dispose()
        { }

        /// <summary>
        /// Получение всего кэша
        /// </summary>
        public List<T> GetOrders() => _cache.Values.ToList();

        /// <summary>
        /// Получение заказа по id
        /// </summary>
        public T GetOrder(Guid orderId) => _cache.FirstOrDefault(item => item.Key == orderId).Value;

        /// <summary>
        /// Метод для проверки существует ли заказ в кэше
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <returns>Существует ли заказ в кэше</returns>
        public bool Contains(Guid orderId)
        {
            lock (_locker)
            {
                return _cache.ContainsKey(orderId);
            }
        }

        /// <summary>
        /// Получение заказа из кэша
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="param">Значения заказа</param>
        /// <returns>bool - результат получения</returns>
        public bool TryGetById(Guid orderId, out T param)
        {
            lock (_locker)
            {
                return _cache.TryGetValue(orderId, out param);
            }
        }

        /// <summary>
        /// Добавить или обновить заказ в кэше
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="param">Значения заказа</param>
        public void AddOrUpdate(Guid orderId, T param)
        {
            // The empty id is ignored without an error, so it is never stored or written to the
            // file.
            if (orderId == Guid.Empty) { return; }
            // Each change rewrites the whole file under the lock, so two writers cannot interleave
            // a half-written file; cost grows with the cache size.
            lock (_locker)
            {
                if (param == null)
                {
                    throw new ArgumentNullException(nameof(param));
                }

                // добавление/обновление значения в кэш
                _cache.AddOrUpdate(orderId, param, (guid, value) => param);

                // синхронизация файла
                var dictionaryForWrite = _cache.ToDictionary(t => t.Key, t => t.Value);
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(dictionaryForWrite));
            }
        }

        /// <summary>
        /// Удаление заказа из кэша
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        public void Delete(Guid orderId)
        {
            // Contains takes the same lock again; this works because Monitor locks are re-entrant
            // on one thread.
            lock (_locker)
            {
                // An id not in the cache causes no file write.
                if (Contains(orderId))
                {
                    // удаление из кэша
                    _cache.TryRemove(orderId, out _);

                    // синхронизация файла
                    var dictionaryForWrite = _cache.ToDictionary(t => t.Key, t => t.Value);
                    File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(dictionaryForWrite));
                }
            }
        }

        /// <summary>
        /// Перечисление в виде "ключ-значение"
        /// </summary>
        public IEnumerator<KeyValuePair<Guid, T>> GetEnumerator()
        {
            // The lock only covers creating the enumerator; the iteration itself runs unlocked on
            // the ConcurrentDictionary's own live enumeration.
            lock (_locker)
            {
                return _cache.GetEnumerator();
            }
        }

        public void Clear()
        {
            lock(_locker)
            {
                _cache.Clear();
                var dictionaryForWrite = _cache.ToDictionary(t => t.Key, t => t.Value);
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(dictionaryForWrite));
            }

        }



        /// <summary>
        /// Получение перечислителя
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_locker)
            {
                return GetEnumerator();
            }
        }
    }
}
