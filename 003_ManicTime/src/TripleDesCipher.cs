/*
 * Encrypts and decrypts strings with Triple DES under a fixed key and IV, with UTF-8 plaintext and
 * Base64 ciphertext; decryption mirrors encryption exactly.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesCipher
{
  private const string Key = "<TRIPLE_DES_KEY>";
  private const string InitializationVector = "<TRIPLE_DES_IV>";

  internal static string EncryptTripleDes(string value)
  {
    var provider = new TripleDESCryptoServiceProvider();
    // Each character is truncated to one byte, so the key text must yield a length that Triple DES
    // accepts, 16 or 24 bytes.
    var key = Key.Select(c => (byte)c).ToArray();
    var transform = provider.CreateEncryptor(key, InitializationVector.Select(c => (byte)c).ToArray());
    var input = Encoding.UTF8.GetBytes(value);
    var output = transform.TransformFinalBlock(input, 0, input.Length);
    return Convert.ToBase64String(output);
  }

  internal static string DecryptTripleDes(string value)
  {
    var provider = new TripleDESCryptoServiceProvider();
    var key = Key.Select(c => (byte)c).ToArray();
    var transform = provider.CreateDecryptor(key, InitializationVector.Select(c => (byte)c).ToArray());
    // Input must be Base64 produced by EncryptTripleDes; other input fails in decoding or padding.
    var input = Convert.FromBase64String(value);
    return Encoding.UTF8.GetString(transform.TransformFinalBlock(input, 0, input.Length));
  }
}
