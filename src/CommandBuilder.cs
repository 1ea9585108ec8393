/*
 * Helpers that wrap one or more actions into a CommandModel ready for queuing, or build a bare
 * JSON model. Models made here have batching turned off, so CommandModelExtension.ToJson
 * serializes their actions one by one instead of merging their contents.
 */
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using System.Collections.Generic;
using System.Text;

namespace MovieMaker.Communication
{
    /// <summary>
    /// 命令构造对象
    /// </summary>
    internal class CommandBuilder
    {
        /// <summary>
        /// Creates a model with exactly one action. A null content is passed on as is; the
        /// unbatched path of ToJson replaces it with an empty object when serializing.
        /// </summary>
        public static CommandModel BuildCommand(MovieCommand cmd, object content = null, bool in_isPlayControl = false)
        {
            CommandModel cmdModel = new CommandModel();
            cmdModel.IsPlayControl = in_isPlayControl;
            cmdModel.IsBatchUpdate = false;
            cmdModel.Add(cmd, content);
            return cmdModel;
        }

        /// <summary>
        /// A null list yields null rather than an empty model, so callers must check the result. An
        /// empty list yields a model that SendAsync answers at once with an empty string.
        /// </summary>
        public static CommandModel BuildMultActionCommand(List<IAction> cmd_Content,bool in_isPlayControl = false)
        {
            CommandModel cmdModel = new CommandModel();
            cmdModel.IsPlayControl = in_isPlayControl;
            cmdModel.IsBatchUpdate = false;
            if (cmd_Content == null)
            {
                return null;
            }
            cmdModel.Add(cmd_Content);
            return cmdModel;
        }

        /// <summary>
        /// Unlike BuildCommand, null content is replaced here by an empty object, and the result is
        /// the raw JSON model with no batching or control flags.
        /// </summary>
        public static IJsonObject BuildCore(MovieCommand cmd, object content = null)
        {
            if (content == null)
            {
                content = new object();
            }

            JsonModelBase commandModel = new JsonModelBase();
            JsonActionBase jsonAction = new JsonActionBase(cmd, content);
            commandModel.Action.Add(jsonAction);
            return commandModel;
        }

        private static string ToStringByEncoding(Encoding sourceEncoding, Encoding targetEncoding, string sourceString)
        {
            return sourceString;
        }
    }
}
