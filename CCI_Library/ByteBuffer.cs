using System;
using System.Text;

namespace CCI_Library
{
    /// <summary>
    /// Collects received bytes as text, one character a byte, so that complete messages can be
    /// found, taken and deleted from the front while a partial one waits for the next read.
    /// </summary>
    public class ByteBuffer
    {
        private StringBuilder text;

        public ByteBuffer()
        {
            this.text = new StringBuilder();
        }

        public void Append(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.text.Append((char)data[i]);
            }
        }

        /// <summary>
        /// Returns -1 when the value is not held.
        /// </summary>
        public int IndexOf(string value)
        {
            return this.text.ToString().IndexOf(value, StringComparison.Ordinal);
        }

        public string Substring(int start, int length)
        {
            return this.text.ToString(start, length);
        }

        public void Delete(int start, int length)
        {
            this.text.Remove(start, length);
        }

        public void Clear()
        {
            this.text.Clear();
        }
    }
}
