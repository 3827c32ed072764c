/*
 * Inflates a bit-packed stream into another stream. CopyInflated pulls chunks from InflaterReader,
 * which reads each block header and then either copies stored bytes or decodes Huffman symbols
 * through BitReader. Every output byte is also pushed into a SlidingWindow, so later
 * back-references can copy from recent history. The reader keeps its state between calls,
 * including a half-finished back-reference, so callers may ask for any chunk size. BitReader's bit
 * buffer must be empty before stored bytes are read straight from the stream.
 */
#pragma warning disable
using System;
using System.IO;

internal sealed class FlowValues
{
	public static void CopyInflated(Stream input, Stream output)
	{
		// The loop stops on the first call that returns 0, which ReadDecompressed does only once
		// the final block is used up.
		byte[] array = new byte[81920];
		InflaterReader inflaterReader = new InflaterReader(input);
		for (int num = inflaterReader.ReadDecompressed(array, 0, array.Length); num > 0; num = inflaterReader.ReadDecompressed(array, 0, array.Length))
		{
			output.Write(array, 0, num);
		}
	}

	internal static int MapCode(int code)
	{
		switch (code)
		{
			case 129:
				return 251;
			case 138:
				return 249;
			case 144:
				return -2;
			case 147:
				return -59;
			case 148:
				return -5;
			default:
				return -1;
		}
	}

	public sealed class InflaterReader
	{
		private BitReader bitReader;
		private HuffmanCodePair codes;
		private bool isFinalBlock;
		/// <summary>
		/// Bytes still left in the current stored block; it carries over when the caller's buffer
		/// fills first.
		/// </summary>
		private int storedRemaining;
		/// <summary>
		/// Both are bit offsets taken from BitReader.totalBits: where the current header began and
		/// where reading last stopped.
		/// </summary>
		private long blockStartBits;
		private long blockEndBits;
		private bool finished;
		/// <summary>
		/// Bytes of a back-reference still owed after the caller's buffer filled; ReadBlockData
		/// copies them out before it decodes any new symbol.
		/// </summary>
		private int copyLength;
		private bool blockEnded;
		private SlidingWindow window = new SlidingWindow(32769);
		/// <summary>
		/// -1 means a header must be read before more data; ReadDecompressed resets it to -1
		/// whenever a block yields nothing.
		/// </summary>
		private int blockType = -1;
		private int copyDistance = -1;

		public InflaterReader(Stream input)
		{
			this.bitReader = new BitReader(input);
		}

		/// <summary>
		/// Fills up to count bytes across block boundaries, so it returns fewer than count only
		/// once the final block is done.
		/// </summary>
		public int ReadDecompressed(byte[] buffer, int offset, int count)
		{
			if (count == 0 || this.finished)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				while (this.blockType < 0 && !this.finished)
				{
					// ReadBlockHeader returns false only after the final block, so this ends the
					// whole stream and keeps the bytes gathered so far.
					this.finished = !ReadBlockHeader();
				}
				if (this.finished)
				{
					break;
				}
				int read = ReadBlockData(buffer, offset + total, count - total);
				if (read > 0)
				{
					total += read;
				}
				else
				{
					this.blockType = -1;
				}
			}
			return total;
		}

		private bool ReadBlockHeader()
		{
			if (this.isFinalBlock)
			{
				return false;
			}
			this.blockStartBits = this.bitReader.totalBits;
			this.isFinalBlock = this.bitReader.ReadBits(1) > 0;
			this.blockType = this.bitReader.ReadBits(3);
			if (this.blockType == 5)
			{
				// stored block
				this.bitReader.AlignToByte();
				// The 16-bit length is stored XOR-masked with 26867 and unmasked here. Setting
				// blockEnded keeps ReadBlockData off the Huffman path for this block.
				this.storedRemaining = this.bitReader.ReadBits(16) ^ 26867;
				this.codes = null;
				this.blockEnded = true;
			}
			else if (this.blockType == 3)
			{
				// fixed Huffman codes
				this.storedRemaining = 0;
				this.codes = DeflateConstants.h;
				this.blockEnded = false;
			}
			else if (this.blockType == 4)
			{
				// dynamic Huffman codes
				IntPair[] literalLengths;
				IntPair[] distances;
				// The table description is read before any symbol of the block, so it comes first
				// in the bit stream.
				ReadDynamicTables(this.bitReader, out literalLengths, out distances);
				this.storedRemaining = 0;
				this.codes = DeflateConstants.q(literalLengths, distances);
				this.blockEnded = false;
			}
			this.blockEndBits = this.bitReader.totalBits;
			return true;
		}

