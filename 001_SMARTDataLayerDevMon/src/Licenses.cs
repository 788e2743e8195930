/*
 * License entity for an account, plus the logic that validates its key. A stored LicenseKey is
 * AES-encrypted text. DecodeLicenseKey decrypts it through the nested Crypto class, parses
 * fixed-width fields, and returns a LicenseResponse with validity, device count, period and a
 * message graded by days left. GetLicense and GetDeviceCount each read only the first license of
 * an account. CheckDeviceLicense adds a tolerance to that count before asking a database function
 * about one device.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using System;
    using System.Text;
    using System.Security.Cryptography;
    using System.IO;

    public class Licenses : XPLiteObject
    {
        /// <summary>
        /// Result of decoding a key. Its type is ERR, WARN, INFO or OK. startDay and endDay stay at
        /// DateTime's default when decoding stops before the dates are parsed.
        /// </summary>
        public class LicenseResponse
        {
            public bool isValid = false;
            public int deviceCount = 0;
            public string message;
            public string type;
            public DateTime startDay;
            public DateTime endDay;
        }
        public Licenses(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fLicenseId;
        [Key(true)]
        public int LicenseId
        {
            get { return fLicenseId; }
            set { SetPropertyValue<int>(nameof(LicenseId), ref fLicenseId, value); }
        }

        Accounts fAccountId;
        [Association(@"LicensesReferencesAccounts")]
        public Accounts AccountId
        {
            get { return fAccountId; }
            set { SetPropertyValue<Accounts>(nameof(AccountId), ref fAccountId, value); }
        }

        string fLicenseKey;
        [Size(500)]
        public string LicenseKey
        {
            get { return fLicenseKey; }
            set { SetPropertyValue<string>(nameof(LicenseKey), ref fLicenseKey, value); }
        }

        DateTime fCreateTime;
        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }

        DateTime fStartDay;
        public DateTime StartDay
        {
            get { return fStartDay; }
            set { SetPropertyValue<DateTime>(nameof(StartDay), ref fStartDay, value); }
        }

        DateTime fEndDay;
        public DateTime EndDay
        {
            get { return fEndDay; }
            set { SetPropertyValue<DateTime>(nameof(EndDay), ref fEndDay, value); }
        }

        int fDeviceCount;
        public int DeviceCount
        {
            get { return fDeviceCount; }
            set { SetPropertyValue<int>(nameof(DeviceCount), ref fDeviceCount, value); }
        }

        string fOrderNumber;
        [Size(500)]
        public string OrderNumber
        {
            get { return fOrderNumber; }
            set { SetPropertyValue<string>(nameof(OrderNumber), ref fOrderNumber, value); }
        }
        /// <summary>
        /// Walks from the device through the store and company to the account id, so none of those
        /// references may be null.
        /// </summary>
        public static bool CheckDeviceLicense(Session session, Devices device)
        {
            var deviceCount = GetDeviceCount(session, device.StoreId.CompanyId.AccountId.AccountId);
            // Adds ten percent, rounded down by integer division. For example, 25 licensed devices
            // allow 27, and any count below 10 gets no extra.
            deviceCount = deviceCount + deviceCount / 10;

            // The SQL function receives the allowed count and the device id. A null or DBNull
            // result counts as not licensed, and any other result must be a bit value for the cast
            // to bool.
            string query = string.Format("SELECT dbo.CheckDeviceLicense({0}, {1})", deviceCount, device.DeviceId);
            var result = session.ExecuteScalar(query);

            if (result == null || result == DBNull.Value)
                return false;

            return (bool)result;
        }

        public static int GetDeviceCount(Session session, int accountId)
        {
            int deviceCount = 0;

            var xpcLicenses = new XPCollection<Licenses>(session);
            // Only the first license that matches the account is decoded. With several licenses,
            // the count comes from whichever one the query returns first.
            xpcLicenses.Criteria = CriteriaOperator.Parse("AccountId = ?", accountId);

            // Count loads the collection. No license, or a key that fails validation, yields zero.
            if (xpcLicenses == null || xpcLicenses.Count == 0)
                return deviceCount;

            var license = xpcLicenses[0];
            var r = Licenses.DecodeLicenseKey(license.AccountId, license.LicenseKey);
            if (r.isValid)
                deviceCount = deviceCount + r.deviceCount;

            return deviceCount;
        }
        public static LicenseResponse GetLicense(Accounts account)
        {
            // An account without licenses gets the same unregistered ERR response that an empty
            // key produces.
            if (account.LicensesCollection.Count == 0)
                return new LicenseResponse() { isValid = false, deviceCount = 0, message = "Application is not registered. Please enter the license key in settings!", type = "ERR" };

            return DecodeLicenseKey(account, account.LicensesCollection[0].LicenseKey);
        }

        /// <summary>
        /// The decrypted text must be exactly 37 characters long. Positions 5 to 14 hold the
        /// account id, 15 to 24 the device count, 25 to 32 the start date as yyyyMMdd, and 33 to 36
        /// the period in days. The first five characters are not read.
        /// </summary>
        public static LicenseResponse DecodeLicenseKey(Accounts account, string tokenKeyCrypt)
        {
            if (string.IsNullOrEmpty(tokenKeyCrypt))
                return new LicenseResponse() { isValid = false, deviceCount = 0, message = "Application is not registered. Please enter the license key in settings!", type = "ERR" };

            // Decryption throws instead of returning ERR when the stored text is not valid Base64
            // or does not decrypt with the derived key.
            var tokenKey = Licenses.Crypto.DecryptStringAES(tokenKeyCrypt);

            if (tokenKey.Length != 37)
                return new LicenseResponse() { isValid = false, deviceCount = 0, message = "Invalid key !", type = "ERR" };

            string tennantId = tokenKey.Substring(5, 10).Trim().ToUpper();
            // Convert.ToInt32 and int.Parse throw FormatException on non-numeric fields, so only a
            // malformed start date is reported as an ERR response.
            if (Convert.ToInt32(tennantId) != account.AccountId)
            {
                return new LicenseResponse() { isValid = false, deviceCount = 0, message = "License invalid for this account!", type = "ERR" };
            }

            var deviceCount = int.Parse(tokenKey.Substring(15, 10).Trim().ToUpper());
            DateTime startDay;
            if (!DateTime.TryParseExact(tokenKey.Substring(25, 8), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out startDay))
            {
                return new LicenseResponse() { isValid = false, deviceCount = Convert.ToInt32(deviceCount), message = "Invalid key !", type = "ERR" };
            }

            var licensePeriod = Convert.ToInt32(tokenKey.Substring(33, 4));

            
            // Days left equal the period minus the whole days elapsed since the start, with
            // elapsed time truncated. For a 365-day license, a start 300 days ago leaves 65 (OK),
            // 340 days ago leaves 25 (INFO), 362 days ago leaves 3 (WARN), and 366 days ago gives
            // -1 (expired). On day 365 the value is 0, which is still valid.
            var daysToExp = licensePeriod - DateTime.Now.Subtract(startDay).Days;
            // endDay is filled in even for expired keys, so it is available alongside the expiry
            // message.
            var endDay = startDay.AddDays(licensePeriod);

            var r = new LicenseResponse() { startDay = startDay, endDay = endDay, deviceCount = deviceCount };
            if (daysToExp < 0)
            {
                r.isValid = false;
                r.message = "License is expired.";
                r.type = "ERR";
            }
            else if (daysToExp < 5)
            {
                r.isValid = true;
                r.message = string.Format("{0} day(s) until license expires for {1} device(s).", daysToExp, deviceCount);
                r.type = "WARN";
            }
            else if (daysToExp < 30)
            {
                r.isValid = true;
                r.message = string.Format("{0} day(s) until license expires for {1} device(s).", daysToExp, deviceCount);
                r.type = "INFO";
            }
            else
            {
                r.isValid = true;
                r.message = "License OK";
                r.type = "OK";
            }

            return r;
        }

        /// <summary>
        /// Symmetric AES helpers used for license keys. The one-argument overloads use
        /// SharedSecretKey. Encryption and decryption must share both the secret and _salt for text
        /// to round-trip.
        /// </summary>
        public static class Crypto
        {
            public static string SharedSecretKey = "YOUR_SHARED_SECRET_KEY";

            // Salt used when deriving the key from the shared secret
            private static byte[] _salt = Encoding.ASCII.GetBytes("YOUR_SALT_VALUE");

            public static string EncryptStringAES(string plainText, string sharedSecret)
            {
                // Null or empty input throws ArgumentNullException instead of returning an empty
                // cipher text.
                if (string.IsNullOrEmpty(plainText))
                    throw new ArgumentNullException("plainText");
                if (string.IsNullOrEmpty(sharedSecret))
                    throw new ArgumentNullException("sharedSecret");

                string outStr = null;                       // Encrypted string to return
                RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

                try
                {
                    // generate the key from the shared secret and the salt
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                    // Create a RijndaelManaged object
                    aesAlg = new RijndaelManaged();
                    // Key and IV come from one Rfc2898DeriveBytes stream, in this order: 32 bytes
                    // for the default 256-bit key, then 16 bytes for the 128-bit block.
                    // DecryptStringAES reads them in the same order so that it gets the same pair.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                    // Create an encryptor to perform the stream transform.
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for encryption.
                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // This is read only after the writer and CryptoStream are disposed,
                        // because disposing flushes the final padded block into the memory stream.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
                finally
                {
                    // Clear the RijndaelManaged object.
                    if (aesAlg != null)
                        aesAlg.Clear();
                }

                // Return the encrypted bytes from the memory stream.
                return outStr;
            }

            public static string EncryptStringAES(string plainText)
            {
                return EncryptStringAES(plainText, SharedSecretKey);
            }

            public static string DecryptStringAES(string cipherText, string sharedSecret)
            {
                if (string.IsNullOrEmpty(cipherText))
                    throw new ArgumentNullException("cipherText");
                if (string.IsNullOrEmpty(sharedSecret))
                    throw new ArgumentNullException("sharedSecret");

                // Declare the RijndaelManaged object
                // used to decrypt the data.
                RijndaelManaged aesAlg = null;

                // Declare the string used to hold
                // the decrypted text.
                string plaintext = null;

                try
                {
                    // generate the key from the shared secret and the salt
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for decryption.
                    byte[] bytes = Convert.FromBase64String(cipherText);
                    // Convert.FromBase64String above throws FormatException on non-Base64 input. A
                    // wrong secret or salt may surface as a CryptographicException about padding
                    // while the stream is read.
                    using (var msDecrypt = new MemoryStream(bytes))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {

                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                finally
                {
                    // Clear the RijndaelManaged object.
                    if (aesAlg != null)
                        aesAlg.Clear();
                }

                return plaintext;
            }
            public static string DecryptStringAES(string cipherText)
            {
                return DecryptStringAES(cipherText, SharedSecretKey);
            }
        }
    }
}
