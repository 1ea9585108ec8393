/*
 * Merges command models and turns a model into the JSON string sent to the render server. ToJson
 * chooses between a single batch-update action holding every action's content and the plain list
 * of actions, then hands either to the private builder that fills a JsonModelBase.
 */
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using System.Collections.Generic;

namespace MovieMaker.Communication
{
    public static class CommandModelExtension
    {
        /// <summary>
        /// Adds the other model's actions only if it has any and sendToCpp is true or null; false
        /// leaves currentModel unchanged. Returns the same instance for chaining, and JsonCommand
        /// is not refreshed here.
        /// </summary>
        public static CommandModel Combine(this CommandModel currentModel,CommandModel addCommandModel, bool? sendToCpp = true )
        {
            if (null != addCommandModel && null != addCommandModel.JsonContentList && addCommandModel.JsonContentList.Count > 0)
            {
                if ((sendToCpp.HasValue && sendToCpp.Value) || !sendToCpp.HasValue)
                {
                    currentModel.Add(addCommandModel.JsonContentList);
                }
            }

            return currentModel;
        }

        /// <summary>
        /// A null list gives an empty string. A null Content becomes an empty object, so every
        /// serialized action carries a content value.
        /// </summary>
        private static string BuildMultActionCommand(List<IAction> cmd_Content)
        {
            if (cmd_Content == null)
            {
                return string.Empty;
            }
            else
            {
                JsonModelBase commandModel = new JsonModelBase();
                foreach (var action in cmd_Content)
                {
                    var content = action.Content;
                    if (content == null)
                    {
                        content = new object();
                    }
                    JsonActionBase jsonAction = new JsonActionBase(action.Command, content);
                    commandModel.Action.Add(jsonAction);
                }
                return commandModel.ToJSON();
            }
        }

        public static string ToJson(this CommandModel in_stCmd)
        {
            string updateJsonCmd = string.Empty;
            // Batching applies only when both control flags are off and IsBatchUpdate is on.
            // Example: actions A(c1) and B(c2) become one Property_BatchUpdateCommand action whose
            // content is [c1, c2]; the commands of A and B are not kept, a null c1 stays null
            // inside the list, and zero actions give an empty list.
            if (!in_stCmd.IsTimeControl && !in_stCmd.IsPlayControl && in_stCmd.IsBatchUpdate)//批次刷新
            {
                List<object> sendContents = new List<object>();
                for (int i = 0; i < in_stCmd.JsonContentList.Count; i++)
                {
                    sendContents.Add(in_stCmd.JsonContentList[i].Content);
                }
                JsonActionBase jsonAction = new JsonActionBase(MovieCommand.Property_BatchUpdateCommand);
                jsonAction.Content = sendContents;
                updateJsonCmd = BuildMultActionCommand(new List<IAction>() { jsonAction });
            }
            else
            {
                updateJsonCmd = BuildMultActionCommand(in_stCmd.JsonContentList);
            }
            return updateJsonCmd;
        }
    }
}
