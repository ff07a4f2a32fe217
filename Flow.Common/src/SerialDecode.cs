using System;
using System.Collections.Generic;
using System.Linq;


namespace Flow.Common
{
    /// <summary>  To be used to check a valid serial number. 
    /// Verifies serial number format and if serial is valid returns true
    /// It also pulls the data enocded in the serial number.
    /// </summary>
    public class SerialDecode
    {
        #region Properties
        // expirey is 2099 if no expiry on serial hardware and some other types
        #region Public properties 
        /// <summary>  the serial number. when set via the Serial decode class,
        /// the serial number is then decoded and if valid the data i sset
        /// This is called automatically after serialIn is set,
        /// </summary>
        public string Serial
        {
            get { return _serial; }
            set
            {
                _serial = value;
                DecodeNow(); // Make it decode
            }
        }

        /// <summary>  Is the serial number a valid serial number?
        /// </summary>
        /// 
        public bool IsValid
        {
            get { return isValidSerial; }
        }

        public string SerialStatus
        {
            get { return serialStatus; }
        }

        /// <summary>  do the features expire on this serial number?
        /// if expiry date is 2099 then it doesnt expire, still a valid serial number
        /// </summary>
        public bool SerialExpires
        {
            get { return serialExpires; }
        }

        /// <summary>  expiry date of this serial number
        /// if expiry date is 2099 then it doesnt expire, still a valid serial number
        /// </summary>
        public DateTime SerialExpiry
        {
            get { return serialExpiry; }
        }

        /// <summary>  get the product type of this serial number
        /// 
        /// </summary>
        public SerialEnum.Product Product
        {
            get { return product; }
        }

        /// <summary>  Get the number of channels supported by this serial number
        /// </summary>
        public uint SupportedChannels
        {
            get { return supportedChannels; }
        }

        public bool IsChannelLimit
        {
            get { return !(supportedChannels == 999); }
        }
        #endregion
        #endregion
        #region Members
        private bool isValidSerial;
        private SerialEnum.Product product;
        private bool serialExpires;
        private DateTime serialExpiry;
        private int lowerFeatures, upperFeatures;
        private uint supportedChannels;
        private int options;
        private string serialStatus = "serial number is not valid";
        private string internalStatus = "Beginning serial check. ";
        private readonly List<object> featuresList = new List<object>();
        private readonly char[] revAlphaMap = "MNPRSTUWXY".ToCharArray();
        #endregion
        #region The serial number
        private string _serial = "";

        #endregion
        #region Constructors
        /// <summary>  Constructor, nothing else to do with no serial number passed in
        /// </summary>
        public SerialDecode()
        {
        }

