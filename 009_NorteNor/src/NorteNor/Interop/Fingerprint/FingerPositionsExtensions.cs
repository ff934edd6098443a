/*
 * Splits a FingerPositions flag value into one single-bit value per set bit, lowest first; for
 * example, 0x5 gives 1 and 4.
 */
using System.Collections.Generic;

namespace NorteNor.Interop.Fingerprint
{
	class FingerPositionsExtensions
	{
		public static FingerPositions[] ToArray(FingerPositions fingerPositions)
		{
			ulong positions = (uint)fingerPositions;
			var fingers = new List<FingerPositions>();
			for (ulong i = 1; i <= 0x80000000; i <<= 1)
			{
				if ((positions & i) != 0)
				{
					fingers.Add((FingerPositions)(uint)i);
				}
			}
			return fingers.ToArray();
		}
	}
}
