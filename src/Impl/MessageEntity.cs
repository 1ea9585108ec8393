/*
 * Pairs a queued command with the callback to run with its reply; a null callback is simply
 * skipped by MessageQueue.
 */
using System;

namespace MovieMaker.Communication.Impl
{
    internal class MessageEntity
    {
        /// <summary>
        /// 命令
        /// </summary>
        private CommandModel m_stCmd;

        public CommandModel Cmd { get { return m_stCmd; } }

        /// <summary>
        /// 消息发送完成回调
        /// </summary>
        private Action<string> m_funCallbak;

        public Action<string> FunCallbak { get { return m_funCallbak; } }

        public MessageEntity(CommandModel in_stCmd, Action<string> in_funCallbak)
        {
            m_stCmd = in_stCmd;
            m_funCallbak = in_funCallbak;
        }
    }
}