        /// <summary>  if we are passing in a serial number, use this. 
        /// This then uses the private property to decode it, ready to pull data from it
        /// </summary>
        public SerialDecode(string serialIn)
        {
            Serial = serialIn.ToUpper().Trim();
        }
        #endregion
        #region Decode the serial returning data where necesarry
        /// <summary>  Decode the serial number if its 'valid' as in all the checks below pass
        ///  + lenght is correct
        ///  + no invalid characters
        ///  + valid product product passed in from serial number
        ///  + its a prime number
        ///  + year in coded serial is a valid number
        ///  + month in coded serial is a valid number
        ///  + day in coded serial is a valid number
        ///  + sum of year+month+day is equal to that in the serial number
        ///  + expiry date is set
        ///  + The number of supported features is valid (is atleast 2 chars long)
        ///  + Number of options is valid (is atlease 2 chars long)
        ///  + The summed feature bits are what they should be 
        ///  if the serial number is valid after all this then decode the 
        ///  date, find out if the serial expires, get features, options, get product type
        /// </summary>
        protected void DecodeNow()
        {
            // Check length. Simply must be 36 chars when hypens are removed.
            string tempStripped = Serial.Replace("-", "");

            try
            {
                if (tempStripped.Length == 36)
                {
                    internalStatus += "Lenght=PASSED. ";

                    // Serial unscambling get letters into header order and no hypens!
                    char[] serialProcessed = UnscrambleSerial(Serial);

                    // ********** Check for invalid Product chars ********** //
                    int serialByte23AS16 = int.Parse(string.Format("{0}{1}", serialProcessed[23], serialProcessed[21]), System.Globalization.NumberStyles.HexNumber);
                    int serialByte22AS16 = int.Parse(string.Format("{0}{1}", serialProcessed[22], serialProcessed[20]), System.Globalization.NumberStyles.HexNumber);
                    if (IsValidProduct(serialByte23AS16 - serialByte22AS16))
                    {
                        internalStatus += "Valid Product=PASSED. ";

                        // MUST remember this isn't a real prime check, i.e. 93 says its prime but actually isnt.
                        int isPrime = Convert.ToInt32(string.Format("{0}{1}{2}", serialProcessed[3], serialProcessed[15], serialProcessed[13]));
                        if (IsPrime(isPrime))
                        {
                            internalStatus += "Prime Integrity=PASSED. ";

                            int yearHold;
                            int monthHold;
                            int dayHold;

                            // ********* Date Checks ********** //
                            if (DecodeYear(serialProcessed, out yearHold) && DecodeMonth(serialProcessed, out monthHold)
                                && DecodeDay(serialProcessed, out dayHold))
                            {
                                internalStatus += "Date Numeral Integrity=PASSED. ";

                                if (yearHold + monthHold + dayHold ==
                                    int.Parse(string.Format("{0}{1}", serialProcessed[10], serialProcessed[8]), System.Globalization.NumberStyles.HexNumber))
                                {
                                    internalStatus += "Date Expiry Integrity=PASSED. ";

                                    serialExpiry = new DateTime(2000 + yearHold, monthHold, dayHold, 23, 59, 59); ;
                                    serialExpires = (serialExpiry.Year == 2099 ? false : true);

                                    internalStatus += "Date Expiry Integrity=PASSED. ";

                                    // ----------FEATURE CHECKS ----------//
                                    lowerFeatures = serialProcessed[7] == 'G' ? int.Parse(string.Format("{0}", serialProcessed[1]), System.Globalization.NumberStyles.HexNumber) :
                                        int.Parse(string.Format("{0}{1}", serialProcessed[1], serialProcessed[7]), System.Globalization.NumberStyles.HexNumber);
                                    upperFeatures = serialProcessed[16] == 'G' ? int.Parse(string.Format("{0}", serialProcessed[19]), System.Globalization.NumberStyles.HexNumber) :
                                        int.Parse(string.Format("{0}{1}", serialProcessed[19], serialProcessed[16]), System.Globalization.NumberStyles.HexNumber);

                                    options = int.Parse(string.Format("{0}{1}", serialProcessed[9], serialProcessed[12]), System.Globalization.NumberStyles.HexNumber);

                                    if (AnyFeatures && AnyOptions)
                                    {
                                        internalStatus += "Feature / Option Bits Exists=PASSED. ";
                                        if (string.Concat(serialProcessed[17].ToString(), serialProcessed[18].ToString())
                                            == (lowerFeatures + upperFeatures).ToString("X").Substring(0, 2))
                                        {
                                            internalStatus += "Combined Feature Bits Integrity=PASSED. ";

                                            isValidSerial = true;

                                            serialStatus = "serial number is valid";
                                        }
                                    }

                                    // Has this serial number got any supported channel?
                                    int serialByte26AS16 = int.Parse(string.Format("{0}{1}", serialProcessed[26], serialProcessed[27]), System.Globalization.NumberStyles.HexNumber);
                                    int serialByte24AS16 = int.Parse(string.Format("{0}{1}", serialProcessed[24], serialProcessed[25]), System.Globalization.NumberStyles.HexNumber);

                                    if (serialByte26AS16 > 0x7f)  // greater than 127, integrity check on col digit
                                    {
                                        // This serial has no limits on channels supported
                                        supportedChannels = 999;
                                    }
                                    else if (serialByte26AS16 > 99) // greater than 99, integrity check on row digit
                                    {
                                        // This serial has 0 channels supported
                                        supportedChannels = 0;
                                    }
                                    else
                                    {
                                        // This serial hass x channels supported
                                        supportedChannels = Convert.ToUInt32(string.Format("{0}{1}", (serialByte26AS16 / 9), (serialByte24AS16 / 9)));
                                    }
                                }
                            }
                        }
                    }
                }

                _disabledFeatureNames = getDisabledFeatureNames();

                _disabledFeatures = getDisabledFeatures();

            }
            catch (Exception)
            {
            }
        }

        private List<string> _disabledFeatureNames = new List<string>();

        private List<object> _disabledFeatures = new List<object>();

