using System;
using System.Linq;
using System.Text;

namespace Flow.Common
{
    /// <summary>  Build a serial number with expiry date, product type, number of channels and so on.
    /// </summary>
    public class SerialMaker
    {
        #region Initialize static values here.
        private readonly char[] serial = new char[36];
        private readonly char[] revAlphaMap = "MNPRSTUWXY".ToCharArray();
        #endregion

        #region Produce the serial string
        // Only way to set a serial. Contructor passed requirements.
        public SerialMaker(SerialEnum.Product ProductCharIn,
                           int lowerFeaturesIntIn, int upperFeaturesIntIn,
                           int optionsIntIn, DateTime expiryDateIn,
                           uint supportedChannelsIn)
        {

            char[] lowerFeaturesCharAry;
            char[] upperFeaturesCharAry;
            char[] optionsCharAry;

            int yearTotal;
            int miniStub;
            int productStub;

            // Arrays are of length 28 so all will fit. the result is a total of 8 bytes and made up with 0x7F as the 8th byte
            //Length for adding structure should be 36


            #region Feature code byte picks
            // Lower Feature Bits

            lowerFeaturesCharAry = lowerFeaturesIntIn.ToString("X").ToCharArray();

            AddToSerial(lowerFeaturesCharAry[0], 1);
            AddToSerial(lowerFeaturesCharAry.Length > 1 ? lowerFeaturesCharAry[1] : 'G', 7);

            // Upper Feature Bits 0
            upperFeaturesCharAry = upperFeaturesIntIn.ToString("X").ToCharArray();

            AddToSerial(upperFeaturesCharAry[0], 19);
            AddToSerial(upperFeaturesCharAry.Length > 1 ? upperFeaturesCharAry[1] : 'G', 16);

            int summedFeatures = lowerFeaturesIntIn + upperFeaturesIntIn;

            char[] summedFeaturesCharAry = summedFeatures.ToString("X").ToCharArray(); // "2B".ToCharArray(); eg
            AddToSerial(summedFeaturesCharAry[0], 17);     // char '2'
            AddToSerial(summedFeaturesCharAry[1], 18);	   // char 'B'

            // BUILD OPTIONS , Options contains 10 which is product D
            optionsCharAry = (optionsIntIn.ToString().Length == 1 ? string.Format("0{0}", optionsIntIn.ToString()) : optionsIntIn.ToString("X")).ToCharArray();
            AddToSerial(optionsCharAry[0], 9);		// Char '0'
            AddToSerial(optionsCharAry[1], 12);		// Char 'A'

            // BUILD THE SPLIT DATE INTEGRIFY, WE GET 3 DIGITS FROM THIS CHECK
            int primeNumberIn = RandomPrime();

            string primeNumber = primeNumberIn.ToString();
            if (primeNumber.Length < 2)
            {
                primeNumber = "0" + primeNumber;
            }

            if (primeNumber.Length < 3)
            {
                primeNumber = "0" + primeNumber;
            }

            char[] primeNumberCharAry = primeNumber.ToCharArray();
            AddToSerial(primeNumberCharAry[0], 3);
            AddToSerial(primeNumberCharAry[1], 15);
            AddToSerial(primeNumberCharAry[2], 13);

            #endregion

            #region Date coding
            char[] yearCharAry = AlphaUp(expiryDateIn.Year);
            AddToSerial(yearCharAry[2], 14);	// 0937 Also in standard
            AddToSerial(yearCharAry[3], 2);   // 748  Also in standard

            int iMonth = 89 - expiryDateIn.Month;

            char[] bMonthCharAry = iMonth.ToString("X").ToCharArray();
            AddToSerial(bMonthCharAry[0], 6);   // 4 Also in standard
            AddToSerial(bMonthCharAry[1], 4);   // 5 Also in standard

            int iDay = 77 - expiryDateIn.Day;

            char[] bDayCharAry = iDay.ToString("X").ToCharArray();
            AddToSerial(bDayCharAry[0], 11);    // 1 Also in standard
            AddToSerial(bDayCharAry[1], 5);	    // 8 Also in standard

            // ADD A DATE CHECK, SERIAL CAN BE CHECKED FOR A CRACK BY COMPARING THE SUM BELOW TO THE ORIGINAL SUMMED BYTES
            // OR Y+M+YChecK + D . i.e. 99+02+04+05=110
            yearTotal = Convert.ToInt32(expiryDateIn.ToString("yy")) + expiryDateIn.Month + expiryDateIn.Day;

            char[] dateTotalSumCharAry = yearTotal.ToString("X").ToCharArray();

            AddToSerial(dateTotalSumCharAry[0], 10);  // 7
            AddToSerial(dateTotalSumCharAry[1], 8);   // 6 When added together the date sits in a column together
#endregion

            #region Padding and random letters between the cracks (too sequential to its up to you folks)

            // Build up the ignition end, add 7 chunks on the end!
            Random localRandom = new Random();
            // Get a number between 50 and 254
            miniStub = localRandom.Next(50, 255);

            // The product is the difference between the two stubs
            productStub = miniStub - (int)ProductCharIn;

            char[] miniStubCharAry = miniStub.ToString("X").ToCharArray();
            char[] productTypeCharAry = productStub.ToString("X").ToCharArray();

            AddToSerial(miniStubCharAry[0], 23);
            AddToSerial(miniStubCharAry[1], 21);
            AddToSerial(productTypeCharAry[0], 22);
            AddToSerial(productTypeCharAry[1], 20);
            #endregion

            #region Channel support logic
            // Build and array to put in here containing the no of supported channels.
            char[] supportedChannelsCharAry = CreateChannelsCountChunk(supportedChannelsIn).ToCharArray();
            AddToSerial(supportedChannelsCharAry[0], 24);
            AddToSerial(supportedChannelsCharAry[1], 25);
            AddToSerial(supportedChannelsCharAry[2], 26);
            AddToSerial(supportedChannelsCharAry[3], 27);
            #endregion
            // Fill in the rest!
            FillSerial();
        }

