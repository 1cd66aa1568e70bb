/*
 * Service contract with one call that returns the client list response.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods
{
    using AustinHarris.JsonRpc;

    using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;

    using Newtonsoft.Json;


    public interface IClientService
    {
        GetClientResponseDto GetClients();
    }
}
