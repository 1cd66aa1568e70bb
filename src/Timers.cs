using System;
using System.Threading;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    /// <summary>
    /// Класс для обработки таймеров
    /// </summary>
    public class Timers : IDisposable
    {
        /// <summary>
        /// Таймер периодически отправляет состояние активных заказов на сервер
        /// </summary>
        private static System.Threading.Timer _timerForSendActiveDeliveries;

        /// <summary>
        /// Таймер периодически проверяет надо ли обновить какой-то из заказов
        /// </summary>
        private static System.Threading.Timer _timerForUpdateDeliveries;

        /// <summary>
        /// Таймер периодически отправляет информацию об плагине
        /// </summary>
        private static System.Threading.Timer _timerForUpdatePluginInformation;

        /// <summary>
        /// Таймаут для отправления состояна активных заказов
        /// </summary>
        private static readonly TimeSpan _timeoutForSendingActiveDeliveries =
            TimeSpan.FromSeconds(Properties.Settings.Default.TimeoutForSendingActiveDeliveries);

        /// <summary>
        /// Таймаут для получения состояна активных заказов
        /// </summary>
        private static readonly TimeSpan _timeoutForUpdateDeliveries =
            TimeSpan.FromSeconds(Properties.Settings.Default.TimeoutForUpdateDeliveries);

        /// <summary>
        /// Таймаут обновления данных плагина
        /// </summary>
        private static readonly TimeSpan _timeoutForUpdatePluginInformation  =
            TimeSpan.FromSeconds(Properties.Settings.Default.TimeoutForUpdateDeliveries);

        /// <summary>
        /// Метод, который запускает все таймеры
        /// </summary>
        public void ActivateTimers()
        {
            try
            {
                // The first send of active deliveries starts after a one-minute delay, then
                // repeats every TimeoutForSendingActiveDeliveries seconds.
                _timerForSendActiveDeliveries = new System.Threading.Timer(RequestConstructorHelper.GetActiveDeliveries, null,
                    TimeSpan.FromMinutes(1), _timeoutForSendingActiveDeliveries);
                // Update polling and plugin information start immediately. A callback can overlap
                // with its own previous run when an await takes longer than the period.
                _timerForUpdateDeliveries = new System.Threading.Timer(RequestConstructorHelper.GetDeliveriesForUpdate, null,
                    TimeSpan.Zero, _timeoutForUpdateDeliveries);
                _timerForUpdatePluginInformation = new System.Threading.Timer(RequestConstructorHelper.SendPluginInformation, null,
                    TimeSpan.Zero, _timeoutForUpdatePluginInformation);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(ActivateTimers)}", e);
            }
        }

        /// <summary>
        /// Метод деактивации таймеров
        /// </summary>
        public void Dispose()
        {
            // These two Dispose calls have no null check, so Dispose throws NullReferenceException
            // if ActivateTimers never created the timers.
            _timerForSendActiveDeliveries.Dispose();
            _timerForUpdateDeliveries.Dispose();
            _timerForUpdatePluginInformation?.Dispose();
        }
    }
}
