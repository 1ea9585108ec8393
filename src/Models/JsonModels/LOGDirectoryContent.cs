namespace MovieMaker.Models.JsonModels
{
    /// <summary>
    /// The folder in which a rendering service writes its log.
    /// </summary>
    public class LOGDirectoryContent
    {
        public string LogPath { get; set; }
    }
}
