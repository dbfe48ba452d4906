/*
 * AllCyclesCount parses the text between the first and second slash of cycles_done as the total,
 * e.g. "3/10" gives 10, and gives 0 when it is missing or not numeric.
 */
using System;

namespace Api
{
    [Serializable]
    public class AutoHWMapAltResponse : ApiError
    {
        public string response = "";
        public string cycles_done = "";

        public int AllCyclesCount
        {
            get
            {
                var split = cycles_done.Split('/');
                if (split.Length > 1 && int.TryParse(split[1], out int result))
                    return result;
                return 0;
            }
        }
    }
}