        /// <summary>  Names of the features switched off in the preferences
        /// </summary>
        private List<string> getDisabledFeatureNames()
        {
            FlowPreferences preferences = new FlowPreferences(false);
            string disabledFeatures = preferences.PreferenceKeyString("DisabledFeatures");
            return disabledFeatures.Split(',').ToList();
        }

        /// <summary>  Features of this serial number that are switched off in the preferences
        /// </summary>
        private List<object> getDisabledFeatures()
        {
            List<object> disabledFeatures = new List<object>();
            foreach (var featureItem in GetFeatures)
            {
                if (DisabledFeatureNames.Contains(featureItem.ToString()))
                {
                    disabledFeatures.Add(featureItem);
                }
            }
            return disabledFeatures;
        }

        public List<string> DisabledFeatureNames
        {
            get { return _disabledFeatureNames; }
        }

        public List<object> DisabledFeatures
        {
            get { return _disabledFeatures; }
        }

        /// <summary>  Has this serial number got any features, at least 1?
        /// </summary>
        private bool AnyFeatures
        {
            // If we get to here then its a valid product therefore we can perform this check for any features.
            // pretty lazy I know but there you go .. many other ways of doing this i.e. an array of all feature bits.
            get
            {
                bool hasFeatures = false;
                switch (product)
                {
                    case SerialEnum.Product.B:
                        foreach (SerialEnum.TalmeviaFeatures featureEnumItem in Enum.GetValues(typeof(SerialEnum.TalmeviaFeatures)))
                        {
                            if (HasFeature(featureEnumItem))
                            {
                                hasFeatures = true;
                                featuresList.Add(featureEnumItem);
                            }
                        }
                        break;
                    case SerialEnum.Product.S:
                        foreach (SerialEnum.ST2Features featureEnumItem in Enum.GetValues(typeof(SerialEnum.ST2Features)))
                        {
                            if (HasFeature(featureEnumItem))
                            {
                                hasFeatures = true;
                                featuresList.Add(featureEnumItem);
                            }
                        }
                        break;
                    case SerialEnum.Product.E:
                        foreach (SerialEnum.ElectorFeatures featureEnumItem in Enum.GetValues(typeof(SerialEnum.ElectorFeatures)))
                        {
                            if (HasFeature(featureEnumItem))
                            {
                                hasFeatures = true;
                                featuresList.Add(featureEnumItem);
                            }
                        }
                        break;
                }
                return hasFeatures;
            }
        }

        /// <summary>  Does this serial number have atleast 1 option? 
        /// </summary>
        private bool AnyOptions
        {
            // If we get to here then its a valid product therfore we can preform this check for any features.
            // pretty lazy I know but there you go .. many other ways of doing this i.e. an array of all fature bits.
            get
            {
                bool hasOptions = false;
                switch (product)
                {
                    case SerialEnum.Product.B:
                        foreach (SerialEnum.TalmeviaOptions optionEnumItem in Enum.GetValues(typeof(SerialEnum.TalmeviaOptions)))
                        {
                            if (HasOption(optionEnumItem))
                            {
                                hasOptions = true;
                            }
                        }
                        break;
                    case SerialEnum.Product.S:
                        foreach (SerialEnum.ST2Options optionEnumItem in Enum.GetValues(typeof(SerialEnum.ST2Options)))
                        {
                            if (HasOption(optionEnumItem))
                            {
                                hasOptions = true;
                            }
                        }
                        break;
                    case SerialEnum.Product.E:
                        foreach (SerialEnum.ElectorOptions optionEnumItem in Enum.GetValues(typeof(SerialEnum.ElectorOptions)))
                        {
                            if (HasOption(optionEnumItem))
                            {
                                hasOptions = true;
                            }
                        }
                        break;
                }
                return hasOptions;
            }
        }

        /// <summary>  Does this serial number have the feature specified.
        /// the check determines if the bit bIndexOut is set, meaning its a feature, then returns true/ false
        /// </summary>
        public bool HasFeature(object featureIn)
        {

            var j = (int)featureIn;

            if (j > 128)
            {
                // do the check on upper billion. 
                return (upperFeatures & (1 << IndexInBinary(j - 128))) == 0 ? false : true;
            }
            else
            {
                // do the check on lower billion.
                return (lowerFeatures & (1 << IndexInBinary(j))) == 0 ? false : true;
            }
        }
        /// <summary>  Does this serial number have the option specified.
        /// the check determines if the bit bIndexOut is set, meaning its a option, then returns true/ false
        /// largely the same as the above but it just returns option codes (same as features but less of them)
        /// </summary>
        public bool HasOption(object optionIn)
        {
            var j = (int)optionIn;
            return (options & (1 << IndexInBinary(j))) == 0 ? false : true;
        }

