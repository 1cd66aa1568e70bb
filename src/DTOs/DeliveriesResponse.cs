using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class DeliveriesResponse : IRequest
    {
        [JsonProperty("deliveries")]
        public List<DeliveryDto> Deliveries { get; set; }

        public DeliveriesResponse(List<IDeliveryOrder> deliveries)
        {
            Deliveries = deliveries.Select(delivery => new DeliveryDto(delivery)).ToList();
        }
    }
    public class DeliveryDto
    {
        [JsonProperty("id")]
        public Guid? Id { get; set; }

        [JsonProperty("deliveryId")]
        public Guid? DeliveryId { get; set; }

        [JsonProperty("depatrmentId")]
        public Guid? DepartmentId { get; set; }

        [JsonProperty("terminalGroupId")]
        public Guid? TerminalGroupId { get; set; }

        [JsonProperty("deliveryTime")]
        public DateTime? DeliveryTime { get; set; }

        [JsonProperty("cookingTime")]
        public DateTime? CookingTime { get; set; }

        [JsonProperty("deliveryAdress")]
        public string DeliveryAdress { get; set; }

        [JsonProperty("deliveryNumber")]
        public int? DeliveryNumber { get; set; }

        [JsonProperty("deliveryProducts")]
        public List<DeliveryProduct> DeliveryProducts { get; set; }

        [JsonProperty("deliveryComment")]
        public string DeliveryComment { get; set; }

        [JsonProperty("deliveryClient")]
        public DeliveryClient ClientDelivery { get; set; }

        [JsonProperty("deliveryStatus")]
        public int DeliveryStatus { get; set; }

        [JsonProperty("deliveryType")]
        public int DeliveryType { get; set; }

        [JsonProperty("clientData")]
        public ClientData Client { get; set; }

        [JsonProperty("courierId")]
        public Guid? CourierId { get; set; }

        [JsonProperty("deliveryTypeId")] public Guid? OrderTypeId { get; set; }

        public DeliveryDto(IDeliveryOrder delivery)
        {
            try
            {
                var status = (int)delivery.DeliveryStatus;

                if (SubHandler.LastStatusDictionary.ContainsKey(delivery.Id))
                {
                    SubHandler.LastStatusDictionary.Remove(delivery.Id);
                    SubHandler.LastStatusDictionary.Add(delivery.Id, (EDeliveryStatus)status);
                }
                else
                {
                    SubHandler.LastStatusDictionary.Add(delivery.Id, EDeliveryStatus.Await);
                }

                var deliveryOrder = delivery;

                if (deliveryOrder.Id == Guid.Empty)
                {
                    PluginContext.Log.Info("Order with null guid was denied");
                    return;
                }

                var products = new List<DeliveryProduct>();
                var orderTest = PluginContext.Operations.TryGetOrderById(deliveryOrder.Id);
                if (orderTest != null)
                    foreach (var dp in PluginContext.Operations.TryGetOrderById(deliveryOrder.Id).Items.OfType<
                                 IOrderProductItem>()
                                 .ToList().Where(i => !i.Deleted))
                    {
                        decimal modifiersPrice = 0;
                        List<Modifier> modifiers = new List<Modifier>();
                        foreach (var mod in dp.AssignedModifiers)
                        {
                            modifiers.Add(new Modifier()
                            {
                                Amount = mod.Amount,
                                ModifierId = mod.Product.Id.ToString()
                            });
                            modifiersPrice += mod.ResultSum;
                        }

                        products.Add(new DeliveryProduct()
                        {
                            Amount = dp.Amount,
                            ProductId = dp.Product.Id.ToString(),
                            SizeId = dp.Size?.Id.ToString(),
                            NeedCook = dp.Status != OrderItemStatus.Served,
                            Price = dp.ResultSum + modifiersPrice,
                            Modifiers = modifiers
                        });

                    }
                Id = deliveryOrder.Id;
                DepartmentId = PluginContext.Operations.GetHostRestaurant().DepartmentId;
                TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;
                DeliveryId = deliveryOrder.DeliveryId;
                DeliveryTime = deliveryOrder.ExpectedDeliverTime;

                CookingTime = deliveryOrder.PredictedCookingCompleteTime;

                DeliveryAdress =

                    (deliveryOrder.Address?.Street?.City?.Name ?? "") + "," + (deliveryOrder.Address?.Street?.Name ??
                                                                                "") + "," + (deliveryOrder.Address
                        ?.House ?? "") + "," + (deliveryOrder.Address?.Flat ?? "");

                DeliveryComment = deliveryOrder.Comment;

                DeliveryNumber = deliveryOrder.Number;

                DeliveryProducts = products;

                DeliveryStatus = status;

                CourierId = deliveryOrder.Courier?.Id;

                OrderTypeId = deliveryOrder.OrderType.Id;

                DeliveryType = deliveryOrder.OrderType.OrderServiceType ==
                               OrderServiceTypes.DeliveryByCourier
                    ? 1
                    : 2;

                ClientDelivery = new DeliveryClient
                {
                    Id = deliveryOrder.Client?.Id.ToString(),
                    Name = deliveryOrder.Client?.Name
                };

                Client = deliveryOrder.Client != null ? new ClientData(deliveryOrder.Client) : null;

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }
    }
}
