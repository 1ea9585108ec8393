/*
 * Contract for talking to the render server processes by port: start, stop or kill them, send
 * serialized commands synchronously or through a per-port queue, hear when a port's queue drains,
 * and build command models.
 */
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model;
using System;
using System.Collections.Generic;

namespace MovieMaker.Communication.ITF
{
    public interface IPCContainer
    {
        HwaccelAbility DecodeAccelInfo { get; }
        void LoadHardwareInfo();

        bool IsCommandComplete(EPort in_ePort);

        bool ExistServer(EPort in_ePort);

        bool IsClosed(EPort in_ePort);

        bool Start(EPort in_ePort);

        void Stop(EPort in_ePort);

        void StopAll();

        void KillProcess(EPort in_ePort);

        /// <summary>
        /// In CPPContainer this returns the reply, or an empty string on timeout; a timeOut of zero
        /// or less means 60 seconds.
        /// </summary>
        string Send(EPort in_ePort, CommandModel model, int timeOut = 60*1000);

        /// <summary>
        /// Queues the command for the port; the callback, if given, receives the reply text.
        /// </summary>
        void SendAsync(EPort in_ePort, CommandModel in_stCmd, Action<string> in_funCallbak = null);

        /// <summary>
        /// 注册命令执行完成委托
        /// </summary>
        void RegisterCommandCompleted(Action<EPort> action);

        void RemoveCommandCompleted(Action<EPort> action);

        CommandModel BuildCommand(MovieCommand cmd, object content = null, bool in_isPlayControl = false);

        CommandModel BuildMultActionCommand(List<IAction> cmd_Content, bool in_isPlayControl = false);


        void CloseCppProcess();
    }
}
