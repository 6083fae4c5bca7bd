/*
 * Builds Huffman code trees in the deflate style. treeNodes stores two shorts per node: frequency
 * or code at 2n, and parent link, later bit length, at 2n+1. BuildTree loads the used symbols into
 * the heap held in InflateState and merges the two least frequent nodes until a single root
 * remains. ComputeBitLengths then turns the parent links into capped code lengths, and AssignCodes
 * converts those lengths into bit-reversed canonical codes.
 */
using System;

namespace App.Encoding
{
	sealed class HuffmanTrees
	{
		private const int MaxBits = 15;
		private const int BitLengthCodes = 19;
		private const int DistanceCodes = 30;
		private const int Literals = 256;
		private const int LengthCodes = 29;

		internal const int extraBitsBase = 7;
		internal const int endBlockSymbol = 256;
		internal const int lengthBase = 16;
		internal const int distanceBase = 17;
		internal const int bitLengthBase = 18;
		internal const int codeLengthRepeat = 16;
		internal const int heapSize = 512;

		private static readonly int literalCount;
		private static readonly int heapLimit;
		internal static readonly int[] ExtraLengthBits;
		internal static readonly int[] ExtraDistanceBits;
		internal static readonly int[] ExtraCodeLengthBits;
		internal static readonly byte[] StaticLengthCodes;
		internal static readonly byte[] DistanceCodeMap;
		internal static readonly byte[] BitReverseTable;
		internal static readonly int[] BaseLengthTable;
		internal static readonly int[] DistanceBaseTable;

		internal short[] treeNodes;
		internal int MaxCodeIndex;
		internal DeflateTree treeConfig;

		/// <summary>
		/// Distances below 256 index the map directly; larger ones use its upper part at 256 +
		/// (distance &gt;&gt; 7), so 1000 uses entry 263.
		/// </summary>
		internal static int DistanceCode(int distance)
		{
			if (distance >= 256)
			{
				return DistanceCodeMap[256 + ByteUtil.ShiftRightInt(distance, 7)];
			}
			return DistanceCodeMap[distance];
		}

		internal void ComputeBitLengths(InflateState s)
		{
			short[] tree = treeNodes;
			short[] staticTree = treeConfig.Codes;
			int[] extra = treeConfig.Lengths;
			int baseIndex = treeConfig.MaxLength;
			int maxLength = treeConfig.ElementCount;
			int h, n, m, bits, extraBits;
			short frequency;
			int overflow = 0;

			for (bits = 0; bits <= MaxBits; bits++)
			{
				s.BitLengthCount[bits] = 0;
			}

			tree[s.Heap[s.HeapMax] * 2 + 1] = 0;

			for (h = s.HeapMax + 1; h < heapLimit; h++)
			{
				n = s.Heap[h];
				// Slot 2n+1 still holds n's parent index here. The parent sits at a lower heap
				// index, so it was visited first and its slot already holds its length, which the
				// root set to 0.
				bits = tree[tree[n * 2 + 1] * 2 + 1] + 1;
				if (bits > maxLength)
				{
					bits = maxLength;
					overflow++;
				}
				tree[n * 2 + 1] = (short)bits;

				// Only leaf symbols (index up to MaxCodeIndex) are counted and add frequency ×
				// (length + extra bits) to OptimalLength.
				if (n <= MaxCodeIndex)
				{
					s.BitLengthCount[bits]++;
					extraBits = 0;
					if (n >= baseIndex)
					{
						extraBits = extra[n - baseIndex];
					}
					frequency = tree[n * 2];
					s.OptimalLength += frequency * (bits + extraBits);
					if (staticTree != null)
					{
						s.StaticLength += frequency * (staticTree[n * 2 + 1] + extraBits);
					}
				}
			}
			if (overflow == 0)
			{
				return;
			}

			// Each pass splits one code of the deepest length below the cap into two codes one bit
			// longer and removes one code at the cap, which absorbs two overflowed leaves.
			do
			{
				bits = maxLength - 1;
				while (s.BitLengthCount[bits] == 0)
				{
					bits--;
				}
				s.BitLengthCount[bits]--;
				s.BitLengthCount[bits + 1] = (short)(s.BitLengthCount[bits + 1] + 2);
				s.BitLengthCount[maxLength]--;
				overflow -= 2;
			}
			while (overflow > 0);

			// Lengths are then handed back to leaves in heap order, longest first, and
			// OptimalLength is adjusted by (new − old) × frequency.
			for (bits = maxLength; bits != 0; bits--)
			{
				n = s.BitLengthCount[bits];
				while (n != 0)
				{
					m = s.Heap[--h];
					if (m <= MaxCodeIndex)
					{
						if (tree[m * 2 + 1] != bits)
						{
							s.OptimalLength = (int)(s.OptimalLength + ((long)bits - (long)tree[m * 2 + 1]) * tree[m * 2]);
							tree[m * 2 + 1] = (short)bits;
						}
						n--;
					}
				}
			}
		}

