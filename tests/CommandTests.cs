/*
 * Checks the JSON text that CommandModel produces for single, multi-action and batch commands, how
 * Combine merges two models, and the string-to-bool and string-to-int helpers.
 */
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using System.Collections.Generic;
using Xunit;

namespace MovieMaker.Communication.Tests
{
    public class CommandTests
    {
        [Fact]
        public void PlainCommandSendsEachActionWithItsContent()
        {
            using Services services = new Services();
            CommandModel logOut = services.Container.BuildCommand(MovieCommand.Command_LogOut);
            // With no content given, the expected JSON shows Content as an empty object.
            Assert.Equal("{\"Action\":[{\"Command\":\"Command_LogOut\",\"Content\":{}}]}", logOut.ToJson());

            CommandModel multi = services.Container.BuildMultActionCommand(new List<IAction>
            {
                new JsonActionBase(MovieCommand.Command_StartMovieMakerLogService, new LOGDirectoryContent { LogPath = "logs" }),
                new JsonActionBase(MovieCommand.Command_CheckDecodeHwaccelAbility)
            });
            Assert.Equal("{\"Action\":[{\"Command\":\"Command_StartMovieMakerLogService\",\"Content\":{\"LogPath\":\"logs\"}},"
                + "{\"Command\":\"Command_CheckDecodeHwaccelAbility\",\"Content\":{}}]}", multi.ToJson());
            // A null action list gives a null model, not an empty one.
            Assert.Null(services.Container.BuildMultActionCommand(null));
        }

        [Fact]
        public void BatchModelSendsAllContentsUnderOneBatchAction()
        {
            CommandModel batch = new CommandModel();
            batch.Add(MovieCommand.Command_LogOut, 1);
            batch.Add(MovieCommand.Command_CheckDecodeHwaccelAbility, "b");
            // Without IsTimeControl, every Add collapses into one Property_BatchUpdateCommand
            // whose Content is the array [1,"b"], whatever commands were passed.
            Assert.Equal("{\"Action\":[{\"Command\":\"Property_BatchUpdateCommand\",\"Content\":[1,\"b\"]}]}", batch.ToJson());

            // With IsTimeControl, each Add becomes its own action under its own command.
            batch.IsTimeControl = true;
            Assert.Equal("{\"Action\":[{\"Command\":\"Command_LogOut\",\"Content\":1},"
                + "{\"Command\":\"Command_CheckDecodeHwaccelAbility\",\"Content\":\"b\"}]}", batch.ToJson());
        }

        [Fact]
        public void CombineAppendsActionsOnlyWhenSentToCpp()
        {
            CommandModel model = new CommandModel();
            model.Add(MovieCommand.Command_LogOut, null);
            CommandModel other = new CommandModel();
            other.Add(MovieCommand.Command_CheckDecodeHwaccelAbility, null);

            // With false, Combine leaves the model at one entry; with null, other's action is
            // appended.
            Assert.Single(model.Combine(other, false).JsonContentList);
            Assert.Equal(2, model.Combine(other, null).JsonContentList.Count);
            // Shows Combine changed model itself, not just a returned copy.
            Assert.Equal(MovieCommand.Command_CheckDecodeHwaccelAbility, model.JsonContentList[1].Command);
        }

        [Fact]
        public void StringExtensionsGiveDefaultsForTextThatDoesNotParse()
        {
            Assert.True("True".ToBoolean());
            // Text other than a boolean literal gives false, and so does null.
            Assert.False("yes".ToBoolean());
            Assert.False(((string)null).ToBoolean());
            Assert.Equal(42, "42".ToInt());
            Assert.Equal(0, "4x".ToInt());
            // This value exceeds Int32, so the expected result is 0, not an overflow exception.
            Assert.Equal(0, "99999999999".ToInt());
        }
    }
}
