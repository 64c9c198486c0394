// Stand-in for the reader of the encoded (".xmx") forms of configuration files: the encoding is the
// product's own and is not reproduced, so every read is refused; callers read the plain XML file instead.
using System;
using System.IO;

namespace Pelmemex.VelnoRia.Common
{
    public static class Cipher
    {
        public enum Scheme
        {
            Aes256v1,
            Rijndael,
            RijndaelManaged,
            SecureCoffee,
        }

        public static string ReadEncodedFile(Stream stream, Scheme scheme) =>
            ReadEncodedFile((stream as FileStream)?.Name ?? "stream", scheme);

        public static string ReadEncodedFile(string path, Scheme scheme)
        {
            throw new NotSupportedException("Encoded file " + path + " (" + scheme + ") is not read: use the plain XML file.");
        }
    }
}
