namespace JWTDecoder.Algorithms
{
    /// <summary>
    /// A signing algorithm that <see cref="IAlgorithmFactory"/> creates.
    /// </summary>
    public interface IJwtAlgorithm
    {
    }
}
