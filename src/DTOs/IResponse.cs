namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    /// <summary>
    /// Тело ответа от сервера
    /// </summary>
    public interface IResponse
    {
    }
}
