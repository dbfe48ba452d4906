/*
 * Names three HMAC-SHA2 JWT signing variants by digest size: 256, 384, 512.
 */
namespace JWTDecoder
{
    public enum HashAlgorithm
    {
        HS256,
        HS384,
        HS512
    }
}