        /// <summary>  returns the final serial
        /// </summary>
        public string Serial
        {
            //Dynamically builds it, if we need to build it. :-)
            get { return SerialScrambler(FinalSerial()); }
        }

        /// <summary>  Discard all but 0- serial number for reference. Pull a less scrambled version
        /// </summary>
        private string QuickPull
        {
            get { return FinalSerial(); }
        }

        /// <summary>  Final format of serial number, 4 in each block, - separated.
        /// </summary>
        private string FinalSerial()
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < serial.Length; i++)
            {
                stringBuilder.Append(serial[i]);

                switch (i)
                {
                    case 3:
                    case 7:
                    case 11:
                    case 15:
                    case 19:
                    case 23:
                    case 27:
                    case 31:
                        stringBuilder.Append('-');
                        break;
                }
            }

            return stringBuilder.ToString();
        }
        #endregion
        #region End execution calcs (controlling expiry date)

        /// <summary>  Alpha shout out for integrity checks
        /// this works
        /// </summary>
        private char[] AlphaUp(int intIn)
        {
            char[] chYearAry = intIn.ToString().ToCharArray();
            string tempYearHold = "";

            foreach (char holdChar in chYearAry)
            {
                int subTrack = 0;
                for (int i = 9; i >= 0; i--)
                {
                    if (System.Convert.ToInt32(holdChar.ToString()) == i)
                    {
                        tempYearHold = string.Concat(tempYearHold, revAlphaMap[subTrack]);
                    }
                    subTrack++;
                }
            }

            return tempYearHold.ToCharArray();
        }

        /// <summary>  Establish a random prime number to seed the integrity checks on the date
        /// </summary>
        private int RandomPrime()
        {
            int foundPrime = 0;
            Random foundPrimeRandom = new Random();
            bool brandNewPrime = false;

            // Position in array - integrity equation to achieve random 3 letters.
            while (brandNewPrime == false)
            {
                foundPrime = foundPrimeRandom.Next(2, 999);
                if (IsPrime(foundPrime))
                {
                    brandNewPrime = true;
                }
            }
            return foundPrime;
        }
        #endregion
        #region Build up with padding and various service routines

        /// <summary>  Add in specific chars to the serial number
        /// </summary>
        private void AddToSerial(char value, int index)
        {
            serial[index] = value;
        }

        /// <summary>  Pad out the remaining random letters between cracks
        /// </summary>
        private void FillSerial()
        {
            Random r = new Random();
            string sRandomStr = "ABCDEFGHJKLMNPQRSTUVWXYZ1234567890";
            char[] chAry = sRandomStr.ToCharArray();

            for (int i = 0; i < 28; i++)
            {
                if (serial[i] == 0)
                {
                    serial[i] = chAry[r.Next(0, chAry.Length)];
                }
            }
        }

        /// <summary>  Determine if a number is actually prime
        /// </summary>
        public static bool IsPrime(int candidate)
        {
            // Test whether the parameter is a prime number.
            if ((candidate & 1) == 0)
            {
                if (candidate == 2)
                    return true;
                else
                    return false;
            }

            // Uses sqaure rather than root
            for (int i = 3; (i * i) <= candidate; i += 2)
            {
                if ((candidate % i) == 0)
                {
                    // Not a prime number
                    return false;
                }
            }
            return (candidate != 1);
        }
        #endregion
        #region Supported channels

        /// <summary>  Number of supported channels facility
        /// First digit (left) must be a multiple of 9 in this and the next
        /// Fourth digit (right) must be a multiple of 9 in this and the next
        /// So if we have 3rd and 4th digits as 10 10 (64,61), we have Twenty seven channels supported. IF its 09 09 (60,60) no channels are supported,
        /// this is the coded value not the actual value.
        /// Coding:
        /// 0-99 supported channels, maximum 99
        /// 100-127 No channels ssupported (security feature, not documented)
        /// 128-255 All channels suported all the time, which is no limit on channels.
        /// </summary>
        private string CreateChannelsCountChunk(uint supportedChannelsIn)
        {
            // Tell folks why they cannot play 100 channels by default ;-P
            // Nice.
            string retVal;

            if (supportedChannelsIn == 0)
            {
                Random noChannelsRandom = new Random();

                int noChannelsOne = noChannelsRandom.Next(100, 127);
                int noChannelsTwo = noChannelsRandom.Next(100, 127);

                retVal = noChannelsOne.ToString("X") + noChannelsTwo.ToString("X");
            }
            else if (supportedChannelsIn > 99)
            {
                Random anyChannelsRandom = new Random();

                int defaultMaxChannelOne = anyChannelsRandom.Next(128, 255);
                int defaultMaxChannelTwo = anyChannelsRandom.Next(128, 255);

                retVal = defaultMaxChannelOne.ToString("X") + defaultMaxChannelTwo.ToString("X"); ;
            }
            else
            {
                char[] chAry = new char[2];
                // 0-99 special range, having a channel number in here forces a recode to order the column byte and the row byte for that number
                // that are obviously 2 digit numbers.
                supportedChannelsIn = Math.Min(supportedChannelsIn, 99);
                chAry = supportedChannelsIn.ToString("00").ToCharArray();

                // Col Byte; First digit
                int chanHoldInt = Convert.ToInt32(chAry[1].ToString()) * 9; // e.g. 7 is number 10 channel wise
                string chanOne = Convert.ToString(chanHoldInt.ToString("X")).PadLeft(2, '0'); // Now that makes: 46

                // Row Byte; Second digit
                // first digit of char array
                var rowByte = Convert.ToInt32(chAry[0].ToString()) * 9;
                string chanTwo = rowByte.ToString("X").PadLeft(2, '0'); // now that makes something else entirely 42/2A, which is 9c.

                // Produce hex-chars
                retVal = chanOne + chanTwo;
            }
            return retVal;
        }
        #endregion
        #region Unscram... eh what?

        /// <summary>  Run last but by no means least scraper to shuffle the chunks of the serial
        /// </summary>
        private string SerialScrambler(string UnscrambledSerialIn)
        {
            int[] aRandomOrderSerial = new int[7];

            Random r = new Random();
            bool wToZHit;

            for (int i = 0; i < 7; i++)
            {
                wToZHit = false;
                do
                {
                    int hold = r.Next(1, 8);
                    if (!aRandomOrderSerial.Any(f => f == hold))
                    {
                        aRandomOrderSerial[i] = hold;
                        wToZHit = true;
                    }
                } while (wToZHit == false);
            }

            // Build up serial number jumble in Character Arrays
            string[] splitSerial = UnscrambledSerialIn.Split('-');
            string[] k = new string[7];

            // Resequence the seven parts into a random order.
            for (int i = 0; i < 7; i++)
            {
                // In char array we must set as - 1 i.e. '1' = '0'
                k[i] = splitSerial[aRandomOrderSerial[i] - 1];
            }

            int increment = 0;
            foreach (string word in k)
            {
                char[] holdWord = word.ToCharArray();

                AddToSerial(holdWord[0], increment++);	//0
                AddToSerial(holdWord[1], increment++);	//1
                AddToSerial(holdWord[2], increment++);	//2
                AddToSerial(holdWord[3], increment++);	//3
            }

            // Establish a character decrementer index i.e. index of 3 'D' == 'A', + 32. After the process, the methodology
            // to uncode a serial when coming in is to take 32 off from the start of the encoding.
            Random localScraperRandom = new Random();
            int randomIndex = localScraperRandom.Next(0, 3);

            string aStr = string.Empty;
            for (int i = 0; i < 7; i++)
            {
                aStr += (aRandomOrderSerial[i] + randomIndex).ToString();
            }

            aStr = string.Concat(aStr, randomIndex);

            // Convert to hex, count chars.
            string holdIt = System.Convert.ToInt32(aStr).ToString("X");

            // Its going to be an odd number so we add in a char to swell it out to 12
            holdIt = holdIt + (holdIt.Length == 6 ? "06" : "7");

            #region CharGroupIterator

            char[] charGroupIteratorHC = holdIt.ToCharArray();
            for (int i = 0; i < 8; i++)
            {
                AddToSerial(charGroupIteratorHC[i], increment++);
            }

            return FinalSerial();
            #endregion
        }
        #endregion
    }
}