        public int GetOption
        {
            get { return options; }
        }

        public string GetProductName
        {
            get
            {

                string pName = string.Empty;
                switch (product)
                {
                    case SerialEnum.Product.B:
                        switch (options)
                        {
                            case 2:
                                pName = "Talmevia";
                                break;
                            case 4:
                                pName = "Brand-it";
                                break;
                            default:
                                pName = "No Product Found For This Serial";
                                break;
                        }
                        break;
                    case SerialEnum.Product.S:
                        switch (options)
                        {
                            case 2:
                                pName = "Super Ticker";
                                break;
                            case 4:
                                pName = "Tick-it";
                                break;
                            default:
                                pName = "No Product Found For This Serial";
                                break;
                        }
                        break;
                    default:
                        pName = "No Product Found For This Serial";
                        break;
                }

                return pName;
            }
        }

        /// <summary>  Gets the option as a string
        /// </summary>
        public string GetOptionString
        {
            get
            {
                // Do it via the Enum
                var status = string.Empty;
                switch (Product)
                {
                    case SerialEnum.Product.B:
                        status = ((SerialEnum.TalmeviaOptions)Enum.ToObject(typeof(SerialEnum.TalmeviaOptions), options)).ToString();
                        break;
                    case SerialEnum.Product.S:
                        status = ((SerialEnum.ST2Options)Enum.ToObject(typeof(SerialEnum.ST2Options), options)).ToString();
                        break;
                    case SerialEnum.Product.E:
                        break;
                }
                return status;
            }
        }

        /// <summary>  Returns a list of the features as system objects, object we can use 'switch' on
        /// </summary>
        public List<object> GetFeatures
        {
            get { return featuresList; }
        }

        /// <summary>  Returns a string list of the features as 
        /// </summary>
        public string GetFeaturesString
        {
            get
            {
                var retVal = string.Empty;
                switch (Product)
                {
                    case SerialEnum.Product.B:
                        foreach (var featureEnumItem in GetFeatures)
                        {
                            retVal += ((SerialEnum.TalmeviaFeatures)Enum.ToObject(typeof(SerialEnum.TalmeviaFeatures), featureEnumItem)).ToString();
                            retVal += ", ";
                        }
                        break;
                    case SerialEnum.Product.S:
                        foreach (var featureEnumItem in GetFeatures)
                        {
                            retVal += ((SerialEnum.ST2Features)Enum.ToObject(typeof(SerialEnum.ST2Features), featureEnumItem)).ToString();
                            retVal += ", ";
                        }
                        break;
                }
                return retVal.Length >= 2 ? retVal.Substring(0, retVal.Length - 2) : retVal;
            }
        }
        #endregion

