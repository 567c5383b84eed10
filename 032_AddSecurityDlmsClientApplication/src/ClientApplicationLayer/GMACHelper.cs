using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	internal static class GMACHelper
	{
		/// <summary>
		/// Расчет authentication data action response для метода A-ASSOCIATION-LN.reply_to_HLS_authentication
		/// </summary>
		/// <returns>Возвращает IEnumerable<byte>: securityControl, SC, IC, GMAC(F(challenge)); </returns>
		public static IEnumerable<byte> CalculateFunctionOfChallenge(byte securityControl, IEnumerable<byte> key, uint frameCounter, IEnumerable<byte> authenticationKey, byte[] challenge, IEnumerable<byte> systemTitle)
		{
			if (challenge == null)
				throw new ArgumentNullException(nameof(challenge));
			var plainText = new List<byte>() { securityControl };// SC
			plainText.AddRange(authenticationKey);// AK
			plainText.AddRange(challenge);// challenge
			var buf = new byte[0];

			IEnumerable<byte> cipherText;
			// The IV is the 8-byte system title plus the frame counter. A title of any other
			// length throws ArgumentException.
			GCMWrapper.Encrypt(buf, key, plainText, InitializationVector.ToArray(systemTitle, frameCounter), out cipherText);

			// The result is SC (1 byte), then IC (4 bytes), then F.
			var ret = new List<byte>() { securityControl }; // SC
			// IC is big-endian. Reverse assumes a little-endian host; for example, counter 1
			// becomes 00 00 00 01.
			ret.AddRange(BitConverter.GetBytes(frameCounter).Reverse());// IC
			ret.AddRange(cipherText);// F
			return ret;
		}
	}
}
