namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>This class contains static helper method to manipulate one dimensional
    /// array and memory.</summary>
    public static class ArrayUtility
    {
        /// <summary>
        /// Compares the contents of two arrays using a bitwise comparison on a per-element basis.
        /// </summary>
        /// <param name="array1">Source bytes.</param>
        /// <param name="offset1">Zero-based index to begin comparing in the source bytes.</param>
        /// <param name="array2">Destination bytes.</param>
        /// <param name="offset2">Zero-based index to begin comparing in the destination bytes.</param>
        /// <param name="length">Maximum length to compare.</param>
        /// <returns>Indicates whether the contents of these two arrays are equal.</returns>
        public static bool Equals(byte[] array1, int offset1, byte[] array2, int offset2, int length)
        {
            // Two null arrays compare equal, while a null array against a non-null one never does,
            // whatever the offsets or length.
            if (array1 == null)
                return (array2 == null);
            // A range that runs past either array's end yields false instead of an index
            // exception; for example, an offset of 3 with a length of 5 on a 6-byte array fails
            // because 3 + 5 > 6.
            if (array2 == null
                || offset1 + length > array1.Length
                || offset2 + length > array2.Length)
            {
                return false;
            }
            // A length of zero or less skips the loop, so any two non-null arrays with ranges in
            // bounds compare equal.
            while (length > 0)
            {
                if (array1[offset1] != array2[offset2])
                    return false;
                offset1++;
                offset2++;
                length--;
            }
            return true;
        }
    } // End ArrayUtility
} // End EvvaVik.ZalriNia.Framework
