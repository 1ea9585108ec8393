namespace MovieMaker.IPC.ITF
{
    /// <summary>
    /// Connection to one rendering service and the service process behind it.
    /// </summary>
    public interface IMovieMakerClient
    {
        bool IsClosed { get; }

        bool OpenNew(string ip, int port);

        string SendCommand(string command, short comdType);

        void Close(string command);

        void KillProcess();

        bool ExistServer();
    }
}
