/*
 * Holds a product id and an integer expiration time, which Json.NET serializes under the lowercase
 * JSON names id and expirationTime.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
  public class ExpirationTimeProduct
  {
    public ExpirationTimeProduct(Guid id, int expirationTime)
    {
      Id = id;
      ExpirationTime = expirationTime;
    }

    [JsonProperty("id")] 
    public Guid Id { get; set; }
    
    [JsonProperty("expirationTime")] 
    public int ExpirationTime { get; set; }
  }
}