		internal void BuildTree(InflateState s)
		{
			short[] tree = treeNodes;
			short[] staticTree = treeConfig.Codes;
			int elements = treeConfig.Extra;
			int n, m;
			int maxCode = -1;
			int node;

			s.HeapLength = 0;
			s.HeapMax = heapLimit;

			for (n = 0; n < elements; n++)
			{
				if (tree[n * 2] != 0)
				{
					s.Heap[++s.HeapLength] = maxCode = n;
					s.Depth[n] = 0;
				}
				else
				{
					tree[n * 2 + 1] = 0;
				}
			}

			// At least two codes are forced so the root has two children. Padding symbols get
			// frequency 1, and their cost is taken off the totals.
			while (s.HeapLength < 2)
			{
				node = s.Heap[++s.HeapLength] = maxCode < 2 ? ++maxCode : 0;
				tree[node * 2] = 1;
				s.Depth[node] = 0;
				s.OptimalLength--;
				if (staticTree != null)
				{
					s.StaticLength -= staticTree[node * 2 + 1];
				}
			}
			MaxCodeIndex = maxCode;

			for (n = s.HeapLength / 2; n >= 1; n--)
			{
				s.SiftDown(tree, n);
			}

			node = elements;
			do
			{
				n = s.Heap[1];
				s.Heap[1] = s.Heap[s.HeapLength--];
				s.SiftDown(tree, 1);
				m = s.Heap[1];

				s.Heap[--s.HeapMax] = n;
				s.Heap[--s.HeapMax] = m;

				tree[node * 2] = (short)(tree[n * 2] + tree[m * 2]);
				s.Depth[node] = (byte)(Math.Max(s.Depth[n], s.Depth[m]) + 1);
				tree[n * 2 + 1] = tree[m * 2 + 1] = (short)node;

				s.Heap[1] = node++;
				s.SiftDown(tree, 1);
			}
			while (s.HeapLength >= 2);

			s.Heap[--s.HeapMax] = s.Heap[1];

			ComputeBitLengths(s);
			AssignCodes(tree, maxCode, s.BitLengthCount);
		}

		internal static void AssignCodes(short[] tree, int maxCode, short[] bitLengthCount)
		{
			short[] nextCode = new short[MaxBits + 1];
			short code = 0;

			for (int bits = 1; bits <= MaxBits; bits++)
			{
				// Each length's first code is (previous first code + count at the previous length)
				// << 1. With one code of length 1 and two of length 2, the first codes are 0 and
				// 2.
				nextCode[bits] = code = (short)((code + bitLengthCount[bits - 1]) << 1);
			}

			for (int n = 0; n <= maxCode; n++)
			{
				int length = tree[n * 2 + 1];
				if (length != 0)
				{
					tree[n * 2] = (short)ReverseBits(nextCode[length]++, length);
				}
			}
		}

		/// <summary>
		/// Reverses the low length bits, so code 6 (110) with length 3 gives 3 (011).
		/// </summary>
		internal static int ReverseBits(int code, int length)
		{
			int result = 0;
			do
			{
				result |= code & 1;
				code = ByteUtil.ShiftRightInt(code, 1);
				result <<= 1;
			}
			while (--length > 0);
			return ByteUtil.ShiftRightInt(result, 1);
		}
	}
}
