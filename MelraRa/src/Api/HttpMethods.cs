/*
 * HTTP verbs as enum values; POST is 0, the default value.
 */
namespace Api
{
    public enum HttpMethods
    {
        POST,
        GET,
        PUT,
        DELETE
    }
}
