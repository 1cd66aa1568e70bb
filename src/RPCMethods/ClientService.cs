/*
 * Exposes front operations to the service as JSON-RPC methods: listing all clients, showing a
 * popup message and setting a delivery comment. The two methods that need a user authenticate by
 * the same fixed PIN on every call.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods
{
    public class ClientService : JsonRpcService, IClientService
    {
        [JsonRpcMethod]
        public GetClientResponseDto GetClients()
        {
            try
            {
                var authUser = PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER");

                // Searches with an empty string, and each returned client is mapped into a DTO
                // below.
                var clients = PluginContext.Operations.SearchClients(authUser, "");

                var clientDtos = new List<Client>();

                foreach (var client in clients)
                {
                    // Only the first address is used, and city and street are null when the client
                    // has none; the phone is the one marked main, or null if none is.
                    clientDtos.Add(new Client()
                    {
                        Address = new Address()
                        {
                            City = client.Addresses.Count > 0 ? client.Addresses[0].Street?.City?.Name : null,
                            Street = client.Addresses.Count > 0 ? client.Addresses?[0].Street?.Name : null
                        },
                        Id = client.Id.ToString(),
                        Name = client.Name,
                        Phone = client.Phones?.FirstOrDefault(phone => phone.IsMain)?.Value
                    });
                }

                return new GetClientResponseDto() { Clients = clientDtos };
            }
            catch (Exception e)
            {
                // Any failure is logged in full at info level and rethrown to the caller as a
                // JSON-RPC error with code -32500, with the original exception attached.
                PluginContext.Log.Info($"{e}");
                throw new JsonRpcException(-32500, "GetClients Exception.", e);
            }

        }

        [JsonRpcMethod]
        public void SendMessage(bool isError, string message)
        {
            if (!isError)
            {
                // Both kinds of message stay on screen for 15 seconds and are tagged FoodService.
                PluginContext.Operations.AddNotificationMessage(message, @"FoodService", new TimeSpan(0,0,0,15));
                return;
            }
            PluginContext.Operations.AddErrorMessage(message, @"FoodService", new TimeSpan(0,0,0,15));
        }
        
        [JsonRpcMethod]
        public void AddCommentToOrder(Guid orderId, string comment)
        {
            var orderToAddComment = PluginContext.Operations.TryGetDeliveryOrderById(orderId);
            // Unknown or non-delivery order ids and null or empty comments are ignored without any
            // error.
            if (orderToAddComment != null && !string.IsNullOrEmpty(comment))
                PluginContext.Operations.ChangeDeliveryComment(comment, orderToAddComment, PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER"));
        }
        
    }
}
