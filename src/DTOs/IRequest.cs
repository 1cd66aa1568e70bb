namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    /// <summary>
    /// Тело запроса к серверу
    /// </summary>
    public interface IRequest
    {
    }
}
