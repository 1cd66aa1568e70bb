/*
 * Holds outgoing requests in one process-wide queue and retries them in the background until a
 * post succeeds. The static constructor creates the queue and starts a single endless loop before
 * any Add call can run. The loop takes one item per second, posts it through RestApiClient, and
 * puts it back at the tail when the result is null.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    /// <summary>
    /// Потоко-безопасный класс-очередь для хранения запросов
    /// </summary>
    public class RequestQueue
    {
        /// <summary>
        /// Shared by Add and the background loop; ConcurrentQueue lets callers enqueue while the
        /// loop dequeues.
        /// </summary>
        private static ConcurrentQueue<RequestModel> _queue;

        /// <summary>
        /// Статический конструктор. Создает очередь запросов, запускает метод обработки очереди запросов
        /// </summary>
        static RequestQueue()
        {
            // Must be assigned before GetProcessing, because the started loop reads _queue
            // straight away.
            _queue = new ConcurrentQueue<RequestModel>();
            GetProcessing();
        }

        /// <summary>
        /// Добавление элемента в очередь
        /// </summary>
        /// <param name="requestModel">Элемент очереди (модель запроса)</param>
        public static void Add(RequestModel requestModel)
        {
            _queue.Enqueue(requestModel);
        }

        /// <summary>
        /// Обработка очереди запросов
        /// </summary>
        private static void GetProcessing()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    // Waiting when the queue is empty keeps the outer loop from spinning.
                    if (_queue.IsEmpty)
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    // The enumeration is a snapshot, so each pass makes at most as many attempts
                    // as there were items, and re-added items wait for the next pass.
                    foreach (var item in _queue)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        try
                        {
                            if (_queue.TryDequeue(out RequestModel requestModel))
                            {
                                PluginContext.Log.Info("Try to send request from queue");
                                var sendResult = await TrySendRequest(requestModel);
                                PluginContext.Log.Info($"Send result is {sendResult}");
                                // A failed send goes to the tail: with A and B queued and A
                                // failing, the order becomes B, A.
                                if (!sendResult)
                                    Add(requestModel);
                                PluginContext.Log.Info("Request item was successfully dequeue!");
                            }
                            else
                                PluginContext.Log.Info("Can't dequeue request item from queue!");
                        }
                        catch (Exception ex)
                        {
                            // Exceptions rethrown by TrySendRequest end here, and the dequeued
                            // item is not added back.
                            PluginContext.Log.Error($"Got {ex.GetType()} while trying to dequeue item in {nameof(GetProcessing)}", ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Попытка выполнить запрос, находящийся в очереди
        /// </summary>
        /// <param name="requestModel">Модель запроса (requestModel)</param>
        /// <returns>Являеться ли результат запроса успешным</returns>
        private static async Task<bool> TrySendRequest(RequestModel requestModel)
        {
            try
            {
                var res = await RestApiClient.PostRequest(requestModel.RequestUri, requestModel.RequestBody,
                    $"{nameof(TrySendRequest)}");
                // Success means only a non-null response; its content is not checked.
                return res != null;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(TrySendRequest)}", ex);
                // Rethrown after logging, so the loop's catch handles it.
                throw;
            }
        }
    }
}
