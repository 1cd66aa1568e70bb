// The host's part of a run here, and no more: loads the in-memory front (the front's stand-in),
// creates the plug-in as the front does once the plug-in's licence check is passed, and takes the
// cashier's commands on stdin.
using System;
using System.IO;
using LormeDor.Front.Plugins.FoodServiceConnector;
using Resto.Front.Api.InMemory;

var front = InMemoryFront.Load(args[0], Path.Combine(AppContext.BaseDirectory, "data"));
var plugin = new FoodServiceConnectorPlugin();
Console.WriteLine("Commands: session | close <number> | show | quit");
string line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
    var command = line.Split(' ');
    if (command[0] == "session")
        front.CafeSessionOpening.OnNext((null, null));
    else if (command[0] == "close" && command.Length == 2)
        front.CloseOrder(int.Parse(command[1]));
    else if (command[0] == "show")
        foreach (var order in front.AllOrders)
        {
            var delivery = order as DeliveryOrder;
            Console.WriteLine($"#{order.Number} {order.Status} {delivery?.DeliveryStatus} courier: {delivery?.Courier?.Name} comment: {delivery?.Comment}");
            foreach (var item in order.Items)
                Console.WriteLine($"  {item.Product.Name} x{item.Amount}: {item.Status}");
            foreach (var payment in order.Payments)
                Console.WriteLine($"  payment {payment.Sum} {payment.PaymentType.Name}{(payment.IsPreliminary ? " (preliminary)" : "")}");
        }
}
plugin.Dispose();
