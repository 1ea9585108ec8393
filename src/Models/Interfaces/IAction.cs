namespace MovieMaker.Models.Interfaces
{
    /// <summary>
    /// One command for a rendering service with its content.
    /// </summary>
    public interface IAction
    {
        MovieCommand Command { get; }

        object Content { get; }
    }
}
