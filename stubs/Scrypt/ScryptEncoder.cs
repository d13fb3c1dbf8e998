// Stand-in for the Scrypt package's ScryptEncoder, which is not served here: written from the callers in
// src/Crypto.cs (Encode, Compare) and handing the scrypt work to BouncyCastle's SCrypt.
// Hash text: $scrypt$<N>$<r>$<p>$<salt, Base64>$<derived key, Base64>.
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Generators;

namespace Scrypt
{
  public class ScryptEncoder
  {
    private const int Cost = 16384, BlockSize = 8, Parallel = 1, SaltLength = 16, KeyLength = 32;

    public string Encode(string input)
    {
      byte[] salt = new byte[SaltLength];
      using (var random = RandomNumberGenerator.Create())
      {
        random.GetBytes(salt);
      }
      byte[] key = Derive(input, salt, Cost, BlockSize, Parallel);
      return string.Join("$", "", "scrypt", Cost, BlockSize, Parallel, Convert.ToBase64String(salt), Convert.ToBase64String(key));
    }

    public bool Compare(string input, string hashed)
    {
      string[] parts = (hashed ?? "").Split('$');
      if (parts.Length != 7 || parts[0] != "" || parts[1] != "scrypt")
      {
        throw new FormatException("Not an scrypt hash.");
      }
      byte[] expected = Convert.FromBase64String(parts[6]);
      byte[] actual = Derive(input, Convert.FromBase64String(parts[5]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), expected.Length);
      int difference = 0;
      for (int i = 0; i < expected.Length; i++)
      {
        difference |= expected[i] ^ actual[i];
      }
      return difference == 0;
    }

    private static byte[] Derive(string input, byte[] salt, int cost, int blockSize, int parallel, int length = KeyLength)
    {
      return SCrypt.Generate(Encoding.UTF8.GetBytes(input ?? ""), salt, cost, blockSize, parallel, length);
    }
  }
}
