using MovieMaker.Models.Interfaces;
using System.Collections.Generic;

namespace MovieMaker.Models.JsonModels
{
    /// <summary>
    /// The message that a rendering service receives: its list of actions.
    /// </summary>
    public class JsonModelBase : IJsonObject
    {
        public List<IAction> Action { get; } = new List<IAction>();
    }
}
