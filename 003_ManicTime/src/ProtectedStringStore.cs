/*
 * Protects strings with DPAPI for the current user and a fixed entropy, carrying the ciphertext as
 * Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class ProtectedStringStore : IMigrationTask
{
  private readonly byte[] _entropy;
  private readonly string _entropyText = "<PROTECTION_ENTROPY>";

  public ProtectedStringStore()
  {
    // Entropy is the UTF-16 bytes of the text, and it must match on both sides or Unprotect fails.
    _entropy = Encoding.Unicode.GetBytes(_entropyText);
  }

  public string EncryptString(string value)
  {
    return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), _entropy, DataProtectionScope.CurrentUser));
  }

  public string DecryptString(string value)
  {
    return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), _entropy, DataProtectionScope.CurrentUser));
  }

  /// <summary>
  /// Returns null on cryptographic failure, such as data protected for another user.
  /// </summary>
  public string TryDecryptString(string value)
  {
    try
    {
      return DecryptString(value);
    }
    catch (CryptographicException)
    {
      return null;
    }
  }
}
