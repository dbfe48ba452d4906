/*
 * Byte order for binary parsing; Big is value zero and the default.
 */
namespace MiniBinaryParser
{
    public enum Endian { Big, Little };
}
