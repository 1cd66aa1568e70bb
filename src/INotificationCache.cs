/*
 * Contract for a disposable, enumerable store of class instances keyed by order id, with lookup,
 * upsert and removal.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    using System;
    using System.Collections.Generic;


    public interface INotificationCache<T> : IDisposable, IEnumerable<KeyValuePair<Guid, T>> where T : class
    {
        bool Contains(Guid orderId);

        bool TryGetById(Guid orderId, out T param);

        void AddOrUpdate(Guid orderId, T param);

        void Delete(Guid orderId);
    }
}
