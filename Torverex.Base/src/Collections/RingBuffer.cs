/*
 * Byte ring buffer over the base class's _data array, _capacity, _readPos, _writePos and Count.
 * Add copies bytes in at the write position, wrapping to slot zero, and once the data exceeds
 * capacity it pushes the read position past the oldest bytes. Both Remove methods copy out from
 * the read position, wrap the same way and lower Count.
 */
using System;

namespace Torverex.Base.Collections
{
    public class RingBuffer : RingBuffer<byte>
    {
        public RingBuffer(int size) : base(size)
        {
        }

        public bool Add(byte[] bytesToAdd)
        {
            var retVal = false;

            // Accepts only arrays strictly shorter than _capacity; a longer or equal array stores
            // nothing and returns false.
            if (bytesToAdd.Length < _capacity)
            {
                if ((_writePos + bytesToAdd.Length) <= _data.Length)
                {
                    Buffer.BlockCopy(bytesToAdd, 0, _data, _writePos, bytesToAdd.Length);

                    _writePos += bytesToAdd.Length;
                }
                else
                {
                    // With capacity 8, write position 6 and 5 bytes, 2 bytes go to slots 6–7, 3 go
                    // to slots 0–2, and the write position becomes 3.
                    var firstChunkSize = _capacity - _writePos;

                    Buffer.BlockCopy(bytesToAdd, 0, _data, _writePos, firstChunkSize);

                    var temp = firstChunkSize;

                    firstChunkSize = bytesToAdd.Length - firstChunkSize;

                    Buffer.BlockCopy(bytesToAdd, temp, _data, 0, firstChunkSize);

                    _writePos = firstChunkSize;
                }

                Count += bytesToAdd.Length;

                // The oldest bytes were overwritten, so the read position skips them. Capacity 8
                // holding 6 bytes plus 5 new gives Count 11; the read position moves 3 ahead
                // modulo 8, and Count is capped at 8.
                if (Count > _capacity)
                {
                    _readPos += ((Count) - _capacity);

                    _readPos %= _capacity;

                    Count = _capacity;
                }

                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Copies the smaller of Count and resultBuffer.Length into resultBuffer from index 0.
        /// Returns false with bytesCopied 0 when the buffer is empty; the array reference itself is
        /// not replaced.
        /// </summary>
        public bool Remove(ref byte[] resultBuffer, out int bytesCopied)
        {
            var retVal = false;
            bytesCopied = 0;

            if (Count > 0)
            {
                bytesCopied = Math.Min(Count, resultBuffer.Length);

                if (bytesCopied <= (_capacity - _readPos))
                {
                    Buffer.BlockCopy(_data, _readPos, resultBuffer, 0, bytesCopied);

                    _readPos += bytesCopied;
                }
                else
                {
                    // With capacity 8, read position 6 and 5 bytes, slots 6–7 fill result 0–1,
                    // slots 0–2 fill result 2–4, and the read position becomes 3.
                    var temp = _capacity - _readPos;

                    Buffer.BlockCopy(_data, _readPos, resultBuffer, 0, temp);

                    var temp2 = temp;

                    temp = bytesCopied - temp;

                    Buffer.BlockCopy(_data, 0, resultBuffer, temp2, temp);

                    _readPos = temp;
                }

                Count -= bytesCopied;

                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Drains every stored byte into a new array exactly Count long; resultBuffer stays null
        /// when the buffer is empty.
        /// </summary>
        public bool Remove(out byte[] resultBuffer)
        {
            var retVal = false;
            resultBuffer = null;

            if (Count > 0)
            {
                resultBuffer = new byte[Count];

                var totalCopySize = Count;

                if (totalCopySize <= (_capacity - _readPos))
                {
                    Buffer.BlockCopy(_data, _readPos, resultBuffer, 0, totalCopySize);

                    _readPos += totalCopySize;
                }
                else
                {
                    var temp = _capacity - _readPos;

                    Buffer.BlockCopy(_data, _readPos, resultBuffer, 0, temp);

                    var temp2 = temp;

                    temp = totalCopySize - temp2;

                    Buffer.BlockCopy(_data, 0, resultBuffer, temp2, temp);

                    _readPos = temp;
                }

                Count -= totalCopySize;

                retVal = true;
            }

            return retVal;
        }
    }
}
