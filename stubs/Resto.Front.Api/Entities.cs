// Stand-in of the front: the in-memory front's entities, plain mutable objects loaded from its
// JSON file. Every lookup returns the same object.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.InMemory
{
    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public OrderType OrderType { get; set; }
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();
        public List<PaymentItem> Payments { get; set; } = new List<PaymentItem>();
        public decimal ResultSum => Items.Where(i => !i.Deleted).Sum(i => i.ResultSum + i.AssignedModifiers.Sum(m => m.ResultSum));
        public decimal ProcessedPaymentsSum => Payments.Where(p => !p.IsPreliminary).Sum(p => p.Sum);
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public DeliveryStatus DeliveryStatus { get; set; }
        public Guid DeliveryId { get; set; }
        public IUser Courier { get; set; }
        public IClient Client { get; set; }
        public Address Address { get; set; }
        public string Comment { get; set; }
        public DateTime CreateTime { get; set; } = DateTime.Now;
        public DateTime? ConfirmTime { get; set; }
        public DateTime? ExpectedDeliverTime { get; set; }
        public DateTime? PredictedCookingCompleteTime { get; set; }
        public DateTime? ActualDeliverTime { get; set; }
        public DateTime? BillPrintTime { get; set; }
    }

    public class OrderItem : IOrderProductItem
    {
        public Product Product { get; set; }
        public ProductSize Size { get; set; }
        public decimal Amount { get; set; }
        public decimal ResultSum { get; set; }
        public bool Deleted { get; set; }
        public List<ModifierItem> AssignedModifiers { get; set; } = new List<ModifierItem>();
        public OrderItemStatus Status { get; set; }
        public DateTime? PrintTime { get; set; }
        public DateTime? ServeTime { get; set; }
    }

    public class ModifierItem
    {
        public Product Product { get; set; }
        public decimal Amount { get; set; }
        public decimal ResultSum { get; set; }
    }

    public class Product
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class ProductSize
    {
        public Guid Id { get; set; }
    }

    public class OrderType
    {
        public Guid Id { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class Client : IClientSearchResult
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public List<Phone> Phones { get; set; } = new List<Phone>();
        public List<Address> Addresses { get; set; } = new List<Address>();
    }

    public class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public class Address
    {
        public Street Street { get; set; }
        public string House { get; set; }
        public string Flat { get; set; }
    }

    public class Street
    {
        public string Name { get; set; }
        public City City { get; set; }
    }

    public class City
    {
        public string Name { get; set; }
    }

    public class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class PaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class PaymentItem
    {
        public decimal Sum { get; set; }
        public PaymentType PaymentType { get; set; }
        public PaymentItemAdditionalData AdditionalData { get; set; }
        public bool IsPreliminary { get; set; }
    }

    public class Restaurant
    {
        public Guid DepartmentId { get; set; }
    }

    public class TerminalsGroup
    {
        public Guid Id { get; set; }
    }

    public class Credentials : ICredentials
    {
    }

    /// <summary>
    /// The cashier has this order open for editing.
    /// </summary>
    public class OrderEditScreen : IOrderEditScreen
    {
        public IOrder Order { get; set; }
    }
}
