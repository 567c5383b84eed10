/*
 * Serializable value for a named token task with an id, a time and a status. ToString writes the
 * status right after the time, with no separator.
 */
using System;

namespace Add.StsTokenManager
{
	[Serializable]
	public struct TokenTask
	{
		public int Id;

		public string Name;

		public DateTime Time;

		public TokenTaskStatus Status;

		public override string ToString()
		{
			return $"{Name} {Time}{Status}";
		}

		public TokenTask(int id, string name, DateTime time, TokenTaskStatus status)
		{
			this.Id = id;
			this.Name = name;
			this.Time = time;
			this.Status = status;
		}
	}
}
