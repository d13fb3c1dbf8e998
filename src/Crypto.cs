using System;
using System.Text;
using Newtonsoft.Json;
using Scrypt;

namespace com.lordevan.Rows
{
public static class Crypto
{
    private static string tokenSalt = "YOUR_TOKEN_SALT";

    private static string GOOGLE_CRYPTO_KEY = "YOUR_GOOGLE_CRYPTO_KEY";

    private static string GOOGLE_CLIENT_ID = "YOUR_GOOGLE_CLIENT_ID";

    private static string GOOGLE_CHANNEL = "UNKNOWN";

    /// <summary>
    /// This is the crypto routine to generate Scrypt hashing used to generate the password to be held in the database.
    /// </summary>
    private static ScryptEncoder scryptEncoder = new ScryptEncoder();

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger( typeof( Crypto ) );

    private static Crc32 crc32 = new Crc32();

    private static log4net.ILog Log => _log;

    [Obsolete("Use Scrypt instead of SHA1")]
    public static string Sha1Hash(string input)
    {
        using (var sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider())
        {
            // Encoding.Default is the machine's code page, so non-ASCII input can hash differently
            // on other machines. The result is 40 lowercase hex characters.
            sha1.ComputeHash(Encoding.Default.GetBytes(input));
            return BitConverter.ToString(sha1.Hash).Replace("-", "").ToLower();
        }
    }

    public static string createToken()
    {
        // 32 lowercase hex characters taken from a new GUID without dashes.
        return System.Guid.NewGuid().ToString().Replace("-", "");
    }

    public static string createTokenHash(string token, string ip)
    {
        return createTokenHash(token, tokenSalt, ip);
    }

    public static string createTokenHash(string token)
    {
        // Hash token with the static salt and an empty IP address;
        return createTokenHash(token, tokenSalt, "");
    }

    public static string createTokenHash(string token, string salt, string ip)
    {
        // The token needs at least 5 characters or Substring throws. Characters 2 to 4 are
        // replaced by ip. For example, "abcdefg" with ip "1.2" hashes "ab1.2fg" + salt +
        // "abcdefg".
        return Sha1Hash(token.Substring(0, 2) + ip + token.Substring(5) + salt + token);
    }

    [Obsolete("Do not use SHA256 for storing passwords, but use Scrypt instead")]
    public static string Sha256Hash(string input)
    {
        using (var sha256 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
        {
            sha256.ComputeHash(Encoding.Default.GetBytes(input));
            return BitConverter.ToString(sha256.Hash).Replace("-", "").ToLower();
        }
    }

    public static string ScryptHash(string input)
    {
        return scryptEncoder.Encode(input);
    }

    public static bool CompareToScryptHash(string input, string hashedInput)
    {
        bool result = false;
        try
        {
            // Any exception, such as a malformed stored hash, is logged and counted as a mismatch.
            result = scryptEncoder.Compare(input, hashedInput);
        }
        catch (Exception ex)
        {
            Log.Error("An error occurred while comparing passwords: ", ex);
        }

        return result;
    }

    /// <summary>
    /// We will use this function to calculate a checksum for cache verification
    /// </summary>
    /// <param name="input">An object to check</param>
    /// <returns>A 4 byte array that represents the checksum value</returns>
    public static byte[] ComputeCrc32( object input )
    {
        if( crc32 == null )
        {
            crc32 = new Crc32();
        }

        return crc32.CalculateCrcBytes( input );
    }

    /// <summary>
    /// Appends the API key to a Google URI request.
    /// </summary>
    /// <param name="url">This is the URI including the full Schema and parameters</param>
    /// <returns>A string containing the URI plus the key</returns>
    public static string signGoogleUrl( string url, string clientId, string channel )
    {
        // The key is joined with "&", so url must already have a query string.
        return url + "&key=YOUR_GOOGLE_API_KEY";
    }
}
}
