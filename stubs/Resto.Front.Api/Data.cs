// Stand-in of the front's plug-in API: the data types and enums that the plug-in reads, written
// from its calls only. The in-memory front's classes (Resto.Front.Api.InMemory) implement them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.InMemory;

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum OrderItemStatus
    {
        Added,
        PrintedNotCooking,
        CookingStarted,
        CookingCompleted,
        Served,
        Cooked = CookingCompleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        OrderType OrderType { get; }
        List<OrderItem> Items { get; }
        List<PaymentItem> Payments { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        DeliveryStatus DeliveryStatus { get; }
        Guid DeliveryId { get; }
        IUser Courier { get; }
        IClient Client { get; }
        Address Address { get; }
        string Comment { get; }
        DateTime CreateTime { get; }
        DateTime? ConfirmTime { get; }
        DateTime? ExpectedDeliverTime { get; }
        DateTime? PredictedCookingCompleteTime { get; }
    }

    public interface IOrderCookingItem
    {
        OrderItemStatus Status { get; }
        DateTime? PrintTime { get; }
        DateTime? ServeTime { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        Product Product { get; }
        ProductSize Size { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
        bool Deleted { get; }
        List<ModifierItem> AssignedModifiers { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus
    {
        Unconfirmed,
        New,
        Cooking,
        WaitingForSending,
        Sent,
        Delivered,
        Closed,
        RejectedByOperator,
        RejectedByCook,
        Waiting = WaitingForSending,
        OnWay = Sent
    }

    public interface IClient
    {
        Guid Id { get; }
        string Name { get; }
        string Surname { get; }
        List<Phone> Phones { get; }
    }

    public interface IPhone
    {
        string Value { get; }
        bool IsMain { get; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    /// <summary>
    /// A client found by a search, with the addresses the front keeps for it.
    /// </summary>
    public interface IClientSearchResult : IClient
    {
        List<Address> Addresses { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryPickUp,
        DeliveryVaultPayment,
        OutTable
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public class PaymentItemAdditionalData
    {
    }

    public class CreditPaymentItemAdditionalData : PaymentItemAdditionalData
    {
        public Guid CounteragentUserId { get; set; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IScreenWithOrder : IScreen
    {
        IOrder Order { get; }
    }

    public interface IOrderEditScreen : IScreenWithOrder
    {
    }

    public interface IOrderPayScreen : IScreenWithOrder
    {
    }
}
