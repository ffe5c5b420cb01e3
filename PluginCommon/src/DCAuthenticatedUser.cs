/*
 * Builds and checks a signed user token. The User is serialized to JSON and then Base64, paired
 * with a Base64 expiry, and signed with HMAC-SHA256, giving a header of the form ICSToken
 * claims:expiry:signature. Callers set User, ExpiryTime and HeaderSignature, then build the header
 * or recompute the signature with the shared key through IsSignatureValid. The static helpers
 * reverse the claim and expiry encodings when a header is parsed. The remaining types model
 * per-application claim lists with a validity window.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PluginCommon.Helpers;
using TracerX;

namespace PluginCommon
{
    [DataContract(Namespace = Constants.ContractURI)]
    public class AuthenticatedUser : IExtensibleDataObject
    {
        /// <summary>
        /// Caches the Base64 claims after the first GetSerializedClaims call. It is not a data
        /// member, so a deserialized instance recomputes it, but changes made to User after the
        /// first call are not reflected.
        /// </summary>
        private string _serializedClaims;
        private static DataContractJsonSerializer UserDataSerializer = new DataContractJsonSerializer(typeof(User));
        private static Logger logX = Logger.GetLogger("AuthenticatedUser");

        /// <summary>
        /// Deserialization does not run constructors, so ApplicationClaims is only pre-filled for
        /// objects built in code.
        /// </summary>
        public AuthenticatedUser()
        {
            ApplicationClaims = new UserApplications();
        }

        /// <summary>
        /// The user argument must be non-null because its Account is read, and a user whose Account
        /// is null or empty leaves User unset.
        /// </summary>
        public AuthenticatedUser(User user, string signature)
        {
            try
            {
                    // Regex.Unescape turns escape sequences such as \/ back into plain characters,
                    // and a malformed escape throws ArgumentException, which is reported to
                    // callers as an invalid token.
                    HeaderSignature = Regex.Unescape(signature);
            }
            catch (ArgumentException ae)
            {
                logX.Error("Error in AuthenticatedUser. Unable to get the HeaderSignature.", ae);
                throw new SecurityTokenValidationException("Authentication token is invalid");
            }
               
            ApplicationClaims = new UserApplications();
            if (!string.IsNullOrEmpty(user.Account))
            {

                this.User = user;
            }
        }

        [DataMember(Order = 1)]
        public User User { get; set; }

        [DataMember(Order = 2)]
        public UserApplications ApplicationClaims { get; set; }

        [DataMember(Order = 3)]
        public string HeaderSignature { get; set; }

        [DataMember(Order = 4, IsRequired = false, EmitDefaultValue = false)]
        public string AuthorizationHeader { get; set; }

        [DataMember(Order = 5)]
        public DateTime ExpiryTime { get; set; }

        public string GetSerializedClaims()
        {
            // Builds the value only when nothing is cached yet. It writes JSON from the shared
            // serializer, reads it back as text, converts it to bytes with the system default code
            // page and Base64-encodes the result.
            if (string.IsNullOrEmpty(_serializedClaims))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    UserDataSerializer.WriteObject(ms, User);
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms);
                    string jsonString = sr.ReadToEnd();
                    _serializedClaims = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(jsonString));
                    return _serializedClaims;
                }
            }
            return _serializedClaims;
        }

        /// <summary>
        /// Reverses GetSerializedClaims: it Base64-decodes with the default code page, re-encodes
        /// the text as UTF-16 for the JSON reader and returns the User. Invalid Base64 throws
        /// FormatException.
        /// </summary>
        public static User GetDeserializedClaims(string claims)
        {
            claims = System.Text.Encoding.Default.GetString(Convert.FromBase64String(claims));
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(claims)))
            {
                return UserDataSerializer.ReadObject(ms) as User;
            }
        }

        public static DateTime GetDeserializedExpiryTime(string expiryTime)
        {
            var serializedExpiryTime = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(expiryTime));
            // Unescapes the decoded JSON date literal and strips its wrapper so only the
            // millisecond count remains. For example, "\/Date(1000)\/" becomes 1000, which is one
            // second past the Unix epoch in UTC. Any other leftover text makes Convert.ToInt64
            // throw.
            var dateTimeInString = Regex.Unescape(serializedExpiryTime).Replace(@"""/Date(", "").Replace(@")/""", "");
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToInt64(dateTimeInString));
        }

        public string GetAuthorizationHeader()
        {
            // ExpiryTime is written in the base64 JSON form that the signature covers, as in
            // GetAuthorizationHeaderWithDateSerialized.
            return string.Format("{0} {1}:{2}:{3}", "ICSToken", GetSerializedClaims(), getSerializedJsonDate(ExpiryTime), HeaderSignature);
        }

        /// <summary>
        /// Signs the ASCII bytes of claims + ":" + Base64 expiry with HMAC-SHA256 under the given
        /// key and returns the 32-byte hash as Base64. Both parts are Base64, so ASCII encoding
        /// loses nothing.
        /// </summary>
        public string GetSerializedClaimsSignature(byte[] signingKey)
        {
            HMACSHA256 signer = new HMACSHA256(signingKey);
            signer.Initialize();
            var claims = GetSerializedClaims();
            byte[] valueArray = signer.ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(claims + ":" + getSerializedJsonDate(ExpiryTime)));
            return Convert.ToBase64String(valueArray);
        }

        public string getSerializedJsonDate(DateTime date)
        {
            // Converts to UTC before formatting, so local and UTC values for the same instant give
            // the same text and the same signature. A value of Unspecified kind is treated as
            // local by ToUniversalTime.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTimeHelper.SerializeToJsonFormat(date.ToUniversalTime())));
        }

        /// <summary>
        /// The key must be the one used for signing, and ExpiryTime and User must hold the values
        /// that were signed, or the recomputed value will differ from HeaderSignature.
        /// </summary>
        public bool IsSignatureValid(Byte[] signingKey)
        {
            var recomputedSignedValue = GetSerializedClaimsSignature(signingKey);
            return FixedTimeEquals(recomputedSignedValue, HeaderSignature);
        }

        /// <summary>
        /// Does not stop at the first mismatch. The length XOR seeds diff so that unequal lengths
        /// fail, and each shared position ORs in its character XOR. For "ab" against "abc", diff
        /// starts at 2^3 = 1, so the result is false, and a null on either side also returns false.
        /// </summary>
        private static bool FixedTimeEquals(string expected, string actual)
        {
            if (expected == null || actual == null)
                return false;
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < expected.Length && i < actual.Length; i++)
                diff |= expected[i] ^ actual[i];
            return diff == 0;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Produces the same ICSToken claims:expiry:signature string as GetAuthorizationHeader.
        /// </summary>
        public string GetAuthorizationHeaderWithDateSerialized()
        {
            return String.Format("{0} {1}:{2}:{3}", "ICSToken", GetSerializedClaims(), getSerializedJsonDate(ExpiryTime), HeaderSignature);
        }
    }

    [DataContract(Namespace = Constants.ContractURI)]
    public class UserApplication : IExtensibleDataObject
    {
        /// <summary>
        /// Claims starts empty only for objects built in code, so a deserialized message without
        /// Claims leaves it null.
        /// </summary>
        public UserApplication()
        {
            Claims = new UserApplicationClaims();
        }

        [DataMember(Order = 1)]
        public int ApplicationId { get; set; }

        [DataMember(Order = 2)]
        public UserApplicationClaims Claims { get; set; }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }

    [CollectionDataContract(Name = "UserApplications", ItemName = "UserApplication", Namespace = Constants.ContractURI)]
    public class UserApplications : List<UserApplication>
    {
        public UserApplications() { init(); }

        public UserApplications(IEnumerable<UserApplication> apps)
            : base(apps)
        {
            init();
        }

        private DateTime _validFrom;
        private DateTime _validTo;

        /// <summary>
        /// Sets a window starting now in UTC and ending ten hours later, for example 08:00 to 18:00
        /// UTC, and both constructors call it.
        /// </summary>
        private void init()
        {
            _validFrom = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
            _validTo = DateTime.SpecifyKind(_validFrom + TimeSpan.FromHours(10), DateTimeKind.Utc);
        }

        [DataMember(Order = 1)]
        public DateTime ValidFrom
        {
            get { return _validFrom; }
            // SpecifyKind relabels the value as UTC without shifting it, so an assigned local time
            // keeps its clock reading.
            set { _validFrom = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        [DataMember(Order = 2)]
        public DateTime ValidTo
        {
            get { return _validTo; }
            set { _validTo = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }
    }

    [DataContract(Namespace = Constants.ContractURI)]
    public class UserApplicationClaim : IExtensibleDataObject
    {
        [DataMember(Order = 1)]
        public string ClaimType { get; set; }

        [DataMember(Order = 2)]
        public string Resource { get; set; }

        [DataMember(Order = 3)]
        public string Right { get; set; }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }

    [CollectionDataContract(Name = "Claims", ItemName = "Claim", Namespace = Constants.ContractURI)]
    public class UserApplicationClaims : List<UserApplicationClaim>
    {
        public UserApplicationClaims() { }
        public UserApplicationClaims(IEnumerable<UserApplicationClaim> claims)
            : base(claims)
        {
        }
    }

    [DataContract(Namespace = Constants.ContractURI)]
    public class RefreshToken
    {
        [DataMember(Order = 1)]
        public string EncryptedToken { get; set; }
    }
}
