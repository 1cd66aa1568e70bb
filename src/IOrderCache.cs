/*
 * Defines a disposable cache of reference-type values keyed by order Guid, enumerable as key-value
 * pairs, with lookup, add-or-replace and delete by id.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    public interface IOrderCache<T>:IDisposable, IEnumerable<KeyValuePair<Guid, T>> where T : class
    {
        bool Contains(Guid orderId);

        bool TryGetById(Guid orderId, out T param);

        void AddOrUpdate(Guid orderId, T param);

        void Delete(Guid orderId);
    }
}
