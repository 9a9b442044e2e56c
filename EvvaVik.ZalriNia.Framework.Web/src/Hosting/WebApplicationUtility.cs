/*
 * Finds a byte pattern inside a slice of a buffer, scanning forward for the first match or
 * backward for the last. Either way it returns the absolute buffer index of the match, or -1.
 */
namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	internal static class WebApplicationUtility
	{
		internal static int FindBytesAtFirst(byte[] buffer, int offset, int length, byte[] search)
		{
			byte first = search[0];
			int searchLength = search.Length;

			// The end bound keeps the whole pattern inside the slice: for offset 0, length 10 and
			// a 4-byte pattern, the scan tries start positions 0 through 6.
			for (int i = offset, end = offset + length - searchLength + 1; i < end; i++)
			{
				if (buffer[i] == first)
				{
					bool found = true;

					for (int j = 1; j < searchLength; j++)
					{
						if (buffer[i + j] != search[j])
						{
							found = false;
							break;
						}
					}

					if (found)
					{
						return i;
					}
				}
			}

			return -1;
		}

		internal static int FindBytesAtLast(byte[] buffer, int offset, int length, byte[] search)
		{
			byte first = search[0];
			int searchLength = search.Length;

			// Starting at the last position where the pattern fits makes the first hit the
			// rightmost match. A slice shorter than the pattern skips the loop and returns -1.
			for (int i = offset + length - searchLength; i >= offset; i--)
			{
				if (buffer[i] == first)
				{
					bool found = true;

					for (int j = 1; j < searchLength; j++)
					{
						if (buffer[i + j] != search[j])
						{
							found = false;
							break;
						}
					}

					if (found)
					{
						return i;
					}
				}
			}

			return -1;
		}
	}
}
