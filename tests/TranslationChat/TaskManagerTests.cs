/*
 * Checks the state machine that governs closing the chat window. TellingNextAction accepts or
 * refuses a move to a state, AskForClosingWindow reports the state a close request finds, and
 * GetMakeSureMessage gives that state's confirmation text. Backward moves need the force flag. The
 * page's TellClosed is taken while chatting and refused in the download states tried.
 */
using TranslationChat;
using Xunit;
using Res = WpsGoWifi.Properties.Resources;

namespace Tests.TranslationChat
{
    public class TaskManagerTests
    {
        /// <summary>
        /// Steps a new manager through the given states and fails at once if any step is refused,
        /// so each test starts from a known state.
        /// </summary>
        private static TaskManager At(params TaskState[] steps)
        {
            var tm = new TaskManager();
            foreach (var s in steps)
                Assert.True(tm.TellingNextAction(s));
            return tm;
        }

        [Fact]
        public void HostCloseFlowAsksThenOffersDownloadThenCloses()
        {
            var tm = At(TaskState.CreatingRoom, TaskState.Chating);
            Assert.Equal(TaskState.Chating, tm.AskForClosingWindow());
            // While chatting, a close request reports Chating, and the confirmation text is empty.
            Assert.Equal("", tm.GetMakeSureMessage());
            // Yes: the room is deleted and the download options are shown.
            Assert.True(tm.TellingNextAction(TaskState.AskingDownload));
            Assert.True(tm.TellingNextAction(TaskState.ChoosingDownloadOptions));
            Assert.Equal(TaskState.ChoosingDownloadOptions, tm.AskForClosingWindow());
            Assert.Equal(Res.CloseChatRoomDuringChooseMsg, tm.GetMakeSureMessage());
            // The page's startDownloading and chatDownload.
            Assert.True(tm.TellingNextAction(TaskState.DuringDownload));
            Assert.Equal(TaskState.DuringDownload, tm.AskForClosingWindow());
            Assert.Equal(Res.CloseChatRoomDuringDownloadMsg, tm.GetMakeSureMessage());
            Assert.True(tm.TellingNextAction(TaskState.ChoosingOutputPath));
            // Files written: Closing gets past OnClosing's checks.
            Assert.True(tm.TellingNextAction(TaskState.Closing));
            // Once in Closing, a close request reports Closing.
            Assert.Equal(TaskState.Closing, tm.AskForClosingWindow());
        }

        [Fact]
        public void PageCloseIsTakenWhileChattingOnly()
        {
            Assert.True(At(TaskState.Chating).TellingNextAction(TaskState.TellClosed));
            // After AskingDownload a TellClosed is refused, even though the step before was
            // Chating.
            Assert.False(At(TaskState.Chating, TaskState.AskingDownload).TellingNextAction(TaskState.TellClosed));
            Assert.False(At(TaskState.ChoosingDownloadOptions).TellingNextAction(TaskState.TellClosed));

            // A guest's page closes the room: the guest download flow, entered once.
            var guest = At(TaskState.Chating_notHost);
            Assert.Equal(TaskState.Chating_notHost, guest.AskForClosingWindow());
            Assert.True(guest.TellingNextAction(TaskState.TellClosed));
            // TellClosed from guest chatting moves to AskingDownload_notHost, and a second
            // TellClosed cannot enter it again.
            Assert.Equal(TaskState.AskingDownload_notHost, guest.AskForClosingWindow());
            Assert.False(guest.TellingNextAction(TaskState.TellClosed));
            Assert.True(guest.TellingNextAction(TaskState.ChoosingDownloadOptions));
        }

        [Fact]
        public void OnlyAForcedMoveGoesBack()
        {
            var tm = At(TaskState.ChoosingDownloadOptions, TaskState.ChoosingOutputPath);
            // Moving back to an earlier state is refused, while repeating the current state is
            // accepted.
            Assert.False(tm.TellingNextAction(TaskState.ChoosingDownloadOptions));
            Assert.True(tm.TellingNextAction(TaskState.ChoosingOutputPath));
            // No folder chosen: back to the options.
            Assert.True(tm.TellingNextAction(TaskState.ChoosingDownloadOptions, true));
            // The forced move back changes what a close request now reports.
            Assert.Equal(TaskState.ChoosingDownloadOptions, tm.AskForClosingWindow());
            // Before any room, or with the room check failed, a close goes straight through.
            Assert.Equal(TaskState.Closing, At(TaskState.CreatingRoom).AskForClosingWindow());
        }
    }
}
