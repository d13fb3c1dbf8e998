using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace com.lordevan.Rows
{
  /// <summary>
  /// String, value and password helpers shared by DataAccess (its base class) and the business
  /// objects, which create their own instance.
  /// </summary>
  public class Utilities
  {
    /// <summary>
    /// The appSettings key whose text is the password key that Decrypt uses.
    /// </summary>
    private const string DecryptKeySetting = "DecryptKey";

    /// <summary>
    /// Returns value cut to at most length characters.
    /// </summary>
    public string Truncate(string value, int length)
    {
      if (value == null || value.Length <= length)
      {
        return value;
      }

      return value.Substring(0, length);
    }

    public bool IsStringEmpty(string value)
    {
      return String.IsNullOrEmpty(value);
    }

    public bool IsNumeric(string value)
    {
      double number;
      return Double.TryParse(value, out number);
    }

    public bool IsDate(string value)
    {
      DateTime date;
      return DateTime.TryParse(value, out date);
    }

    /// <summary>
    /// Returns the field value as text, or dflt when it is null or DBNull.
    /// </summary>
    public string IsDbNull(object value, string dflt)
    {
      return (value == null || value == DBNull.Value) ? dflt : value.ToString();
    }

    /// <summary>
    /// Returns the field value as a whole number, or dflt when it is null or DBNull.
    /// </summary>
    public long IsDbNull(object value, long dflt)
    {
      return (value == null || value == DBNull.Value) ? dflt : Convert.ToInt64(value);
    }

    public string Sha1Hash(string input)
    {
      return Crypto.Sha1Hash(input);
    }

    /// <summary>
    /// Decrypts a password sent encrypted by the caller. The text is Base64 of the 16-byte IV
    /// followed by the ciphertext: AES-256 in CBC mode with PKCS7 padding (the framework's Aes
    /// defaults) over the UTF-8 bytes of the password. The key is the SHA-256 hash of the UTF-8
    /// text of the appSettings value DecryptKey.
    /// </summary>
    public string Decrypt(string value)
    {
      byte[] data = Convert.FromBase64String(value);

      using (SHA256 sha256 = SHA256.Create())
      using (Aes aes = Aes.Create())
      {
        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings[DecryptKeySetting]));
        byte[] iv = new byte[16];
        Array.Copy(data, iv, iv.Length);
        aes.IV = iv;

        using (ICryptoTransform decryptor = aes.CreateDecryptor())
        {
          return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
        }
      }
    }
  }
}
