namespace MovieMaker.Models.Interfaces
{
    /// <summary>
    /// A model that is sent to a rendering service as JSON.
    /// </summary>
    public interface IJsonObject
    {
    }
}
