using System.Text;
using Xunit;

namespace com.lordevan.Rows.Tests
{
  // Jobs 18-20: safe strings, hashes/tokens/checksums and random test data; none needs stored data.
  public class PureJobsTests
  {
    // Job 18, as OrderStatus.Commit builds its SQL arguments.
    [Fact]
    public void SqlSafeDoublesSingleQuotes()
    {
      Assert.Equal("O''Brien; --", new SafeString().SqlSafe("O'Brien; --"));
    }

    [Theory]
    [InlineData("Alphabetic", "ab1-c", "abc")]
    [InlineData("Numeric", "12a.5-", "12.5")]
    [InlineData("Alphanumeric", "a b_1!'\u00e9", "ab1")]
    [InlineData("Email", "jo hn@x.com<'", "john@x.com")]
    [InlineData("PrintableString", "a\tb\u00e9c'", "abc''")]
    [InlineData("HashedPassword", "ABC'def", "abcdef")]
    [InlineData("CaltevexIdentifier", "CTX-1001'A", "ctx-1001''a")]
    public void EncodersKeepOnlyTheirCharacters(string encoder, string input, string expected)
    {
      var safe = new SafeString();
      object ok = typeof(SafeString).GetMethod("Encode" + encoder, new[] { typeof(string) }).Invoke(safe, new object[] { input });
      Assert.Equal(true, ok);
      Assert.Equal(expected, safe.ToString());
    }

    // Too long is refused; so is a string whose escaped quotes would overflow the limit.
    // Either way the value kept, quotes escaped, fits the limit.
    [Theory]
    [InlineData("abcdef", 4, "abcd")]
    [InlineData("ab'cd", 5, "ab''c")]
    public void OverlongInputIsRefused(string input, int maxLength, string kept)
    {
      var safe = new SafeString();
      Assert.Throws<UnvalidatedInputException>(() => safe.EncodePrintableString(input, maxLength));
      Assert.Equal(kept, safe.ToString());
    }

    [Theory]
    [InlineData("42", "42")]
    [InlineData("12.34", "12.34")]
    [InlineData(".5", "0.5")]
    public void EncodeDecimalKeepsANumber(string input, string expected)
    {
      var safe = new SafeString();
      Assert.True(safe.EncodeDecimal(input, 5, 2));
      Assert.Equal(expected, safe.ToString());
    }

    // Refused, and the number kept stops at the allowed places; zero places keep no point.
    [Theory]
    [InlineData("12.345", 2, "12.34")]
    [InlineData("12.5", 0, "12")]
    [InlineData("1.2.3", 2, "1.2")]
    public void EncodeDecimalRefusesExtraDecimalPlaces(string input, int decimalPlaces, string kept)
    {
      var safe = new SafeString();
      Assert.Throws<UnvalidatedInputException>(() => safe.EncodeDecimal(input, 5, decimalPlaces));
      Assert.Equal(kept, safe.ToString());
    }

    [Fact]
    public void CustomerIdMustFitInt32()
    {
      var safe = new SafeString();
      Assert.True(safe.EncodeCustomerId("2147483647"));
      Assert.Equal("2147483647", safe.ToString());
      Assert.Throws<UnvalidatedInputException>(() => new SafeString().EncodeCustomerId("2147483648"));
      Assert.Throws<UnvalidatedInputException>(() => new SafeString().EncodeCustomerId(""));
      Assert.Throws<UnvalidatedInputException>(() => new SafeString().EncodeCustomerId("12.5"));
    }

