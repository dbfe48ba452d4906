/*
 * Requests AR access status from the panel and passes the callback through.
 */
using System;
using Api.Types;

namespace Api
{
    public class ArApi
    {
        public static void GetAccess(Action<AccessStatus> callback)
        {
            ApiHelper.Get("panel/ar/access", callback);
        }
    }
}
