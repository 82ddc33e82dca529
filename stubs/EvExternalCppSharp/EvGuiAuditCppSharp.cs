// Stand-in for the native audit library (EvExternalCppSharp.EvGuiAuditCppSharp and
// EvMessageContainerCppSharp, outside code): an audit entry is an operation, its user and its
// message parameters; written entries are kept in this process.
using System.Collections.Generic;

namespace EvExternalCppSharp
{
    public class EvMessageContainerCppSharp
    {
        public int MessageId { get; private set; }
        public List<string> Params { get; } = new List<string>();

        public void SetMessageID(int messageId, bool isLocalized)
        {
            MessageId = messageId;
        }

        public void push(string value)
        {
            Params.Add(value);
        }
    }

    public class EvGuiAuditCppSharp
    {
        /// <summary>The audit entries written: operation, user and message.</summary>
        public static List<(int operation, int userId, EvMessageContainerCppSharp message)> Written { get; } = new List<(int, int, EvMessageContainerCppSharp)>();

        private int operation;
        private int userId;
        private EvMessageContainerCppSharp message;

        public void setGUIAuditOperation(int operation, int userId)
        {
            this.operation = operation;
            this.userId = userId;
        }

        public void addGUIAuditParam(EvMessageContainerCppSharp message)
        {
            this.message = message;
        }

        public void guiAudit()
        {
            lock (Written)
            {
                Written.Add((operation, userId, message));
            }
        }
    }
}
