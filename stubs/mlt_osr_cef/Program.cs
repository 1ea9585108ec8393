// Stand-in for the native rendering service mlt_osr_cef, which is not rebuilt here. It listens on
// 127.0.0.1 at the port given as its first argument, takes one connection at a time and answers
// each frame of MovieMakerClientImpl by the command of its first action:
// Command_StartMovieMakerLogService opens a log in the LogPath folder and answers "true" ("false"
// when it can't), Command_CheckDecodeHwaccelAbility answers "{}" (no hardware decoding),
// Command_LogOut makes it exit, and any other command is answered with the text received.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

int port = int.Parse(args[0]);
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
StreamWriter log = null;
while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    using NetworkStream stream = client.GetStream();
    BinaryReader reader = new BinaryReader(stream);
    BinaryWriter writer = new BinaryWriter(stream);
    try
    {
        while (true)
        {
            reader.ReadInt16();
            string text = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            log?.WriteLine(text);
            JsonElement action = JsonDocument.Parse(text).RootElement.GetProperty("Action")[0];
            string reply = text;
            switch (action.GetProperty("Command").GetString())
            {
                case "Command_LogOut":
                    log?.Dispose();
                    return;
                case "Command_CheckDecodeHwaccelAbility":
                    reply = "{}";
                    break;
                case "Command_StartMovieMakerLogService":
                    try
                    {
                        string logPath = action.GetProperty("Content").GetProperty("LogPath").GetString();
                        Directory.CreateDirectory(logPath);
                        log = new StreamWriter(Path.Combine(logPath, "mlt_osr_cef_" + port + ".log"), true) { AutoFlush = true };
                        reply = "true";
                    }
                    catch (Exception)
                    {
                        reply = "false";
                    }
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            writer.Write(bytes.Length);
            writer.Write(bytes);
            writer.Flush();
        }
    }
    catch (IOException)
    {
        // The client went away; wait for the next connection.
    }
}
