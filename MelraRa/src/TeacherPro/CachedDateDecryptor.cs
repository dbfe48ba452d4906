/*
 * Decrypts a cipher into a ulong date and remembers the result, decrypting again only when a
 * different cipher string arrives. If decryption or parsing fails, Resolve returns 0 and
 * DecryptFailed stays true until the next new cipher.
 */
namespace TeacherPro
{
    sealed class CachedDateDecryptor
    {
        private readonly IEncryption _encryption;
        private ulong _dateOnline;
        private string _cipher;
        private bool _decryptFailed;

        public CachedDateDecryptor(IEncryption encryption)
        {
            _encryption = encryption;
        }

        public bool DecryptFailed => _decryptFailed;

        public ulong Resolve(string cipher, string password)
        {
            if (cipher != _cipher)
            {
                _cipher = cipher;
                _dateOnline = default;
                _decryptFailed = !_encryption.TryDecrypt(cipher, password, out var dateOnlineStr) || !ulong.TryParse(dateOnlineStr, out _dateOnline);
            }
            return _dateOnline;
        }
    }
}
