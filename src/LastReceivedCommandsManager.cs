/*
 * Remembers recently received command ids for a fixed time window so that a repeated command can
 * be detected. Each AddCommandIfNotFound call first prunes entries older than the window, then
 * checks and adds under one lock. RemoveCommand lets a caller forget an id early.
 */
using System;
using System.Collections.Generic;

namespace AlphaControlAgent
{
	class LastReceivedCommandsManager
	{
		private class ReceivedCommand
		{
			public string CommandId { get; set; }

			public DateTime ReceivedAt { get; set; }
		}

		private static readonly LogHelper _logger = new LogHelper();

		private readonly TimeSpan oldestAgeOfACommand;

		private readonly List<ReceivedCommand> commands = new List<ReceivedCommand>();

		public LastReceivedCommandsManager(TimeSpan _oldestAgeOfACommand)
		{
			this.oldestAgeOfACommand = _oldestAgeOfACommand;
		}

		private void RemoveOldCommands()
		{
			try
			{
				// The cutoff is now minus the window; an entry exactly at the cutoff survives
				// because the comparison is strict.
				DateTime dateOfOldestCommand = DateTime.UtcNow.Subtract(oldestAgeOfACommand);
				lock (commands)
				{
					commands.RemoveAll(c => c.ReceivedAt < dateOfOldestCommand);
				}
			}
			catch (Exception e)
			{
				_logger.ErrorException("RemoveOldCommands()", e);
			}
		}

		public void RemoveCommand(string commandId)
		{
			try
			{
				if (String.IsNullOrEmpty(commandId)) return;
				lock (commands)
				{
					commands.RemoveAll(c => c.CommandId == commandId);
				}
			}
			catch (Exception e)
			{
				_logger.ErrorException("LastReceivedCommandsManager.RemoveCommand()", e);
			}
		}

		/// <summary>
		/// Returns true when the id was new and is now stored, and false when it is already held.
		/// With a five-minute window, an id added at 10:00 and seen again at 10:03 returns false;
		/// at 10:06 it has been pruned and is added again. An empty id throws inside the try, which
		/// sets error and returns false.
		/// </summary>
		public bool AddCommandIfNotFound(string commandId, out bool error)
		{
			error = false;
			bool res = false;
			try
			{
				RemoveOldCommands();
				lock (commands)
				{
					if (String.IsNullOrEmpty(commandId)) throw new Exception("Empty command id");

					bool exists = commands.Exists(c => c.CommandId == commandId);

					if (exists)
					{
						return false;
					}
					var newCommand = new ReceivedCommand
					{
						CommandId = commandId,
						ReceivedAt = DateTime.UtcNow
					};

					commands.Add(newCommand);

					res = true;
				}
				return true;
			}
			catch (Exception e)
			{
				_logger.ErrorException("LastReceivedCommandsManager.AddCommandIfNotFound()", e);
				error = true;
				return res;
			}
		}

	}
}
