namespace MovieMaker.IPC
{
    /// <summary>
    /// How a rendering service is started: AppPath is its executable, and IsDeBug and RptFullPath
    /// are handed to it as arguments after its port.
    /// </summary>
    public class StartConfig
    {
        public string IsDeBug { get; set; }

        public string AppPath { get; set; }

        public string RptFullPath { get; set; }
    }
}
