/*
 * Buffers received bytes in a first-in, first-out queue and returns them one at a time, as a
 * counted block, or as a string with one char per byte. GetData only reads and removes nothing,
 * while ReadByte, ReadBytes and ReadAvailable remove what they return.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace InstrumentLib
{
    public class CSerialBuffer
    {
        System.Threading.ReaderWriterLock rwLock;
        private Queue<byte> data;

        public CSerialBuffer()
        {
            data = new Queue<byte>();
            rwLock = new ReaderWriterLock();
        }

        public void Add(byte ch)
        {
            data.Enqueue(ch);
        }

        public string GetData()
        {
            string str = "";
            int i;
            System.Collections.Generic.Queue<byte>.Enumerator enu = data.GetEnumerator();

            for (i = 0; i < data.Count; i++)
            {
                enu.MoveNext();
                // Each byte becomes the char with the same code, as in ReadAvailable.
                str += (char)enu.Current;
            }
            return str;
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for a char above 255, so only single-byte chars
        /// can be queued; bytes queued before that char stay.
        /// </summary>
        public void AddString(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                data.Enqueue(Convert.ToByte(str[i]));
            }
        }

        public int GetSize()
        {
            return data.Count;
        }

        public bool IsEmpty()
        {
            return data.Count == 0;
        }

        /// <summary>
        /// On an empty queue this returns false and leaves bt as it was.
        /// </summary>
        public bool ReadByte(ref byte bt)
        {
            if (data.Count == 0)
                return false;

            bt = data.Dequeue();

            return true;
        }

        /// <summary>
        /// Copies at most nSize bytes, fewer if fewer are queued, then dequeues them; e.g. with 5
        /// queued and nSize 8 it copies 5 and returns 5. ch must hold at least that many bytes.
        /// </summary>
        public int ReadBytes(int nSize, byte[] ch)
        {
            int i, n;
            System.Collections.Generic.Queue<byte>.Enumerator enu;

            n = data.Count;
            if (n < nSize)
                nSize = n;

            enu = data.GetEnumerator();
            for (i = 0; i < nSize; i++)
            {
                enu.MoveNext();
                ch[i] = enu.Current;
            }

            for (i = 0; i < nSize; i++)
            {
                data.Dequeue();
            }
            return nSize;
        }

        /// <summary>
        /// Drains the whole queue into str and returns the byte count; an empty buffer gives an
        /// empty string and 0.
        /// </summary>
        public int ReadAvailable(ref string str)
        {
            int i;
            int n;
            System.Collections.Generic.Queue<byte>.Enumerator enu;
            str = "";
            n = data.Count;
            enu = data.GetEnumerator();
            for (i = 0; i < n; i++)
            {
                enu.MoveNext();
                str += (char)enu.Current;
            }
            data.Clear();
            return n;
        }

        public void Clear()
        {
            data.Clear();
        }
    }
}
