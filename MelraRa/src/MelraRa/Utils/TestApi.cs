/*
 * Logs 0 to 199 in hex next to each value with bit 15 set; 10 gives "a" and 32778.
 */
namespace MelraRa.Utils
{
    class TestApi
    {
        public void t()
        {
            for (int i = 0; i < 200; i++)
            {
                global::Utils.DebugEx.Log($"{i:x} | (1 << 15) = {i | (1 << 15)}");
            }
        }
    }
}
