// Stand-in for the Anti-Cheat Toolkit's ObscuredInt (CodeStage.AntiCheat.ObscuredTypes), which
// can't be had here: an int kept XORed with a random key in memory, converted to and from int.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		private readonly int cryptoKey;
		private readonly int hiddenValue;

		private ObscuredInt(int value)
		{
			cryptoKey = Random.Shared.Next();
			hiddenValue = value ^ cryptoKey;
		}

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt(value);
		}

		public static implicit operator int(ObscuredInt value)
		{
			return value.hiddenValue ^ value.cryptoKey;
		}
	}
}
