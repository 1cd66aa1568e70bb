/*
 * Internal contract that sets a delivery's status with an optional courier and lists active
 * deliveries; the status update returns a string.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods
{
    using System;

    using AustinHarris.JsonRpc;

    using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
    using Newtonsoft.Json;


    internal interface IDeliveryService
    {
        string UpdateDeliveryStatus(Guid orderId, Guid? courierId, EDeliveryStatus deliveryStatus);

        DeliveriesResponse GetActiveDeliveries();
    }
}
