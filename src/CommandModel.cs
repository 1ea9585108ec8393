/*
 * Holds the actions of one command to the render server, the flags that decide how they are
 * serialized and sent, and a cached JSON string. Actions are added first, then CreateJson turns
 * them into JsonCommand through CommandModelExtension.ToJson; MessageQueue reads that string, the
 * Id and RecodeCommand for logging, and IsPlayControl to choose the send type.
 */
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using System.Collections.Generic;

namespace MovieMaker.Communication
{
    public class CommandModel
    {
        /// <summary>
        /// Id
        /// </summary>
        private string _id;
        /// <summary>
        /// Created lazily on first read as a GUID in "N" format (32 hex digits, no dashes) and
        /// reused afterwards, so the enqueue and send log lines of one command share it.
        /// </summary>
        public string Id
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                {
                    _id = System.Guid.NewGuid().ToString("N");
                }
                return _id;
            }
        }

        /// <summary>
        /// 发送命令的json
        /// </summary>
        private List<IAction> jsonContentList;
        /// <summary>
        /// Created in the constructor and never replaced, so it is never null.
        /// </summary>
        public List<IAction> JsonContentList
        {
            get
            {
                return jsonContentList;
            }
        }

        /// <summary>
        /// 是否批次刷新
        /// </summary>
        private bool isBatchUpdate = true;

        /// <summary>
        /// Defaults to true through its field, so a model made with new CommandModel() is batched
        /// by ToJson unless a control flag is set; CommandBuilder always sets it to false.
        /// </summary>
        public bool IsBatchUpdate
        {
            get
            {
                return isBatchUpdate;
            }
            set
            {
                isBatchUpdate = value;
            }
        }

        /// <summary>
        /// 是否需要尽可能的接到执行优先级
        /// </summary>
        private bool isPlayControl;
        /// <summary>
        /// When true, ToJson skips batching and MessageQueue sends with type 2 instead of the
        /// default 1.
        /// </summary>
        public bool IsPlayControl
        {
            get
            {
                return isPlayControl;
            }
            set
            {
                isPlayControl = value;
            }
        }

        /// <summary>
        /// 是否需要实时刷新
        /// </summary>
        private bool isTimeControl;
        /// <summary>
        /// Only read by ToJson, where true disables batching just as IsPlayControl does.
        /// </summary>
        public bool IsTimeControl
        {
            get
            {
                return isTimeControl;
            }
            set
            {
                isTimeControl = value;
            }
        }

        /// <summary>
        /// When false, MessageQueue leaves out its enqueue and send log lines for this command.
        /// </summary>
        private bool m_bRecodeCommand = true;

        public bool RecodeCommand
        {
            get { return m_bRecodeCommand; }
            set { m_bRecodeCommand = value; }
        }

        

        public CommandModel()
        {
            this.jsonContentList = new List<IAction>();
        }

        public void Add(JsonActionBase jsonActionContenet)
        {
            this.jsonContentList.Add(jsonActionContenet);
        }

        /// <summary>
        /// AddRange throws ArgumentNullException on a null list; Combine checks the list before
        /// calling this.
        /// </summary>
        public void Add(List<IAction> jsonActionList)
        {
            this.jsonContentList.AddRange(jsonActionList);
        }

        public void Add(MovieCommand command, object content)
        {
            JsonActionBase jsonContent = new JsonActionBase(command, content);
            this.jsonContentList.Add(jsonContent);
        }

        /// <summary>
        /// 发送C++的json命令
        /// </summary>
        public string JsonCommand { get; private set; }

        /// <summary>
        /// JsonCommand is a snapshot: actions added afterwards are not in it until this runs again.
        /// SendAsync calls it at enqueue time.
        /// </summary>
        public void CreateJson()
        {
            JsonCommand = this.ToJson();
        }
    }
}
