using System.Text.Json.Serialization;

namespace MovieMaker.Models
{
    /// <summary>
    /// Commands that the rendering services understand; each is sent by its name.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum MovieCommand
    {
        Command_LogOut,
        Command_StartMovieMakerLogService,
        Command_CheckDecodeHwaccelAbility,
        Property_BatchUpdateCommand
    }
}
