/*
 * Produces random test data from a single lazily created Random per instance: decimals, and
 * strings drawn from arbitrary char codes, printable codes, letters, letters and digits, or an
 * email-like pattern. The parameterless overloads use GenerationLength as the length. The letter,
 * alphanumeric and email generators build output one character at a time from GenerateRandomString
 * and GenerateRandomNumber. Digits come from truncating a decimal in the 0 to 10 range to an int.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Text;

namespace com.lordevan.Rows
{
    public class UnitTesting
    {
        #region Fields (3) 

        /// <summary>
        /// Backing field for _random; null until first use.
        /// </summary>
        private Random __random;
        public const int GenerationLength = 1024;
        public const int Loops = 30;

        #endregion Fields 

        #region Properties (1) 

        /// <summary>
        /// Created once and reused, so every generator on this instance draws from one sequence
        /// instead of reseeding on each call.
        /// </summary>
        private Random _random
        {
            get
            {
                if (__random == null)
                {
                    __random = new Random();
                }

                return __random;
            }
        }

        #endregion Properties 

        #region Methods (10) 

        // Public Methods (10) 

        public decimal GenerateRandomNumber(decimal maxValue)
        {
            // Scales maxValue by NextDouble's fraction in [0, 1); for example, 10 * 0.73 gives
            // 7.3, which callers casting to int turn into the digit 7.
            return maxValue * Convert.ToDecimal(_random.NextDouble());
        }

        public decimal GenerateRandomNumber()
        {
            return GenerateRandomNumber(Int64.MaxValue);
        }

        public String GenerateRandomString(int maxLength, int minValue, int maxValue)
        {
            StringBuilder builder = new StringBuilder("");

            // A maxLength of zero or less skips the loop and returns an empty string.
            for (long counter = 0; counter < maxLength; counter++)
            {
                // Random.Next excludes maxValue, so each char code falls in minValue to maxValue -
                // 1; for example, 33 and 127 give codes 33 through 126.
                builder.Append((char)_random.Next(minValue, maxValue));
            }

            return builder.ToString();
        }

        public String GenerateRandomString(int maxLength)
        {
            // Codes range over 0 through 65534 because the upper bound is exclusive.
            return GenerateRandomString(maxLength, 0, 65535);
        }

        public String GenerateRandomString()
        {
            return GenerateRandomString(GenerationLength, 0, 65535);
        }

        public String GenerateRandomPrintableString(int maxLength)
        {
            return GenerateRandomString(maxLength, 33, 127);
        }

        public String GenerateRandomPrintableString()
        {
            return GenerateRandomPrintableString(GenerationLength);
        }

        public String GenerateRandomAlphabeticString(int maxLength)
        {
            StringBuilder builder = new StringBuilder("");

            for (long counter = 0; counter < maxLength; counter++)
            {
                // An even split: a draw above .5 picks an uppercase letter from codes 65–90,
                // otherwise a lowercase one from 97–122.
                if (_random.NextDouble() > .5)
                {
                    builder.Append(GenerateRandomString(1, 65, 91));
                }
                else
                {
                    builder.Append(GenerateRandomString(1, 97, 123));
                }
            }

            return builder.ToString();
        }

        public String GenerateRandomAlphabeticString()
        {
            return GenerateRandomAlphabeticString(GenerationLength);
        }

        public String GenerateRandomAlphanumericString(int maxLength)
        {
            StringBuilder builder = new StringBuilder("");

            for (long counter = 0; counter < maxLength; counter++)
            {
                // Half the time one letter, otherwise a digit from truncating
                // GenerateRandomNumber(10).
                if (_random.NextDouble() < .5)
                {
                    builder.Append(GenerateRandomAlphabeticString(1));
                }
                else
                {
                    builder.Append((int)GenerateRandomNumber(10));
                }
            }

            return builder.ToString();
        }

        public String GenerateRandomAlphanumericString()
        {
            return GenerateRandomAlphanumericString(GenerationLength);
        }

        public String GenerateRandomEmailAddress(int maxLength)
        {
            String name = "";
            // possible middleMan strings in an email address
            String[] middleMen = { "_", "-", "&", ".", "+" };

            // One character is added per iteration, for maxLength - 16 iterations: the default
            // 1024 yields 1008 name characters, and a maxLength of 16 or less yields none.
            for (long counter = 0; counter < maxLength - 16; counter++)
            {
                // There is a high likelihood that the email username will contain alphabetic letters
                if (_random.NextDouble() < .8)
                {
                    // Letters are chosen with probability .8.
                    name = name + GenerateRandomAlphabeticString(1);
                }
                else // There is a smaller chance to generate a numeric
                {
                    // There is a lower chance that a random numbe cwill be placed in the username
                    if (_random.NextDouble() < .9)
                    {
                        // Digits take a .9 share of the remaining .2, about .18 overall, which
                        // leaves about .02 for the middleMen characters.
                        name = name + (int)GenerateRandomNumber(10);
                    }
                    else // A very small chance that a strange character will be added
                    {
                        int index = (int)GenerateRandomNumber(5);

                        // Cases 0–3 pick the matching middleMen entry; default covers index 4, the
                        // plus sign.
                        switch (index)
                        {
                            case 0:
                                name = name + middleMen[0];
                                break;
                            case 1:
                                name = name + middleMen[1];
                                break;
                            case 2:
                                name = name + middleMen[2];
                                break;
                            case 3:
                                name = name + middleMen[3];
                                break;
                            default:
                                name = name + middleMen[4];
                                break;
                        }
                    }
                }
            }

            // The appended domain is 13 characters, so the total is maxLength - 3 when maxLength
            // exceeds 16; the default gives 1021.
            name = name + "@lordevan.com";

            return name;
        }

        public String GenerateRandomEmailAddress()
        {
            return GenerateRandomEmailAddress(GenerationLength);
        }

        #endregion Methods 
    }
}