    // Job 19. Expected digests from sha1sum / sha256sum.
    [Fact]
    public void HashesAreLowercaseHex()
    {
      Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Crypto.Sha1Hash("abc"));
      Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Crypto.Sha256Hash("abc"));
    }

    [Fact]
    public void TokensAreFreshAndTheirHashMixesTokenIpAndSalt()
    {
      string token = Crypto.createToken();
      Assert.Matches("^[0-9a-f]{32}$", token);
      Assert.NotEqual(token, Crypto.createToken());
      // SHA-1 of "01" + ip + token[5..] + salt + token
      Assert.Equal("f81b4afde673a5ed9ed12ba2902ed4ceb544af9e", Crypto.createTokenHash("0123456789abcdef", "pepper", "10.0.0.1"));
    }

    [Fact]
    public void ScryptHashMatchesOnlyItsPassword()
    {
      string hash = Crypto.ScryptHash("s3cret");
      string again = Crypto.ScryptHash("s3cret");
      Assert.NotEqual(hash, again);
      Assert.True(Crypto.CompareToScryptHash("s3cret", hash));
      Assert.True(Crypto.CompareToScryptHash("s3cret", again));
      Assert.False(Crypto.CompareToScryptHash("S3cret", hash));
    }

    // Authentication.Authenticate first tries scrypt on stored SHA-1 or plain tokens: no match, no throw.
    [Fact]
    public void ScryptCompareWithALegacyHashIsFalse()
    {
      Assert.False(Crypto.CompareToScryptHash("s3cret", Crypto.Sha1Hash("s3cret")));
    }

    // The standard CRC-32 check value; expected values agree with Python's zlib.crc32.
    [Fact]
    public void Crc32OfKnownBytes()
    {
      Assert.Equal(0xCBF43926u, new Crc32().CalculateCrc(Encoding.ASCII.GetBytes("123456789")));
    }

    // An object is checksummed as its JSON text ("\"123456789\""), and the bytes are big-endian.
    // Text that differs only in a non-ASCII letter checksums differently.
    [Fact]
    public void ComputeCrc32ChecksumsTheJsonBigEndian()
    {
      Assert.Equal(new byte[] { 0x83, 0x59, 0x30, 0x21 }, Crypto.ComputeCrc32("123456789"));
      Assert.NotEqual(Crypto.ComputeCrc32("caf\u00e9"), Crypto.ComputeCrc32("caf\u00e8"));
    }

    // Job 20, as Authentication makes a server token and DataAccess encodes it.
    [Fact]
    public void GeneratedServerTokenPassesEncodeServerToken()
    {
      string token = new UnitTesting().GenerateRandomAlphanumericString(25);
      var safe = new SafeString();
      Assert.True(safe.EncodeServerToken(token));
      Assert.Equal(token, safe.ToString());
      Assert.Matches("^[A-Za-z0-9]{25}$", token);
    }

    // Each generator reaches the last character of its ranges.
    [Fact]
    public void GeneratorsReachTheEndsOfTheirRanges()
    {
      var generate = new UnitTesting();
      Assert.Contains("Z", generate.GenerateRandomAlphabeticString());
      Assert.Contains("z", generate.GenerateRandomAlphabeticString());
      Assert.Contains("9", generate.GenerateRandomAlphanumericString());
      Assert.Contains("9", generate.GenerateRandomEmailAddress(4096));
    }

    [Theory]
    [InlineData("GenerateRandomAlphabeticString", "^[A-Za-z]{64}$")]
    [InlineData("GenerateRandomPrintableString", "^[!-~]{64}$")]
    [InlineData("GenerateRandomEmailAddress", @"^[A-Za-z0-9_&.+-]{48}@lordevan\.com$")]
    public void GeneratorsKeepToTheirCharacters(string generator, string pattern)
    {
      var text = (string)typeof(UnitTesting).GetMethod(generator, new[] { typeof(int) }).Invoke(new UnitTesting(), new object[] { 64 });
      Assert.Matches(pattern, text);
    }

    // Job 17: the stored error row names the method that threw.
    [Fact]
    public void ErrorLogRowNamesTheMethodThatThrew()
    {
      string message = "Pure job failure " + System.Guid.NewGuid().ToString("N");
      try
      {
        throw new System.InvalidOperationException("boom");
      }
      catch (System.Exception ex)
      {
        new ErrorLog<PureJobsTests>().LogError(message, ex);
      }

      System.Data.DataRow row = Assert.Single(TestData.Rows("tblSYRADEXErrorLog", "ErrDesc='" + message + "'"));
      Assert.Equal("ErrorLogRowNamesTheMethodThatThrew", row["ErrProc"]);
    }
  }
}
