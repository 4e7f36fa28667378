/*
 * Keeps a bounded undo/redo history of command objects in two stacks. Push records a newly
 * executed command and drops any redo history. Undo reverses the top command and moves it from the
 * undo stack to the redo stack, and Redo runs it again and moves it back. The undo depth defaults
 * to 5 and can be replaced from the application configuration when the instance is built.
 */
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.UndoRedo
{
    /// <summary>
    /// 撤销重做模型类
    /// </summary>
    internal class URControl : IURControl, IDisposable
    {
        Stack<IExecuteCommand> undoStack;
        Stack<IExecuteCommand> redoStack;
        /// <summary>
        /// Maximum number of commands kept on the undo stack. It is taken from the "UnReNum" app
        /// setting when that key exists and is non-empty, and int.Parse throws if the value is not
        /// an integer.
        /// </summary>
        int UnRedoNum = 5;
        public URControl()
        {
            undoStack = new Stack<IExecuteCommand>();
            redoStack = new Stack<IExecuteCommand>();
            var config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            var key = "UnReNum";
            if (config.AppSettings.Settings.AllKeys.Contains(key))
            {
                var value = config.AppSettings.Settings[key].Value;
                if (!string.IsNullOrEmpty(value))
                {
                    UnRedoNum = int.Parse(value);
                }
            }
        }

        /// <summary>
        /// 新增执行
        /// </summary>
        /// <param name="command"></param>
        public void Push(IExecuteCommand command)
        {
            // A new command makes every previously undone step invalid, so the redo history is
            // discarded.
            if (redoStack.Count > 0)
            {
                redoStack.Clear();
            }
            if (undoStack.Count >= UnRedoNum)
            {
                // ToArray lists the stack top first, so index 0 is the newest command; re-pushing
                // indices UnRedoNum-2 down to 0 keeps the newest UnRedoNum-1 commands in their
                // original order. Example with limit 5 and A..E (E newest): the array is
                // [E,D,C,B,A], B, C, D and E are pushed back, then the new F gives B..F.
                var undoList = undoStack.ToArray();
                undoStack.Clear();
                for (int i = UnRedoNum - 2; i >= 0; i--)
                {
                    undoStack.Push(undoList[i]);
                }
            }
            undoStack.Push(command);
        }

        public bool CanUndo()
        {
            return undoStack.Count > 0;
        }

        public bool CanRedo()
        {
            return redoStack.Count > 0;
        }

        /// <summary>
        /// 撤销一步执行
        /// </summary>
        public void Undo()
        {
            if (undoStack.Count > 0)
            {
                var command = undoStack.Pop();
                // A null entry is popped and thrown away without being moved to the redo stack.
                if (command != null)
                {
                    command.UnExecute();
                    redoStack.Push(command);
                }
            }
        }

        /// <summary>
        /// 重做一步执行
        /// </summary>
        public void Redo()
        {
            if (redoStack.Count > 0)
            {
                var command = redoStack.Pop();
                if (command != null)
                {
                    command.Execute();
                    undoStack.Push(command);
                }
            }
        }

        public void Dispose()
        {
            if (undoStack.Count > 0)
            {
                undoStack.Clear();
            }

            if (redoStack.Count > 0)
            {
                redoStack.Clear();
            }
        }
    }
}