        #region Service routines, internal calcs and unscrambling
        /// <summary>  Index of the decimal number that is a binary number passed in 
        /// </summary>
        private int IndexInBinary(int bIN)
        {
            // Works on any binary number greater than 1
            // Returns -1 if not found
            string ss = "1,2,4,8,16,32,64,128,255";
            string[] ssb = ss.Split(',');
            for (int i = 0; i < 8; i++)
            {
                if (Convert.ToInt32(ssb[i]) == bIN)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>  Determine if this serial number has a valid product type
        /// </summary>
        private bool IsValidProduct(int productEnumIntIn)
        {
            bool isValidProduct = false;
            foreach (SerialEnum.Product prodEnumItem in Enum.GetValues(typeof(SerialEnum.Product)))
            {
                if ((int)prodEnumItem == productEnumIntIn)
                {
                    isValidProduct = true;
                    product = prodEnumItem;
                }
            }
            return isValidProduct;
        }

        /// <summary>  Determine if a number is a prime
        /// </summary>
        private bool IsPrime(int candidate)
        {
            // Test whether the parameter is a prime number.
            if ((candidate & 1) == 0)
            {
                if (candidate == 2)
                    return true;
                else
                    return false;
            }
            // Note:
            // ... This version was changed to test the square.
            // ... Original version tested against the square root.
            // ... Also we exclude 1 at the very end.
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

        /// <summary>  decode the year
        /// </summary>
        private bool DecodeYear(char[] serialIn, out int yearHoldIn)
        {
            char[] swapAry = new char[2] { serialIn[14], serialIn[2] };
            string tempYearHold = "";

            foreach (char holdChar in swapAry)
            {
                int subTrack = 0;
                for (int i = 9; i >= 0; i--)
                {
                    if (revAlphaMap[i] == holdChar)
                    {
                        tempYearHold += subTrack.ToString();
                    }
                    subTrack++;
                }
            }

            return int.TryParse(tempYearHold, out yearHoldIn);
        }

        /// <summary>  decode the the month
        /// </summary>
        private bool DecodeMonth(char[] serialIn, out int monthHoldIn)
        {
            bool retValue = int.TryParse(string.Format("{0}{1}", serialIn[6], serialIn[4]),
                                          System.Globalization.NumberStyles.HexNumber,
                                          null,
                                          out monthHoldIn);
            monthHoldIn = 89 - monthHoldIn;
            if (retValue == false || monthHoldIn < 1 || monthHoldIn > 12)
            {
                return false;
            }
            return true;
        }

        /// <summary>  decode he day
        /// </summary>
        private bool DecodeDay(char[] serialIn, out int dayHoldIn)
        {
            bool retValue = int.TryParse(string.Format("{0}{1}", serialIn[11], serialIn[5]),
                                          System.Globalization.NumberStyles.HexNumber,
                                          null,
                                          out dayHoldIn);
            dayHoldIn = 77 - dayHoldIn;
            if (retValue == false || dayHoldIn < 1 || dayHoldIn > 31)
            {
                return false;
            }
            return true;
        }

        /// <summary>  Unscramble this serial number
        /// </summary>
        private char[] UnscrambleSerial(string serialIn)
        {
            // Split into 7 sections
            string[] splitSerial = serialIn.Split('-');

            // Make serial number with no hypens and jsut one long char string
            char[] charCheckSerial = serialIn.Replace("-", "").ToCharArray();
            string hexBit = string.Empty;

            int loopEnd = charCheckSerial[(charCheckSerial.Length - 1)] == '7' ? charCheckSerial.Length - 1 : charCheckSerial.Length - 2;

            for (int j = 28; j < loopEnd; j++)
            {
                hexBit += charCheckSerial[j];
            }

            int iHexBitNo = int.Parse(hexBit, System.Globalization.NumberStyles.HexNumber);

            // Convert to char array, last char is the decrement number
            char[] bCyleChunk = iHexBitNo.ToString().ToCharArray();

            int byCyleDecNo = (int)Char.GetNumericValue(bCyleChunk[(bCyleChunk.Length - 1)]);
            for (int i = 0; i < (bCyleChunk.Length) - 1; i++)
            {
                bCyleChunk[i] = Convert.ToChar(Convert.ToUInt32(bCyleChunk[i]) - byCyleDecNo);
            }

            // We're left with the first 7 chars unchanged, these tell wat order the sections came.

            // Order the seven chunks into what they originally to be 1-2-3-4-5-6-7.
            string[] aSortedSerial = new string[7];

            for (int i = 0; i < 7; i++)
            {
                aSortedSerial[(int)Char.GetNumericValue(bCyleChunk[i]) - 1] = splitSerial[i];
            }

            // The below should be unscrambled seriial code now.
            char[] serialProcessed = new char[28];

            int track = 0;
            for (int i = 0; i < 7; i++)
            {
                char[] holdWord = aSortedSerial[i].ToCharArray();
                for (int j = 0; j < 4; j++)
                {
                    serialProcessed[track++] = holdWord[j];
                }
            }
            return serialProcessed;
        }

        /// <summary>  Quick pull less the unscrambel process.
        /// This is not passed back out to console etc BUT its good for debugging, not used in any main code.
        /// Used for Unit tests, development and so on.  
        /// </summary>
        private string QuickPull(char[] serialArrayIn)
        {
            string retVal = "";

            for (int i = 0; i < serialArrayIn.Length; i++)
            {
                retVal = string.Concat(retVal, serialArrayIn[i]);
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
                        retVal += "-";
                        break;
                    default:
                        continue;
                }
            }
            return retVal;
        }
        #endregion
    }
}
