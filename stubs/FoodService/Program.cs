// Stand-in of the food-service platform: dotnet run -- <port> <counterparty file>, then on stdin
// "update <Delivery json>" queues an update and "rpc <request json>" sends a request to the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using FoodService;
using Newtonsoft.Json;

var contragents = JsonConvert.DeserializeObject<Dictionary<string, Guid?>>(File.ReadAllText(args[1]));
var platform = new FoodServicePlatform(int.Parse(args[0]), contragents);
platform.Start();
Console.WriteLine($"Food-service stand-in on 127.0.0.1:{args[0]}, plug-in path {FoodServicePlatform.PluginPath}");
string line;
while ((line = Console.ReadLine()) != null)
{
    var command = line.Split(' ', 2);
    if (command[0] == "update" && command.Length == 2)
        platform.QueueUpdate(command[1]);
    else if (command[0] == "rpc" && command.Length == 2)
        platform.SendRpc(command[1]);
    else
        Console.WriteLine("Commands: update <Delivery json> | rpc <request json>");
}
platform.Stop();
