/*
 * Finds the first run of bytes that matches a sequence of symbols, each read in order through an
 * endian-aware reader over the input. Any failure restarts the search one byte later than the last
 * attempted start. It returns the matched slice together with all the remaining bytes joined
 * around it.
 */
using System.IO;
using System.Linq;

namespace MiniBinaryParser
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Parses bytes using a sequence of <see cref="Symbol"/>'s 
        /// </summary>
        public static Match Parse(this byte[] sequence, Endian endian, params Symbol[] symbols)
        {
            var match = new Match();
            var indexSymbol = 0;
            var memoryStream = new MemoryStream(sequence);
            var binaryReader = new CustomEndianBinaryReader(endian, memoryStream);

            // The loop stops once every symbol has matched in a row, or once the stream can no
            // longer be read.
            while (binaryReader.BaseStream.CanRead && indexSymbol < symbols.Length)
            {
                var currentPosition = memoryStream.Position;

                //  Test if symbol matches remaining sequence
                if (symbols[indexSymbol].Parse(binaryReader))
                {
                    // Start is recorded when the first symbol matches, and it is cleared to 0 on every restart.
                    if (indexSymbol == 0) match.Start = (int)currentPosition;
                    indexSymbol++;
                }
                else
                {
                    // On failure partway through, the search moves back to one byte after where
                    // this attempt began; for example, if the first symbol matched at 4 and the
                    // second failed, the search restarts at 5.
                    memoryStream.Position = (indexSymbol > 0 ? match.Start : currentPosition) + 1;
                    match.Start = 0;
                    indexSymbol = 0;
                }
            }

            if (indexSymbol == symbols.Length)
            {
                match.End = (int)memoryStream.Position;
                // End is the position right after the last symbol. For a 10-byte input matched
                // from 3 to 6, MatchedBytes holds bytes 3 to 5 and UnmatchedBytes holds the other
                // 7.
                match.MatchedBytes = sequence.Skip(match.Start).Take(match.End - match.Start).ToArray();
                match.UnmatchedBytes = sequence.Take(match.Start)
                    .Concat(sequence.Skip(match.End).Take(sequence.Length - match.End))
                    .ToArray();
            }
            else
            {
                match.End = 0;
                match.MatchedBytes = null;
                // With no full match, all of the input is reported as unmatched.
                match.UnmatchedBytes = sequence.ToArray();
            }

            return match;
        }
    }
}
