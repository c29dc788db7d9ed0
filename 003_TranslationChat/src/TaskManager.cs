/*
 * Tracks the chat window's progress as a TaskState that normally moves only forward in enum order,
 * plus an optional stored RoomInfo. AskForClosingWindow maps the current state to the outcome of a
 * close request. Chatting, choosing and downloading states keep their value, TellClosed becomes
 * AskingDownload_notHost, and anything else becomes Closing. GetMakeSureMessage gives confirmation
 * text for the choosing and downloading states, and an empty string otherwise.
 */
namespace TranslationChat
{
    internal class TaskManager
    {
        private TaskState state = TaskState.None;

        private RoomInfo roomInfo = null;
        public bool TellingNextAction(TaskState action, bool isForce = false)
        {
            // A move to a lower enum value is refused unless forced; moving to the same value is
            // accepted.
            if (action < state && !isForce)
                return false;

            state = action;
            return true;
        }

        public TaskState AskForClosingWindow()
        {
            switch (state)
            {
                case TaskState.Chating:
                    state = TaskState.Chating;
                    break;
                case TaskState.Chating_notHost:
                    state = TaskState.Chating_notHost;
                    break;
                // This is the only case that moves to a state other than itself or Closing.
                case TaskState.TellClosed:
                    state = TaskState.AskingDownload_notHost;
                    break;
                case TaskState.ChoosingDownloadOptions:
                    state = TaskState.ChoosingDownloadOptions;
                    break;
                case TaskState.DuringDownload:
                    state = TaskState.DuringDownload;
                    break;
                default:
                    state = TaskState.Closing;
                    break;
            }
            return state;
        }

        public void StoreRoomInfo(RoomInfo roomInfo)
        {
            this.roomInfo = roomInfo;
        }

        public bool GetRoomInfo(out RoomInfo roomInfo)
        {
            roomInfo = this.roomInfo;
            // Returns true only when a non-null RoomInfo has been stored; the out value is the
            // stored reference either way.
            return roomInfo != null;
        }

        public string GetMakeSureMessage()
        {
            string msg = string.Empty;
            switch (state)
            {
                case TaskState.ChoosingDownloadOptions:
                    msg = WpsGoWifi.Properties.Resources.CloseChatRoomDuringChooseMsg;
                    break;
                case TaskState.DuringDownload:
                    msg = WpsGoWifi.Properties.Resources.CloseChatRoomDuringDownloadMsg;
                    break;
                default:
                    break;
            }
            return msg;
        }
    }
}
