/*
 * Lets byte arrays act as dictionary or set keys by content. Equals compares length and then each
 * byte, treating two nulls as equal. GetHashCode folds the bytes with a 17/31 multiply-add.
 */
using System.Collections.Generic;

namespace FuelConfigurator
{
	public class ByteArrayComparer : IEqualityComparer<byte[]>
	{
		public int GetHashCode(byte[] obj)
		{
			if (obj == null)
			{
				return 0;
			}

			unchecked
			{
				int hash = 17;
				foreach (byte b in obj)
				{
					// Overflow wraps under unchecked, and {1} gives 17 * 31 + 1 = 528.
					hash = hash * 31 + b;
				}
				return hash;
			}
		}

		public bool Equals(byte[] x, byte[] y)
		{
			if (x == null)
			{
				return y == null;
			}
			else if (y == null)
			{
				return false;
			}
			else if (x.Length != y.Length)
			{
				return false;
			}

			for (int by = 0; by < x.Length; by++)
			{
				if (x[by] != y[by])
				{
					return false;
				}
			}
			return true;
		}
	}
}
