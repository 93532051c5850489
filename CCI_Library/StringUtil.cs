namespace CCI_Library
{
    public class StringUtil
    {
        /// <summary>
        /// One byte a character: the protocol is plain ASCII text.
        /// </summary>
        public static byte[] toByteArray(string text)
        {
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                bytes[i] = (byte)text[i];
            }
            return bytes;
        }
    }
}
