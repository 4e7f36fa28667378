/*
 * Contract for an undo/redo history of IExecuteCommand objects that can be disposed.
 */
using System;

namespace SelneTro.StoryTimeline.UndoRedo
{
	/// <summary>
	/// 撤销重做接口
	/// </summary>
	interface IURControl : IDisposable
	{
		void Push(IExecuteCommand command);
		bool CanUndo();
		bool CanRedo();
		void Undo();
		void Redo();
	}
}