		private int ReadBlockData(byte[] buffer, int offset, int count)
		{
			// Returns the number of bytes written; 0 means the block is spent, and
			// ReadDecompressed then moves to the next header.
			int start = offset;
			if (this.blockType == 5)
			{
				if (this.storedRemaining > 0)
				{
					int length = Math.Min(count, this.storedRemaining);
					long bitsBefore = this.bitReader.totalBits;
					this.bitReader.ReadStored(buffer, offset, length);
					length = (int)((this.bitReader.totalBits - bitsBefore) >> 3);
					// Stored bytes also enter the window, so a later Huffman block can refer back
					// into them.
					this.window.WriteBytes(buffer, offset, length);
					this.storedRemaining -= length;
					count -= length;
					offset += length;
				}
			}
			else if (!this.blockEnded)
			{
				if (this.copyLength > 0)
				{
					CopyMatch(buffer, ref offset, ref count);
				}
				if (count > 0)
				{
					do
					{
						int symbol = DecodeSymbol(this.bitReader, this.codes.a);
						// On the end symbol, the bytes gathered so far are returned; the next call
						// sees blockEnded and returns 0.
						this.blockEnded = symbol == 256;
						if (this.blockEnded)
						{
							break;
						}
						if (symbol < 256)
						{
							buffer[offset++] = (byte)symbol;
							this.window.WriteByte((byte)symbol);
							count -= 1;
							continue;
						}
						if (symbol <= 285)
						{
							// Symbols 257 to 285 start a back-reference: a length with its extra
							// bits, then a distance decoded through codes.d.
							int length = ReadLength(this.bitReader, symbol);
							int distance = ReadDistance(this.bitReader, this.codes.d);
							this.copyDistance = distance;
							this.copyLength = length;
							// CopyMatch may stop partway when count reaches 0, leaving copyLength
							// for the next call.
							CopyMatch(buffer, ref offset, ref count);
						}
					}
					while (count > 0);
				}
			}
			this.blockEndBits = this.bitReader.totalBits;
			return offset - start;
		}

		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = Math.Min(this.copyLength, count);
			// At most distance bytes are read back, so the copy never reaches bytes not yet
			// written. With distance 2 over "ab" and length 5, the loop writes ab, ab, then a,
			// giving ababa, and the window gets each piece.
			byte[] history = this.window.ReadBack(this.copyDistance, Math.Min(length, this.copyDistance));
			count = count - length;
			this.copyLength -= length;
			while (length > history.Length)
			{
				Array.Copy(history, 0, buffer, offset, history.Length);
				offset = offset + history.Length;
				length -= history.Length;
				this.window.WriteBytes(history, 0, history.Length);
			}
			Array.Copy(history, 0, buffer, offset, length);
			offset = offset + length;
			this.window.WriteBytes(history, 0, length);
		}

		/// <summary>
		/// Returns true if all count bytes were read and thrown away, false if the stream ended
		/// first.
		/// </summary>
		public bool SkipBytes(int count)
		{
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = ReadDecompressed(buffer, 0, Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		public void Drain()
		{
			byte[] buffer = new byte[1024];
			while (ReadDecompressed(buffer, 0, 1024) > 0)
			{
			}
		}

		/// <summary>
		/// Takes one bit per step, following node.b on a 1 and node.e on a 0, until node.a holds,
		/// then returns node.d.
		/// </summary>
		private static int DecodeSymbol(BitReader reader, HuffmanTable node)
		{
			while (node != null && !node.a)
			{
				node = reader.ReadBits(1) > 0 ? node.b : node.e;
			}
			return node.d;
		}

		private static int ReadLength(BitReader reader, int symbol)
		{
			int baseLength, extraBits;
			DeflateConstants.t(symbol, out baseLength, out extraBits);
			if (extraBits > 0)
			{
				return baseLength + reader.ReadBits(extraBits);
			}
			return baseLength;
		}

		private static int ReadDistance(BitReader reader, HuffmanTable table)
		{
			int code = DecodeSymbol(reader, table);
			int baseDistance = DeflateConstants.l[code];
			int extraBits = DeflateConstants.ic[code];
			if (extraBits > 0)
			{
				return baseDistance + reader.ReadBits(extraBits);
			}
			return baseDistance;
		}

		private void ReadDynamicTables(BitReader reader, out IntPair[] literalLengths, out IntPair[] distances)
		{
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			// Code-length entries not listed in the header keep 0 from the array's initialisation.
			int[] order = DeflateConstants.i;
			int[] codeLengths = new int[19];
			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengths[order[i]] = reader.ReadBits(3);
			}
			HuffmanTable codeLengthTable = DeflateConstants.r(DeflateConstants.o(codeLengths));
			// One run of lengths covers both tables: the first literalCount go to literals and the
			// rest to distances.
			int[] lengths = ReadCodeLengths(reader, codeLengthTable, literalCount + distanceCount);
			literalLengths = new IntPair[literalCount];
			for (int i = 0; i < literalCount; i++)
			{
				literalLengths[i].Second = lengths[i];
			}
			DeflateConstants.p(literalLengths);
			distances = new IntPair[distanceCount];
			for (int i = 0; i < distanceCount; i++)
			{
				distances[i].Second = lengths[i + literalCount];
			}
			DeflateConstants.p(distances);
		}

		/// <summary>
		/// Code 16 repeats the previous length 3 to 6 times. Codes 17 and 18 only advance i and
		/// rely on zeroed entries; for example, 18 with extra bits 5 skips 16 entries, because i
		/// grows by 15 plus the loop step.
		/// </summary>
		private static int[] ReadCodeLengths(BitReader reader, HuffmanTable table, int count)
		{
			int[] lengths = new int[count];
			for (int i = 0; i < count; i++)
			{
				int symbol = DecodeSymbol(reader, table);
				if (symbol < 16)
				{
					lengths[i] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					for (int j = 0; j < repeat; j++)
					{
						lengths[i + j] = lengths[i - 1];
					}
					i += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = reader.ReadBits(3) + 3;
					i += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					i += zeros - 1;
				}
			}
			return lengths;
		}
	}

	private sealed class BitReader
	{
		private uint buffer;
		private int bitPosition;
		private int bitCount;
		private Stream stream;
		internal long totalBits;

		internal BitReader(Stream input)
		{
			stream = input;
		}

		/// <summary>
		/// Bits are taken from the least significant end. With bitPosition 5, bitCount 8 and count
		/// 6, one byte is loaded at shift 8 and value is (buffer &gt;&gt; 5) &amp; 63. Then
		/// bitPosition 11 drops 11 bits, leaving bitCount 5.
		/// </summary>
		internal int ReadBits(int count)
		{
			this.totalBits += count;
			for (int missing = count - (this.bitCount - this.bitPosition); missing > 0; missing -= 8)
			{
				// At end of stream, ReadByte returns -1, and the checked cast throws
				// OverflowException.
				this.buffer |= checked((uint)stream.ReadByte()) << this.bitCount;
				this.bitCount += 8;
			}
			int value = (int)(this.buffer >> this.bitPosition) & ((1 << count) - 1);
			this.bitPosition += count;
			if (this.bitCount == this.bitPosition)
			{
				// Clearing the buffer when every loaded bit is used keeps it empty at byte
				// boundaries, which ReadStored relies on.
				this.bitCount = this.bitPosition = 0;
				this.buffer = 0u;
				return value;
			}
			if (this.bitPosition >= 8)
			{
				this.buffer >>= this.bitPosition;
				this.bitCount -= this.bitPosition;
				this.bitPosition = 0;
			}
			return value;
		}

		internal void AlignToByte()
		{
			if (this.bitCount != this.bitPosition)
			{
				// The discarded bits still count toward totalBits, so offsets stay in step with
				// the stream.
				this.totalBits += this.bitCount - this.bitPosition;
			}
			this.bitCount = this.bitPosition = 0;
			this.buffer = 0u;
		}

		internal void ReadStored(byte[] target, int offset, int count)
		{
			int read = stream.Read(target, offset, count);
			// Only the bytes actually returned by Read are counted, eight bits each.
			this.totalBits += read << 3;
		}
	}

	private sealed class SlidingWindow
	{
		private byte[] buffer;
		private int position;
		internal int windowSize;
		internal long totalWritten;

		internal SlidingWindow(int size)
		{
			this.windowSize = size;
			this.buffer = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			this.buffer[this.position++] = value;
			if (this.position >= this.windowSize)
			{
				this.position = 0;
			}
			this.totalWritten++;
		}

		internal void WriteBytes(byte[] source, int offset, int count)
		{
			this.totalWritten += count;
			// Only the last windowSize bytes of a large write are kept, stored from index 0.
			if (count >= this.windowSize)
			{
				Array.Copy(source, offset + count - this.windowSize, this.buffer, 0, this.windowSize);
				this.position = 0;
				return;
			}
			// With windowSize 10, position 8 and count 5, two bytes go to the end, three wrap to
			// the start, and position becomes 3.
			if (this.position + count > this.windowSize)
			{
				int first = this.windowSize - this.position;
				int rest = this.position + count - this.windowSize;
				Array.Copy(source, offset, this.buffer, this.position, first);
				Array.Copy(source, offset + first, this.buffer, 0, rest);
				this.position = rest;
				return;
			}
			Array.Copy(source, offset, this.buffer, this.position, count);
			this.position += count;
			if (this.position == this.windowSize)
			{
				this.position = 0;
			}
		}

		internal byte[] ReadBack(int distance, int length)
		{
			byte[] result = new byte[length];
			if (this.position >= distance)
			{
				Array.Copy(this.buffer, this.position - distance, result, 0, length);
			}
			else
			{
				// When distance passes the write position, the copy starts near the end of the
				// array. With position 3, distance 5 and length 4, tail is 2: it copies indices 8
				// and 9, then 0 and 1.
				int tail = distance - this.position;
				if (tail < length)
				{
					Array.Copy(this.buffer, this.windowSize - tail, result, 0, tail);
					Array.Copy(this.buffer, 0, result, tail, length - tail);
				}
				else
				{
					Array.Copy(this.buffer, this.windowSize - tail, result, 0, length);
				}
			}
			return result;
		}
	}
}
