/*
 * A plain task record holding a type, its creator and five string parameters, queued into MSNProxy
 * through addTask.
 */
using System;

namespace CydaVan.v3.Enterprise
{
    public class Task
    {
        public enum TaskType
        {
            /// <summary>
            /// Numbering starts at 1, so an unset Type is 0 and matches no case in MSNProxy.doTask.
            /// </summary>
            TASK_REQUEST_CONVERSATION = 1,
            TASK_CHECK_MSG,
            TASK_SEND_MSG,
            TASK_INVOTE_CONTACT
        }
        public TaskType Type;
        public string Creator;
        public string Parameter1;
        public string Parameter2;
        public string Parameter3;
        public string Parameter4;
        public string Parameter5;
    }
}
