/*
 * One command with its content. Command is fixed by the constructor but Content can be replaced,
 * and the one-argument constructor leaves Content null.
 */
using MovieMaker.Models.Interfaces;

namespace MovieMaker.Models.JsonModels
{
    public class JsonActionBase : IAction
    {
        public JsonActionBase(MovieCommand in_command) : this(in_command, null)
        {
        }

        public JsonActionBase(MovieCommand in_command, object in_content)
        {
            Command = in_command;
            Content = in_content;
        }

        public MovieCommand Command { get; private set; }

        public object Content { get; set; }
    }
}
