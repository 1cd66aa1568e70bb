// Stand-in of the front (the POS program that hosts the plug-in): a plain in-memory front loaded
// from a JSON file. Each operation does what its name says to that state and raises
// DeliveryOrderChanged (OrderChanged for other orders); messages and the log go to the console.
// It grants no licence and knows no licence key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class InMemoryFront
    {
        private string _dataDirectory;

        public Restaurant Restaurant { get; set; }
        public TerminalsGroup TerminalsGroup { get; set; }
        public List<User> Users { get; set; } = new List<User>();
        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();
        public List<OrderType> OrderTypes { get; set; } = new List<OrderType>();
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<DeliveryOrder> DeliveryOrders { get; set; } = new List<DeliveryOrder>();

        public Subject<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; } = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        public Subject<EntityChangedEventArgs<IOrder>> OrderChanged { get; } = new Subject<EntityChangedEventArgs<IOrder>>();
        public Subject<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening { get; } = new Subject<(IReceiptPrinter, IViewManager)>();
        public Subject<IScreen> ScreenChanged { get; } = new Subject<IScreen>();

        /// <summary>
        /// Loads a front from a JSON file (objects named by "$id" are referred to by "$ref") and
        /// makes it the plug-in's context, with its data folder.
        /// </summary>
        public static InMemoryFront Load(string frontFile, string dataDirectory)
        {
            var front = JsonConvert.DeserializeObject<InMemoryFront>(File.ReadAllText(frontFile));
            front._dataDirectory = Directory.CreateDirectory(dataDirectory).FullName;
            PluginContext.Operations = front;
            return front;
        }

        public IEnumerable<Order> AllOrders => Orders.Concat(DeliveryOrders);

        public string GetDataStorageDirectoryPath() => _dataDirectory;

        /// <summary>
        /// Any PIN, wrong or empty, gives credentials here, and the operations below never look at
        /// the credentials they are given. The front refuses a PIN it does not know and checks the
        /// user's rights with the credentials.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) => new Credentials();

        public Restaurant GetHostRestaurant() => Restaurant;

        public TerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public PaymentType TryGetPaymentTypeById(Guid id) => PaymentTypes.FirstOrDefault(p => p.Id == id);

        public IOrder TryGetOrderById(Guid id) => AllOrders.FirstOrDefault(o => o.Id == id);

        public IDeliveryOrder TryGetDeliveryOrderById(Guid id) => DeliveryOrders.FirstOrDefault(o => o.Id == id);

        public IDeliveryOrder GetDeliveryOrderById(Guid id) =>
            TryGetDeliveryOrderById(id) ?? throw new KeyNotFoundException($"Delivery order {id} not found");

        public IUser GetUserById(Guid id) =>
            Users.FirstOrDefault(u => u.Id == id) ?? throw new KeyNotFoundException($"User {id} not found");

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeClosed) =>
            DeliveryOrders.Where(d => includeClosed || d.Status < OrderStatus.Closed).ToList();

        public IReadOnlyList<IClientSearchResult> SearchClients(ICredentials credentials, string searchText) =>
            Clients.Where(c => searchText == "" || c.Name.Contains(searchText) || c.Phones.Any(p => p.Value.Contains(searchText))).ToList();

        public void ChangeDeliveryCourier(bool updateClient, IDeliveryOrder order, IUser courier, ICredentials credentials) =>
            Change<DeliveryOrder>(order, d => d.Courier = courier);

        public void ChangeDeliveryComment(string comment, IDeliveryOrder order, ICredentials credentials) =>
            Change<DeliveryOrder>(order, d => d.Comment = comment);

        public void ChangeDeliveryConfirmTime(DateTime? confirmTime, IDeliveryOrder order, ICredentials credentials) =>
            Change<DeliveryOrder>(order, d =>
            {
                d.ConfirmTime = confirmTime;
                if (confirmTime != null && d.DeliveryStatus == DeliveryStatus.Unconfirmed)
                    d.DeliveryStatus = DeliveryStatus.New;
            });

        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items) =>
            Change<Order>(order, o =>
            {
                foreach (OrderItem item in items)
                {
                    item.PrintTime = DateTime.Now;
                    if (item.Status == OrderItemStatus.Added)
                        item.Status = OrderItemStatus.PrintedNotCooking;
                }
            });

        public void PrintDeliveryBill(ICredentials credentials, IDeliveryOrder order)
        {
            if (order.Items.Any(i => i.PrintTime == null))
                throw new InvalidOperationException("Can't print the delivery bill: print items using PrintOrderItems before printing delivery bill");
            Change<DeliveryOrder>(order, d => d.BillPrintTime = DateTime.Now);
        }

        public void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items) =>
            Change<Order>(order, o =>
            {
                foreach (OrderItem item in items)
                    item.Status = OrderItemStatus.CookingStarted;
            });

        public void ServeOrderCookingItem(IOrderCookingItem item, IOrder order, ICredentials credentials) =>
            Change<Order>(order, o =>
            {
                ((OrderItem)item).ServeTime = DateTime.Now;
                ((OrderItem)item).Status = OrderItemStatus.Served;
            });

        public void UnserveOrderCookingItem(IOrderCookingItem item, IOrder order, ICredentials credentials) =>
            Change<Order>(order, o =>
            {
                ((OrderItem)item).ServeTime = null;
                ((OrderItem)item).Status = OrderItemStatus.CookingCompleted;
            });

        public void CancelBill(ICredentials credentials, IOrder order) =>
            Change<Order>(order, o =>
            {
                if (o.Status == OrderStatus.Bill)
                    o.Status = OrderStatus.New;
            });

        public void PrepareDeliveryForSending(ICredentials credentials, IDeliveryOrder order, bool printBill) =>
            Change<DeliveryOrder>(order, d =>
            {
                d.DeliveryStatus = DeliveryStatus.WaitingForSending;
                d.Status = OrderStatus.Bill;
            });

        public void SendDelivery(ICredentials credentials, IDeliveryOrder order) =>
            Change<DeliveryOrder>(order, d => d.DeliveryStatus = DeliveryStatus.Sent);

        public void AddPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, PaymentType paymentType, IOrder order, ICredentials credentials) =>
            Change<Order>(order, o => o.Payments.Add(new PaymentItem { Sum = sum, PaymentType = paymentType, AdditionalData = additionalData }));

        public void AddPreliminaryPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, PaymentType paymentType, IOrder order, ICredentials credentials) =>
            Change<Order>(order, o => o.Payments.Add(new PaymentItem { Sum = sum, PaymentType = paymentType, AdditionalData = additionalData, IsPreliminary = true }));

        /// <summary>
        /// The duration is ignored and the message only goes to the console, while the front shows
        /// it on screen for that long.
        /// </summary>
        public void AddErrorMessage(string message, string source, TimeSpan duration) => ShowMessage("error", message, source);

        public void AddWarningMessage(string message, string source, TimeSpan duration) => ShowMessage("warning", message, source);

        public void AddNotificationMessage(string message, string source, TimeSpan duration) => ShowMessage("notification", message, source);

        public EditSession CreateEditSession() => new EditSession(this);

        public void SubmitChanges(ICredentials credentials, EditSession session)
        {
            foreach (var change in session.Changes)
                change();
        }

        /// <summary>
        /// The cashier closes an order.
        /// </summary>
        public void CloseOrder(int number) =>
            Change<Order>(AllOrders.First(o => o.Number == number), o =>
            {
                o.Status = OrderStatus.Closed;
                if (o is DeliveryOrder d)
                    d.DeliveryStatus = DeliveryStatus.Closed;
            });

        internal void Change<T>(IOrder order, Action<T> change) where T : Order
        {
            change((T)order);
            if (order is IDeliveryOrder delivery)
                DeliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(delivery));
            else
                OrderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        private static void ShowMessage(string kind, string message, string source)
        {
            Console.WriteLine($"[{kind} message] {source}: {message}");
        }
    }

    /// <summary>
    /// Records changes; SubmitChanges applies them.
    /// </summary>
    public class EditSession
    {
        private readonly InMemoryFront _front;

        internal EditSession(InMemoryFront front)
        {
            _front = front;
        }

        internal List<Action> Changes { get; } = new List<Action>();

        public void ChangeDeliveryConfirmTime(DateTime? confirmTime, IDeliveryOrder order) =>
            Changes.Add(() => _front.ChangeDeliveryConfirmTime(confirmTime, order, null));

        public void ChangeDeliveryCourier(bool updateClient, IDeliveryOrder order, IUser courier) =>
            Changes.Add(() => _front.ChangeDeliveryCourier(updateClient, order, courier, null));

        public void SetDeliveryDelivered(IDeliveryOrder order) =>
            Changes.Add(() => _front.Change<DeliveryOrder>(order, d => d.DeliveryStatus = DeliveryStatus.Delivered));

        public void ChangeDeliveryActualDeliverTime(DateTime actualDeliverTime, IDeliveryOrder order) =>
            Changes.Add(() => _front.Change<DeliveryOrder>(order, d => d.ActualDeliverTime = actualDeliverTime));
    }

    public class ConsoleLog
    {
        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));

        public void Error(string message) => Write("ERROR", message);

        public void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

        private static void Write(string kind, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {kind} {message}");
        }
    }
}
