namespace Http
{
    public sealed partial class HashBuilder
    {
        /// <summary>
        /// All appended bytes, in order, as one array.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] result = new byte[mq_Length];
            long position = 0;
            foreach (byte[] chunk in array_list)
            {
                System.Array.Copy(chunk, 0, result, position, chunk.Length);
                position += chunk.Length;
            }
            return result;
        }
    }
}
