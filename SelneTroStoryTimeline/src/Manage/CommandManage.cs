/*
 * Feeds timeline edits and playback seeks to the player from one background task. Callers enqueue
 * CommandModel objects with AddCommand, which builds their JSON first, and request seeks with
 * AddSeek, UpdateSeek or RefreshSeek. About every 50 ms the worker's Execute runs at most one
 * pending seek, then takes the oldest queued command and either sends its JSON to the client or
 * performs a seek to 0. The queue list is shared under a ReaderWriterLockSlim taken with timeouts.
 * When a pass empties the queue and a seek update is flagged, the worker seeks again to the last
 * position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Interfaces;

namespace SelneTro.StoryTimeline.Manage
{
	internal sealed class CommandManage : IDisposable
	{
		//The Final Command Queue
		private List<CommandModel> actionQueue;
		/// <summary>
		/// Only the most recent seek matters: AddSeek clears the stack before pushing, and Execute
		/// pops it.
		/// </summary>
		private ConcurrentStack<int> seekStack;
		/// <summary>
		/// Receives the JSON of each dequeued non-seek command through SendCommand.
		/// </summary>
		private ISelneTroClient makerClient;
		private IPlay play;

		private CancellationTokenSource tokenSource;

		//read and write lock
		private ReaderWriterLockSlim rwLock;

		//execute timeline command sleep
		private int writerSleep = 500;
		private int readerSleep = 100;

		/// <summary>
		/// The seek most recently popped or set by UpdateSeek; the worker seeks here again once the
		/// queue drains while lastSeekUpdate is set.
		/// </summary>
		private int lastSeekPosition;

		/// <summary>
		/// Set by AddSeek and RefreshSeek; cleared after a seek model runs or after the drain
		/// re-seek.
		/// </summary>
		private bool lastSeekUpdate;

		public CommandManage(ISelneTroClient clientProxy, IPlay play)
		{
			this.makerClient = clientProxy;
			this.play = play;
			this.actionQueue = new List<CommandModel>();
			this.seekStack = new ConcurrentStack<int>();
			rwLock = new ReaderWriterLockSlim();
			// The worker starts at construction, so commands added right after it are picked up.
			Start();
		}

		private void Start()
		{
			this.tokenSource = new CancellationTokenSource();
			Task.Factory.StartNew(() =>
			{
				try
				{
					while (tokenSource != null && !tokenSource.IsCancellationRequested)
					{
						// The token is read once per pass; after Dispose nulls tokenSource, the
						// loop condition ends the loop on its next check.
						var token = tokenSource.Token;
						try
						{
							// Exceptions from a pass are logged, so one failing command does not
							// stop the loop.
							Execute();
						}
						catch (Exception execpetion)
						{
							SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, "run command queue exception : " + execpetion.Message);
						}

						if (!token.IsCancellationRequested)
						{
							try
							{
								// Cancellation makes this wait throw; the exception is swallowed
								// and the loop condition then exits.
								Task.Delay(50, token).Wait(token);
							}
							catch (Exception)
							{

							}
						}

					}
				}
				catch (Exception execpetion)
				{
					SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, execpetion.StackTrace, execpetion);
				}

			});
		}

		private bool Execute()
		{
			#region progress seek

			int seekPositon = -1;

			// A pending seek runs before any queued command in the same pass.
			if (tokenSource != null && !tokenSource.IsCancellationRequested && seekStack.TryPop(out seekPositon))
			{
				lastSeekPosition = seekPositon;
				// Popping removes only the seek taken here, so a seek that arrives meanwhile runs
				// on the next pass; only one seek runs per pass.
				SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, string.Format("start seek {0}", seekPositon));

				var isStatus = play.Seek(seekPositon, MovieCommand.Seek);

				SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG,
				 string.Format("seek {0} {1}", seekPositon, isStatus ? "success" : "fail"));

				if (!isStatus)
				{
					SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "application interrupt,execute seek command fail. ");
				}
			}

			#endregion

			#region progress command queue

			int count = 0;
			CommandModel tCommand = null;
			if (tokenSource != null && !tokenSource.IsCancellationRequested)
			{
				var lockStatus = LockReader(); //add readLock
				if (lockStatus)
				{
					try
					{
						// The oldest command is read under the read lock; if that lock times out,
						// this pass runs no command.
						tCommand = actionQueue.FirstOrDefault();
					}
					finally
					{
						ExitReader(lockStatus);
					}
				}
			}

			if (tCommand != null)
			{
				var status = LockWriter();
				try
				{
					actionQueue.Remove(tCommand);
					// Remaining count after removal; zero marks the pass that drains the queue.
					count = actionQueue.Count;
				}
				finally
				{
					ExitWriter(status);
				}

				// A seek model resets playback to 0 and clears lastSeekUpdate, so no drain re-seek
				// follows it.
				if (tCommand.IsSeek)
				{
					var seekStatus = play.Seek(0, MovieCommand.Seek);

					SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG,
						"clear track clip seek 0 " + (seekStatus ? "success" : "fail"));
					lastSeekUpdate = false;
				}
				else
				{
					var json = tCommand.JsonContent;
					SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, "get command queue json data : " + json);
					// With empty JSON nothing is sent and the callback is not invoked.
					if (!string.IsNullOrEmpty(json))
					{
						SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, "start execute command");
						SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, json);
						var runResult = makerClient.SendCommand(json);
						SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, "execute command " + (runResult ? "success" : "fail"));
						if (!runResult)
						{
							SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "application interrupt,execute json command fail. ");
						}

						if (tCommand.CallBlackAction != null)
						{
							// The callback runs asynchronously so the worker does not wait on it.
							tCommand.CallBlackAction.BeginInvoke(runResult, null, null);
						}
					}
				}

				SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG,
				 string.Format("---- execute {0} {1}", count, lastSeekUpdate));

				//force refresh seek for start
				if (count == 0 && lastSeekUpdate)
				{
					var isStatus = play.Seek(lastSeekPosition, MovieCommand.Seek);

					SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG,
										 string.Format("2 seek {0} {1}", lastSeekPosition, isStatus ? "success" : "fail"));
					if (!isStatus)
					{
						SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "application interrupt,execute second seek command fail. ");
					}
					lastSeekUpdate = false;
				}

			}

			#endregion

			return true;
		}

		/// <summary>
		/// A command that is already dequeued but still sending counts as complete.
		/// </summary>
		public bool GetCommandComplete()
		{
			bool complete = false;
			var lockStatus = LockReader(); //add readLock
			try
			{
				complete = actionQueue.Count == 0;
			}
			finally
			{
				ExitReader(lockStatus);
			}
			return complete;
		}

		#region read and write lock

		/// <summary>
		/// Waits up to writerSleep ms; a timeout or a thrown exception yields false, and ExitWriter
		/// then releases nothing.
		/// </summary>
		private bool LockWriter()
		{
			bool status = false;
			try
			{
				status = rwLock.TryEnterWriteLock(writerSleep);
			}
			catch (Exception)
			{
			}
			return status;
		}

		private void ExitWriter(bool isLock)
		{
			if (isLock)
			{
				try
				{
					rwLock.ExitWriteLock();
				}
				catch (Exception)
				{
				}
			}
		}

		private bool LockReader()
		{
			bool status = false;
			try
			{
				status = rwLock.TryEnterReadLock(readerSleep);
			}
			catch (Exception)
			{
			}
			return status;
		}

		private void ExitReader(bool isLock)
		{
			if (isLock)
			{
				try
				{
					rwLock.ExitReadLock();
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion

		/// <summary>
		/// add single command
		/// </summary>
		/// <param name="model"></param>
		public void AddCommand(CommandModel model)
		{
			// Null models and non-seek models with no actions are ignored.
			if (model == null)
			{
				return;
			}

			if (!model.IsSeek)
			{
				if (model.JsonContentList.Count == 0)
				{
					return;
				}
			}



			// Delete-all drops every pending command before this one is queued.
			if (model.IsDeleteAll)
			{
				var lockStatus = LockWriter();
				try
				{
					actionQueue.Clear();
				}
				finally
				{
					ExitWriter(lockStatus);
				}
			}

			if (model.IsTextUpdate)
			{
				var lockStatus = LockWriter();
				try
				{
					// Keeps only the newest pending text update, e.g. two edits queued before the
					// worker runs leave only the second.
					actionQueue.RemoveAll(t => t.IsTextUpdate);
				}
				finally
				{
					ExitWriter(lockStatus);
				}
			}


			if (model.IsVideoUpdate)
			{
				var lockStatus = LockWriter();
				try
				{
					actionQueue.RemoveAll(t => t.IsVideoUpdate);
				}
				finally
				{
					ExitWriter(lockStatus);
				}
			}


			if (!model.IsSeek)
			{
				SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, "start create command json object.");
				// JSON is built on the caller's thread, so the worker only sends it.
				model.CreateJson();
				SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG, "create command json object end.");
			}

			var lockStatu = LockWriter();
			try
			{
				// Appended at the end; the worker takes from the front.
				actionQueue.Add(model);
			}
			finally
			{
				ExitWriter(lockStatu);
			}

		}

		/// <summary>
		/// single seek.
		/// </summary>
		/// <param name="position"></param>
		public void AddSeek(int position)
		{
			SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG,
				string.Format("add seek {0} previous seek {1}", position, lastSeekPosition));

			// Clearing before pushing leaves only the newest seek pending.
			seekStack.Clear();
			seekStack.Push(position);
			lastSeekUpdate = true;
		}

		/// <summary>
		/// A position equal to lastSeekPosition is ignored.
		/// </summary>
		public void UpdateSeek(int position)
		{
			if (lastSeekPosition != position)
			{
				lastSeekPosition = position;
				AddSeek(position);
			}
		}

		/// <summary>
		/// The peeked position is only logged; the effect is setting lastSeekUpdate, so the next
		/// draining pass seeks to lastSeekPosition again.
		/// </summary>
		public void RefreshSeek()
		{
			var seekPosition = lastSeekPosition;
			var tpos = 0;

			if (seekStack.Count > 0 && seekStack.TryPeek(out tpos))
			{
				seekPosition = tpos;
			}

			SingletonBase<SolreVioLoger>.Instance.Log(LogType.DEBUG,
				string.Format("force updating seek {0}", seekPosition));

			lastSeekUpdate = true;
		}

		/// <summary>
		/// Clears pending commands, then cancels and nulls the token source so the worker loop
		/// ends.
		/// </summary>
		public void Dispose()
		{
			var lockStatus = LockWriter();
			try
			{
				actionQueue.Clear();
			}
			finally
			{
				ExitWriter(lockStatus);
			}
			tokenSource.Cancel();
			tokenSource = null;
		}
	}
}
