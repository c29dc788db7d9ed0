using System;
using System.Collections.Generic;
using System.Windows;

namespace AiVoiceWriter
{
    /// <summary>
    /// Yes/No boxes during which work can be put aside: a task stored while a box is open runs
    /// once the box has closed.
    /// </summary>
    internal static class MessageBoxWithTaskStore
    {
        /// <summary>
        /// True means Yes.
        /// </summary>
        public static bool ShowWithYesNo(Window owner, string message, string title)
        {
            MessageBoxHelper.MessageBoxOpened();
            MessageBoxResult result;
            try
            {
                result = MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            finally
            {
                MessageBoxHelper.MessageBoxClosed();
            }
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// False when no such box is open: the caller then runs the task itself.
        /// </summary>
        public static bool TryStoreTaskDuringMessageBox(Action task)
        {
            return MessageBoxHelper.TryStoreTask(task);
        }
    }

    /// <summary>
    /// Counts the open boxes of MessageBoxWithTaskStore and keeps the tasks stored meanwhile.
    /// Used on the UI thread only.
    /// </summary>
    internal static class MessageBoxHelper
    {
        private static int openBoxes;
        private static readonly List<Action> storedTasks = new List<Action>();

        internal static void MessageBoxOpened()
        {
            openBoxes++;
        }

        internal static void MessageBoxClosed()
        {
            openBoxes--;
            NotifyMessageBoxIsClosed(out _);
        }

        internal static bool TryStoreTask(Action task)
        {
            if (openBoxes == 0)
                return false;
            storedTasks.Add(task);
            return true;
        }

        /// <summary>
        /// Once no box is open, runs the stored tasks; ranTasks is how many ran. With nothing
        /// stored, or a box still open, it does nothing.
        /// </summary>
        public static void NotifyMessageBoxIsClosed(out int ranTasks)
        {
            ranTasks = 0;
            if (openBoxes > 0)
                return;
            Action[] tasks = storedTasks.ToArray();
            storedTasks.Clear();
            foreach (Action task in tasks)
            {
                task();
                ranTasks++;
            }
        }
    }
}
