/*
 * Serializable value pairing a device id and a token string with its state and a timestamp.
 * ToString prints all four fields on one line.
 */
using System;

namespace Add.StsTokenManager
{
	[Serializable]
	public struct TokenInfo
	{
		public int DevId;
		public string Token;
		public TokenState State;
		public DateTime Time;

		public override string ToString()
		{
			return $"{this.DevId} - {this.Token} : {this.State}, {this.Time}";
		}

		public TokenInfo(
			int devId,
			string token,
			TokenState state,
			DateTime time)
		{
			this.DevId = devId;
			this.Token = token;
			this.State = state;
			this.Time = time;
		}
	}
}
