/*
 * Builds an IJwtAlgorithm from either an algorithm name string or a HashAlgorithm value.
 */
namespace JWTDecoder.Algorithms
{
    public interface IAlgorithmFactory
    {
        IJwtAlgorithm Create(string algorithmName);
        IJwtAlgorithm Create(HashAlgorithm algorithm);
    }
}
