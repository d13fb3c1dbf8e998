using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace com.lordevan.Rows
{
    /// <summary>
    /// This class holds the result of the last Encode call. Each call overwrites it, and ToString
    /// returns it.
    /// </summary>
    public class SafeString
    {
        #region Fields (1) 

        private string _safeString;

        #endregion Fields 

        #region Constructors (1) 

        public SafeString()
        {
            // The value starts empty, so ToString before any Encode call returns "" rather than
            // null.
            _safeString = "";
            
        }

        #endregion Constructors 

        #region Methods (19) 


        //
        // I created this generic encoder to make it easier to update
        // the other encoders and ensure that they were performing in
        // a similar manner.
        //
        protected bool Encode(String input, int maxLength, String substitutions)
        {
            // A maxLength of 0 or less means no limit. If the input is cut or still holds
            // disallowed characters, _safeString is set first and then UnvalidatedInputException
            // is thrown. A normal return is therefore always true.
            bool hasInvalidSubstitutions = false;
            bool wasTruncated = false;
            String interimString = (String.IsNullOrEmpty(input) ? "" : input);
            Regex quote = new Regex("'");

            //
            // validate max length of string (prevent users from DoSing us)
            //
            if (interimString.Length > maxLength && maxLength > 0)
            {
                interimString = interimString.Substring(0, maxLength);
                wasTruncated = true;
            }

            //
            // Preprocess to shorten the string proactively
            //
            int matches = quote.Matches(interimString).Count;
            if (matches > 0)
            {
                // When the quotes alone would fill the limit, the string is dropped. With no limit
                // (0), this branch is skipped and the string is left whole.
                if (maxLength - matches > 0)
                {
                    if (interimString.Length > maxLength - matches)
                    {
                        interimString = interimString.Substring(0, maxLength - matches);
                        wasTruncated = true;
                    }
                }
                else if (maxLength > 0)
                {
                    interimString = "";
                }
            }

            //
            // Escape single quotes
            //
            interimString = interimString.Replace("'", "''");

            //
            // Remove unapproved characters and report back any characters that invalidated the input
            //
            if (!String.IsNullOrEmpty(substitutions))
            {
                Regex regex = new Regex(substitutions);
                interimString = regex.Replace(interimString, "");
                // The count is taken after the replace. For the single-character classes used here
                // it is always zero, so disallowed characters are dropped rather than rejected.
                hasInvalidSubstitutions = regex.Matches(interimString).Count > 0;
            }
            
            //
            // throw exception if the string contains values that are not approved
            //
            _safeString = interimString;
            // _safeString is assigned before the throw, so a caller that catches the exception can
            // still read the trimmed value. EncodeDecimal relies on this.
            if (hasInvalidSubstitutions | wasTruncated)
            {
                throw new UnvalidatedInputException();
            }
            return (!hasInvalidSubstitutions && !wasTruncated);
        }

        //
        // EncodeAlphabetic
        //
        //    Description:  Encodes data only containing alphabetic letters.
        //    Notes      :
        //
        public Boolean EncodeAlphabetic(String input, int maxLength)
        {
            String regex = "[^A-Za-z]";
            return Encode(input, maxLength, regex);
        }

        public Boolean EncodeAlphabetic(String input)
        {
            // A length of 0 means no length limit.
            return EncodeAlphabetic(input, 0);
        }

        //
        // EncodedNumeric
        //
        //    Description:  Encodes data only containing numeric values (0-9) and decimal points.
        //    Notes      :  Does not include a negative sign.
        //
        public Boolean EncodeNumeric(String input, int maxLength)
        {
            String regex = "[^0-9\\.]";
            return Encode(input, maxLength, regex);
        }

        public Boolean EncodeNumeric(String input)
        {
            return EncodeNumeric(input, 0);
        }

        //
        // EncodeDecimal
        //
        //    Description:  Encodes data containing numeric values (0-9) and a decimal point if specified.
        //    Notes      :  To include a decimal point, set the DecimalPlaces value to a value greater than 0.  If a decimal
        //                  is present in the input the decimal place value determines how many numeric values will be lost and
        //                  discarded after the decimal point.
        //
        public Boolean EncodeDecimal(String input, int maxLength, int decimalPlaces)
        {
            char[] delim = new char[1] { '.' };
            // The input must not be null, because Split runs before any check.
            String[] pieces = input.Split(delim);

            try
            {
                switch (pieces.Length)
                {
                    case 1:
                        EncodeNumeric(input, maxLength);
                        break;
                    case 2:
                        String safeString = "";
                        bool isInvalid = false;
                        try
                        {
                            // The integer part is limited by maxLength and the fraction by
                            // decimalPlaces. Both calls run even if the first throws, so each part
                            // lands in _safeString.
                            EncodeNumeric(pieces[0], maxLength); 
                        }
                        catch (UnvalidatedInputException)
                        {
                            isInvalid = true;
                        }

                        // The integer part is copied out before the second call overwrites
                        // _safeString.
                        safeString = _safeString;

                        try
                        {
                            EncodeNumeric(pieces[1], decimalPlaces);
                        }
                        catch (UnvalidatedInputException)
                        {
                            isInvalid = true;
                        }

                        if (decimalPlaces <= 0)
                        {
                            // A decimalPlaces of 0 or less imposes no limit inside EncodeNumeric,
                            // so any fraction digits are treated as invalid here. For example,
                            // "12.5" with 0 places leaves "12" and throws.
                            isInvalid = isInvalid || pieces[1].Length > 0;
                        }
                        else if (!String.IsNullOrEmpty(safeString))
                        {
                            if (!String.IsNullOrEmpty(_safeString))
                            {
                                safeString += "." + _safeString;
                            }
                            else
                            {
                                // For example, "12." with 2 places yields "12.".
                                safeString += ".";
                            }
                        }
                        else if (!String.IsNullOrEmpty(_safeString))
                        {
                            // For example, ".25" with 2 places yields "0.25".
                            safeString = "0." + _safeString;
                        }

                        _safeString = safeString;

                        if (isInvalid)
                        {
                            throw new UnvalidatedInputException("Too many decimal points");
                        }
                        break;
                    default:
                        // With three or more parts, the first two are encoded to set _safeString
                        // and the rest are discarded. For example, "1.2.3" leaves "1.2" and then
                        // throws.
                        EncodeDecimal(pieces[0] + "." + pieces[1], maxLength, decimalPlaces);
                        throw new UnvalidatedInputException("Too many decimal points");
                }
            }
            catch (UnvalidatedInputException)
            {
                // Every failure surfaces with the message "EncodeNumeric", replacing the inner
                // message.
                throw new UnvalidatedInputException("EncodeNumeric");
            }

            return true;
        }

        //
        // EncodedAlphanumeric
        //
        //    Description:  Encodes data containing only alphanumeric values (a-zA-Z0-9).
        //    Notes:        I'm not sure if SQL is case insensitive and want to err on the side
        //                  of caution then either A) don't allow SQL calls to be case insensitive
        //                  or B) allow alpha wild cards to be lower and upper case.
        //                  I went with B.  If someone wants to save an empty string please don't
        //                  call this and pass ""!  Call EncodeNothing() and store "".
        //
        public Boolean EncodeAlphanumeric(String input, int maxLength)
        {
            String regex = "[^A-Za-z0-9]";
            return Encode(input, maxLength, regex);
        }

        public Boolean EncodeAlphanumeric(String input)
        {
            return EncodeAlphanumeric(input, 0);
        }

        //
        // EncodeEmail
        //
        //    Description:  Encodes email data (only allows alphanumeric, @, -, _, ., +, &)
        //    Notes      :
        //
        public Boolean EncodeEmail(String input, int maxLength)
        {
            // \w also admits digits, underscore and non-ASCII letters.
            String regex = @"[^\w\d@\-_\.\+&]";
            return Encode(input, maxLength, regex);
        }

        public Boolean EncodeEmail(String input)
        {
            return EncodeEmail(input, 0);
        }

        //
        // EncodePrintableString
        //
        //    Description:  This method restricts input to only include printable characters.  That is,
        //                  characters from the ASCII chart with decimal values 32-126.
        //    Notes      :  ASCII decimal values 32-126 are the space and the printable characters on
        //                  the ASCII chart.
        //
        public Boolean EncodePrintableString(String input, int maxLength)
        {
            // The class spans space through tilde, so tabs, CR and LF are removed.
            String regex = "[^ -~]";
            return Encode(input, maxLength, regex);
        }

        public Boolean EncodePrintableString(String input)
        {
            return EncodePrintableString(input, 0);
        }

        //
        // It is important to use this method when returning this value to the user.  Otherwise,
        // there is a risk that CR/LFs will be concatenated to induce a header disclosure or cross-
        // site scripting attack.
        //
        public override string ToString()
        {
            return _safeString;
        }

        public Boolean EncodeNoChanges(String input)
        {
            // No filtering is applied. A null input is stored as is, so ToString can then return
            // null.
            _safeString = input;

            return true;
        }

        public Boolean EncodeUsername(String input)
        {
            return EncodePrintableString(input, 50);
        }

        public Boolean EncodeHashedPassword(String input)
        {
            // The input is lowercased before filtering. A null input throws from ToLower.
            return EncodeAlphanumeric(input.ToLower(), 200);
        }

        public Boolean EncodeCustomerId(String input)
        {
            // maxIntLength is 10, the digit count of 2147483647. Longer input is cut, and Encode
            // throws before the range check.
            int maxIntLength = Int32.MaxValue.ToString().Length;
            Boolean value = EncodeNumeric(input, maxIntLength);
            long id;

            // The value is parsed as a long so that 10-digit values above Int32.MaxValue, such as
            // "9999999999", parse and are rejected by the range test instead of overflowing. An
            // empty result or "1.5" fails TryParse and throws.
            if (!Int64.TryParse(ToString(), out id) || id > Int32.MaxValue || id < 0)
            {
                throw new UnvalidatedInputException();
            }

            return value;
        }

        public Boolean EncodeAuthenticationToken(String input)
        {
            return EncodeAlphanumeric(input.ToLower(), 300);
        }

        public Boolean EncodeCustomerName(String input)
        {
            return EncodePrintableString(input.ToLower(), 300);
        }

        public Boolean EncodeCaltevexIdentifier(String input)
        {
            return EncodePrintableString(input.ToLower(), 50);
        }

        public Boolean EncodeFriendlyName(String input)
        {
            return EncodePrintableString(input, 50);
        }

        public Boolean EncodeServerToken(String input)
        {
            return EncodeAlphanumeric(input, 50);
        }

        public Boolean EncodeSql(String input)
        {
            return EncodePrintableString(input, Int32.MaxValue);
        }

        public String SqlSafe(String input)
        {
            SafeString quick = new SafeString();
            // A fresh instance leaves this object's value untouched. With an Int32.MaxValue limit
            // nothing is cut, so the result is the input with quotes doubled and non-printable
            // characters dropped. Null yields "".
            quick.EncodePrintableString(input, Int32.MaxValue);

            return quick.ToString();
        }

        #endregion Methods 
    }
}
