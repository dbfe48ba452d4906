/*
 * Records one field written to a BufferPut for its debug dump: the name, the written value, its
 * length, its byte order and an optional replacement shown instead of the value. The short
 * constructor assumes little-endian with no replacement.
 */
using MelraRa.Utils;
using Newtonsoft.Json;

namespace MelraRa.WebSocketHelper
{
    public class BufData
    {
        public bool isLittleEndian;
        public string Name;
        public object Value;
        
        /// <summary>
        /// Здесь замена value например на строку
        /// </summary>
        public object customValue;
        public int Length;

        public BufData(string name, object value, int length, bool isLittleEndian, 
            object customValue = null)
        {
            this.Name = name;
            this.Value = value;
            this.Length = length;
            this.isLittleEndian = isLittleEndian;
            this.customValue = customValue;
        }

        public BufData(string name, string value, int length) : this(name, value, length, true, null)
        {
            
        }
    }
}
