using System;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using System.Runtime.ConstrainedExecution;

using Microsoft.Win32;

using Melretro.SQLsafe.Common.Exceptions;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Common.Rest;

using TracerX;
using System.Text;

namespace Melretro.SQLsafe.Common.SqlServer
{
    //===================================================================
    // Class: SqlServerVersion
    /// <summary>
    /// Holds information about a SQL server instance.
    /// </summary>
    [Serializable()]
    public sealed class SqlServerVersion 
    {
        //===================================================================
        // Constructor: SqlServerVersion (private)
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerVersion"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="servicelevel">The servicelevel.</param>
        /// <param name="major">The major.</param>
        /// <param name="minor">The minor.</param>
        /// <param name="build">The build.</param>
        /// <param name="revision">The revision.</param>
        /// <param name="editionType">The edition type</param>
        private SqlServerVersion(string name, string servicelevel, int major, int minor, int build, int revision, SqlServerEditionType editionType)
            : this(name, servicelevel, major, minor, build, revision, editionType, string.Empty, string.Empty, string.Empty)
        {
            // nothing to do
        }

        //===================================================================
        // Constructor: SqlServerVersion (private)
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerVersion"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="servicelevel">The servicelevel.</param>
        /// <param name="major">The major.</param>
        /// <param name="minor">The minor.</param>
        /// <param name="build">The build.</param>
        /// <param name="revision">The revision.</param>
        /// <param name="editionType">The edition type</param>
        /// <param name="edition">SQL Server Edition</param>
        /// <param name="platform">The platform</param>
        /// <param name="processor">The processor architecture</param>
        private SqlServerVersion(string name, string servicelevel, int major, int minor, int build, int revision, SqlServerEditionType editionType,
            string edition, string platform, string processor)
        {
            // System.Version throws ArgumentOutOfRangeException on any negative part, so callers
            // clamp each part to zero or more before constructing.
            version = new Version(major, minor, build, revision);
            this.editionType = editionType;
            // An empty name or service level is derived from the version number, so the static
            // known versions and parsed servers can supply their own text while FromVersion and
            // FromByte get generated labels.
            this.name = !string.IsNullOrEmpty(name) ? name : GetProductName(version);
            this.servicelevel = !string.IsNullOrEmpty(servicelevel) ? servicelevel : GetServiceLevel(version);
            this.edition = edition;
            this.platform = platform;
            this.processor = processor;
        }

        #region Properties

        /// <summary>
        /// Gets the Major.
        /// </summary>
        public int Major
        {
            get { return version.Major; }
        }

        /// <summary>
        /// Gets the Minor.
        /// </summary>
        public int Minor
        {
            get { return version.Minor; }
        }

        /// <summary>
        /// Gets the Build.
        /// </summary>
        public int Build
        {
            get { return version.Build; }
        }

        /// <summary>
        /// Gets the Revision.
        /// </summary>
        public int Revision
        {
            get { return version.Revision; }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the service level.
        /// </summary>
        /// <value>Possible return types: SP#, RTM, CTP#, Evaluation or String.Empty</value>
        public string ServiceLevel
        {
            get { return servicelevel; }
        }

        /// <summary>
        /// Gets the product edition
        /// </summary>
        public string Edition
        {
            get { return edition; }
        }

        /// <summary>
        /// Gets the product edition type
        /// </summary>
        public SqlServerEditionType EditionType
        {
            get { return editionType; }
        }

        /// <summary>
        /// Gets the platform
        /// </summary>
        public string Platform
        {
            get { return platform; }
        }

        /// <summary>
        /// Gets the processor architecture
        /// </summary>
        public string Processor
        {
            get { return processor; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Checks to see if two SqlServerVersion objects are equal.
        /// </summary>
        /// <param name="obj">The SqlServerVersion to compare to.</param>
        /// <returns>True if the two are equal</returns>
        /// <seealso cref="System.Object.Equals(System.Object)"/>
        public override bool Equals(object obj)
        {
            // Only the version number and edition type take part in equality; name, service level,
            // edition, platform and processor are ignored, so two servers reporting the same build
            // and edition type compare equal even across 32-bit and 64-bit.
            if (!(obj is SqlServerVersion))
            {
                return false;
            }
            // Compare the version and adition type. The 32-bit, 64-bit and other variants of
            // the same version are considered equal
            return (version.Equals(((SqlServerVersion)obj).version)
                && editionType.Equals(((SqlServerVersion)obj).editionType));
        }

        /// <summary>
        /// Returns a hash code for this <see cref="SqlServerVersion"/>.
        /// </summary>
        /// <returns>
        /// A hash code for this <see cref="SqlServerVersion"/>, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, which keeps equal instances in the
            // same hash bucket.
            return ArgumentHelper.GetHashCode(version, editionType);
        }

        //===================================================================
        // Method: ToString
        /// <summary>
        /// Returns the name of this version of SQL server.
        /// </summary>
        /// <returns>A string indicating the product name and service pack
        /// for this version of SQL server (i.e. "Microsoft SQL Server 7.0 SP2").
        /// If the service level is unknown, UNKNOWN is appended (i.e. "Microsoft SQL Server 7.0 SPUNKNOWN).</returns>
        /// <seealso cref="System.Object.ToString()"/>
        public override string ToString()
        {
            if (this == Unknown)
            {
                return name;
            }
            return string.Format("{0} {1} ({2})", name, servicelevel, version);
        }

        #endregion

        #region Operators

        /// <summary>
        /// Null handling: two nulls are equal, and a null never equals a non-null instance.
        /// </summary>
        public static bool operator ==(SqlServerVersion version1, SqlServerVersion version2)
        {
            bool isNull1 = object.Equals(version1, null);
            bool isNull2 = object.Equals(version2, null);
            if (isNull1 || isNull2)
            {
                if (isNull1)
                {
                    return isNull2;
                }
                return false;
            }
            return (version1.version == version2.version && version1.editionType == version2.editionType);
        }
        public static bool operator !=(SqlServerVersion version1, SqlServerVersion version2)
        {
            bool isNull1 = object.Equals(version1, null);
            bool isNull2 = object.Equals(version2, null);
            if (isNull1 || isNull2)
            {
                return (!isNull1 || !isNull2);
            }
            return (version1.version != version2.version || version1.editionType != version2.editionType);
        }
        /// <summary>
        /// A non-null instance counts as greater than null, and null is not greater than anything.
        /// </summary>
        public static bool operator >(SqlServerVersion version1, SqlServerVersion version2)
        {
            bool isNull1 = object.Equals(version1, null);
            bool isNull2 = object.Equals(version2, null);
            if (isNull1 || isNull2)
            {
                return (!isNull1 || !isNull2) && !isNull1;
            }
            // Ordering compares only the version number and ignores edition type, unlike == and
            // !=, so a >= b and a <= b can both hold while a != b.
            return version1.version > version2.version;
        }
        /// <summary>
        /// Null counts as less than any non-null instance; two nulls are not less than each other.
        /// </summary>
        public static bool operator <(SqlServerVersion version1, SqlServerVersion version2)
        {
            bool isNull1 = object.Equals(version1, null);
            bool isNull2 = object.Equals(version2, null);
            if (isNull1 || isNull2)
            {
                return (!isNull1 || !isNull2) && !isNull2;
            }
            return version1.version < version2.version;
        }
        public static bool operator <=(SqlServerVersion version1, SqlServerVersion version2)
        {
            bool isNull1 = object.Equals(version1, null);
            bool isNull2 = object.Equals(version2, null);
            if (isNull1 || isNull2)
            {
                // When both are null this returns true, because they count as equal; when only one
                // is null, it returns true only if the left one is null.
                return (!isNull1 || !isNull2) ? isNull1 : true;
            }
            return version1.version <= version2.version;
        }
        public static bool operator >=(SqlServerVersion version1, SqlServerVersion version2)
        {
            bool isNull1 = object.Equals(version1, null);
            bool isNull2 = object.Equals(version2, null);
            if (isNull1 || isNull2)
            {
                // Mirror of <=: true for two nulls, and true when only the right operand is null.
                return (!isNull1 || !isNull2) ? isNull2 : true;
            }
            return version1.version >= version2.version;
        }
        #endregion

        //===================================================================
        // Method: ToDisplayVersion
        /// <summary>
        /// Returns the name of this version of SQL server given its version number
        /// </summary>
        /// <param name="version">Version as string</param>
        /// <returns>A string indicating the product name and service pack
        /// for this version of SQL server (i.e. "Microsoft SQL Server 7.0 SP2").
        /// If the service level is unknown, UNKNOWN is appended (i.e. "Microsoft SQL Server 7.0 SPUNKNOWN).</returns>
        /// <seealso cref="System.Object.ToString()"/>
        public static string ToDisplayVersion(string version)
        {
            // Null or empty input yields an empty string rather than a parse attempt.
            if (string.IsNullOrEmpty(version))
                return string.Empty;

            try
            {
                // new Version throws on text such as "10" (fewer than two parts) or non-numeric
                // parts; any such failure falls through to returning the input text unchanged.
                SqlServerVersion v = FromVersion(new Version(version));
                return v.ToString();
            }
            catch { }

            // If there was an error, let's just go with the version passed in
            return version;
        }

        #region Known SQL Server Versions

        /// <summary>
        /// Represents an unknown SQL Server version.
        /// </summary>
        public static readonly SqlServerVersion Unknown = new SqlServerVersion(string.Empty, string.Empty, 0, 0, 0, 0, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents the first release of SQL Server 7.0 (RTM with SP3).
        /// </summary>
        public static readonly SqlServerVersion SQL7 = new SqlServerVersion("SQL Server 7", "SP3", 7, 0, 961, 0, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents the first release of SQL Server 2000 (RTM).
        /// </summary>
        public static readonly SqlServerVersion SQL2000 = new SqlServerVersion("SQL Server 2000", "RTM", 8, 0, 194, 0, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents SQL Server 2000 SP3.
        /// </summary>
        public static readonly SqlServerVersion SQL2000SP3 = new SqlServerVersion("SQL Server 2000", "SP3", 8, 0, 760, 0, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents the first release of SQL Server 2005 (RTM).
        /// </summary>
        public static readonly SqlServerVersion SQL2005 = new SqlServerVersion("SQL Server 2005", "RTM", 9, 0, 1399, 6, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents the first release of SQL Server 2008 (RTM).
        /// </summary>
        public static readonly SqlServerVersion SQL2008 = new SqlServerVersion("SQL Server 2008", "RTM", 10, 0, 1600, 22, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents the first release of SQL Server 2008 R2 (RTM).
        /// </summary>
        public static readonly SqlServerVersion SQL2008R2 = new SqlServerVersion("SQL Server 2008 R2", "RTM", 10, 50, 1600, 1, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents the first release of SQL Server 2012 (RTM).
        /// </summary>
        public static readonly SqlServerVersion SQL2012 = new SqlServerVersion("SQL Server 2012", "RTM", 11, 0, 2100, 60, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents SQL Server 2012 (SP1)
        /// </summary>
        public static readonly SqlServerVersion SQL2012SP1 = new SqlServerVersion("SQL Server 2012", "SP1", 11, 0, 3000, 0, SqlServerEditionType.Unknown);

        /// <summary>
        /// Represents minimum version, supported by SQLsafe
        /// </summary>
        public static readonly SqlServerVersion MinSupported = SQL2005;

        #endregion // Known SQL Server Versions

        #region SqlServerVersion discovery

        /// <summary>
        /// Gets version of SQL server given its version string.
        /// </summary>
        /// <param name="version">SQL Server version as string</param>
        /// <returns>SQL Server <see cref="SqlServerVersion"/>, or <see cref="Unknown"/> if the string is not a valid version</returns>
        public static SqlServerVersion FromVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
                return Unknown;

            try
            {
                // Any parse failure of the string maps to Unknown instead of propagating.
                return FromVersion(new Version(version));
            }
            catch { }
            return Unknown;
        }

        /// <summary>
        /// Gets version of SQL server given its <see cref="System.Version"/>.
        /// </summary>
        /// <param name="version">SQL Server version</param>
        /// <returns>SQL Server <see cref="SqlServerVersion"/></returns>
        public static SqlServerVersion FromVersion(Version version)
        {
            ArgumentHelper.AssertNotNull(version, "version");
            // Parts absent from the parsed text are reported by System.Version as -1 (for example
            // "10.50" has Build -1) and are stored here as 0.
            return new SqlServerVersion(string.Empty, string.Empty, version.Major > -1 ? version.Major : 0, version.Minor > -1 ? version.Minor : 0, version.Build > -1 ? version.Build : 0, version.Revision > -1 ? version.Revision : 0, SqlServerEditionType.Unknown);
        }
        /// <summary>
        /// Returns an instance of SqlServerVersion from a byte
        /// </summary>
        /// <param name="b">The byte to convert to a version</param>
        /// <returns>An unknown service level SqlServerVersion for the major version of SQL Server represented bt the byte</returns>
        public static SqlServerVersion FromByte(byte b)
        {
        		// Splits the byte into major and minor by decimal digits, for example 105 becomes
        		// 10.5 and 90 becomes 9.0; this is the inverse of AsByte only for minor 0, because
        		// AsByte drops the minor part.
        		return new SqlServerVersion(string.Empty, string.Empty, b / 10, b % 10, 0, 0, SqlServerEditionType.Unknown);
        }

        /// <summary>
        /// Tries to read sql server version from connection using SELECT @@version
        /// </summary>
        /// <param name="connection">SQL server connection information</param>
        /// <param name="v">Returns version if found</param>
        /// <returns>True if version was read</returns>
        public static bool TryRead(ISqlConnection connection, out SqlServerVersion v)
        {
            try
            {
                if (connection != null && connection.GetState() == ConnectionState.Open)
                {
                    Version ver = new Version(connection.GetServerVersion());
                    // SERVERPROPERTY is only queried when the major version is 8 or above; older
                    // servers return NULL columns, and the service level and edition type are then
                    // inferred from the text.
                    string definition = ver.Major >= 8 /* SQL Server 2000 */ ?
                        "SELECT @@version, SERVERPROPERTY('ProductLevel'), SERVERPROPERTY('EngineEdition')" :
                            "SELECT @@version, NULL, NULL";

                    using (SqlCommand cmd = connection.CreateCommand(definition))
                    {
                        cmd.CommandTimeout = SqlServerHelper.DefaultCommandTimeout;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                using (System.IO.StringReader strReader = new System.IO.StringReader(reader.GetString(0)))
                                {
                                    // Reads the @@version text line by line: line 1 holds the
                                    // name, the version number and the processor in parentheses,
                                    // and line 4 holds the edition and the "on" platform text.
                                    // Fewer than four lines make ReadLine return null, which
                                    // throws and is caught below, giving false.
                                    string versionLine = strReader.ReadLine().TrimStart(new char[] { '\t' });
                                    strReader.ReadLine();
                                    strReader.ReadLine();
                                    string editionLine = strReader.ReadLine().TrimStart(new char[] { '\t' });

                                    int dashIndex = versionLine.IndexOf('-');
                                    int bracketIndex = versionLine.IndexOf('(');
                                    int lastBracketIndex = versionLine.LastIndexOf('(');

                                    // When the first line has a single '(' the name ends just
                                    // before the dash; when there is more than one '(' it ends
                                    // before the first bracket, so text in parentheses after the
                                    // product name is excluded. Doubled spaces and the "Microsoft
                                    // " prefix are removed.
                                    string name = versionLine.Substring(0, bracketIndex == lastBracketIndex ?
                                        dashIndex - 1 : bracketIndex - 1).Replace("  ", " ").Replace("Microsoft ", "");
                                    // The version is the text between the dash and the last '(',
                                    // for example " 10.50.1600.1 " in "... - 10.50.1600.1 (X64)".
                                    Version version = new Version(versionLine.Substring(dashIndex + 1, lastBracketIndex - dashIndex - 1));
                                    string servicelevel = reader.IsDBNull(1) ? GetServiceLevel(version) : reader.GetString(1);
                                    // Takes the text after the last '(' and drops the final two
                                    // characters, which are expected to be ")" and one trailing
                                    // character of the line.
                                    string processor = versionLine.Substring(lastBracketIndex + 1, versionLine.Length - lastBracketIndex - 3);
                                    SqlServerEditionType editionType = reader.IsDBNull(2) ?
                                        // Try to infer the edition the hard way
                                        (((editionLine.StartsWith("MSDE", StringComparison.InvariantCultureIgnoreCase)) ||
                                        (editionLine.StartsWith("Desktop", StringComparison.InvariantCultureIgnoreCase)) ||
                                        (editionLine.StartsWith("Express", StringComparison.InvariantCultureIgnoreCase))) ?
                                        SqlServerEditionType.Desktop : SqlServerEditionType.Enterprise) :
                                        (SqlServerEditionType)(reader.GetInt32(2));
                                    // IndexOf returns -1 when " on" is missing, so Substring
                                    // throws; like every parse error here, this ends as a false
                                    // return.
                                    int onIndex = editionLine.IndexOf(" on");

                                    string edition = editionLine.Substring(0, onIndex).Trim();
                                    int platformIndex = editionLine.IndexOf(" on ");
                                    string platform = platformIndex > -1 ? editionLine.Substring(platformIndex + 4).Trim() : string.Empty;
                                    v = new SqlServerVersion(name, servicelevel,
                                        version.Major > 0 ? version.Major : 0,
                                        version.Minor > 0 ? version.Minor : 0,
                                        version.Build > 0 ? version.Build : 0,
                                        version.Revision > 0 ? version.Revision : 0, editionType, edition, platform, processor);
                                }
                                // Returns after the first row; the query produces a single row.
                                return true;
                            }
                        }
                    }
                }
            }
            catch 
            {

            }
            v = null;
            return false;
        }

        //===================================================================
        // Method: TryRead
        /// <summary>
        /// Tries to read the SQL server version using token from a particular machine.
        /// </summary>
        /// <param name="server">Server/instance to read version from</param>
        /// <param name="authToken">The authentication token</param>
        /// <param name="v"></param>
        /// <returns>True if version was read. False otherwise.</returns>
        public static bool TryRead(string server, SqlServerAuthToken authToken, out SqlServerVersion v)
        {
            try
            {
                // The connection is opened against master and disposed when the read finishes;
                // only SqlException is caught, so other connection failures still reach the
                // caller.
                using (ISqlConnection connection = SqlServerHelper.OpenConnection(new SqlServerConnectionInfo(new SqlServerDatabaseInfo(server, "master"), authToken)))
                {
                    return TryRead(connection, out v);
                }
            }
            catch (SqlException)
            {
            }
            v = null;
            return false;
        }

        //===================================================================
        // Method: TryRead
        /// <summary>
        /// Tries to read the SQL server version from a particular machine.
        /// </summary>
        /// <param name="server">Server/instance to read version from</param>
        /// <param name="v"></param>
        /// <returns>True if version was read. False otherwise.</returns>
        public static bool TryRead(string server, out SqlServerVersion v)
        {
            // Uses integrated security with empty user name and password.
            return TryRead(server, new SqlServerAuthToken(string.Empty, string.Empty, SqlServerSecurityModel.Integrated), out v);
        }
        #endregion // SqlServerVersion discovery

        /// <summary>
        /// Determines whether a product feature can be used with a specific SQL Server instance.
        /// </summary>
        /// <param name="feature">The product service feautre</param>
        /// <param name="version">The SQL Server version.</param>
        /// <returns><c>true</c> if the product feature is supported on the specified SQL Server version; otherwise <c>false</c>.</returns>
        public static bool IsFeatureSupported(ProductFeature feature, SqlServerVersion version)
        {
            ArgumentHelper.AssertNotNull(version, "version");
            switch (feature)
            {
                case ProductFeature.Any:
                    // Only the major version is compared through AsByte, so every build and
                    // service pack of a supported major version passes.
                    return version.AsByte() >= MinSupported.AsByte();
                case ProductFeature.RepositoryDatabase:
                    // At this time, this is the only version we support as the repo database, so no need to
                    // compare with something higher.
                    return version.AsByte() >= SQLsafe.Common.SqlServer.SqlServerVersion.SQL2005.AsByte();
            }
            return false;
        }

        #region private methods
        private static string GetProductName(Version version)
        {
            switch (version.Major)
            {
                case 0:
                    return "SQL Server (unknown version)";
                case 6:
                    if (version.Minor == 5)
                        return "SQL Server 6.5";
                    break;
                case 7:
                    return "SQL Server 7.0";
                case 8:
                    return "SQL Server 2000";
                case 9:
                    return "SQL Server 2005";
                case 10:
                    if (version.Minor == 0)
                        return "SQL Server 2008";
                    if (version.Minor == 50)
                        return "SQL Server 2008 R2";
                    break;
                case 11:
                    // Major 11 builds at 9000 and above are labelled SQL Server 2014, matching the
                    // CTP1 threshold in GetServiceLevel.
                    if (version.Build < 9000)
                        return "SQL Server 2012";
                    return "SQL Server 2014";
                case 12:
                    if (version.Minor == 0)
                        return "SQL Server 2014";
                    break;
            }
            // Unlisted versions fall back to the raw number, for example "SQL Server 13.0.1601.5".
            return string.Format("SQL Server {0}", version);
        }
        /// <summary>
        /// The name is set on both paths, so realName is only meaningful when the result is true,
        /// that is when the build reaches the threshold.
        /// </summary>
        private static bool TryGetServiceLevelName(int minBuild, int build, string baseName, out string realName)
        {
            if (build >= minBuild)
            {
                realName = baseName;
                return true;
            }
            realName = baseName;
            return false;
        }

        private static string GetServiceLevel(Version version)
        {
            // Each chain below tests the highest threshold first, so a build gets the newest level
            // whose minimum it meets; reordering would stop at a lower level.
            int build = version.Build;
            string realName = string.Empty;
            switch (version.Major)
            {
                case 0:
                case 6:
                    return "UNSUPPORTED";
                case 7:
                    if (version.Minor == 0)
                    {
                        if (TryGetServiceLevelName(1063, build, "SP4", out realName))
                            return realName;
                        if (TryGetServiceLevelName(961, build, "SP3", out realName))
                            return realName;
                        if (TryGetServiceLevelName(842, build, "SP2", out realName))
                            return realName;
                        if (TryGetServiceLevelName(699, build, "SP1", out realName))
                            return realName;
                        if (TryGetServiceLevelName(623, build, "RTM", out realName))
                            return realName;
                        // An empty result means a build older than the lowest listed threshold for
                        // that minor version.
                        return string.Empty;
                    }
                    break;
                case 8:
                    if (version.Minor == 0)
                    {
                        if (TryGetServiceLevelName(2039, build, "SP4", out realName))
                            return realName;
                        if (TryGetServiceLevelName(760, build, "SP3", out realName))
                            return realName;
                        if (TryGetServiceLevelName(534, build, "SP2", out realName))
                            return realName;
                        if (TryGetServiceLevelName(384, build, "SP1", out realName))
                            return realName;
                        if (TryGetServiceLevelName(194, build, "RTM", out realName))
                            return realName;
                        return string.Empty;
                    }
                    break;
                case 9:
                    // SQL Server 2005 levels come straight from the thousands digit of the build,
                    // for example build 3042 gives SP2 and build 1399 gives RTM.
                    int spLevel = (build / 1000) - 1;
                    if (spLevel > 0)
                        return "SP" + spLevel;
                    return "RTM";
                case 10:
                    if (version.Minor == 0)
                    {
                        if (TryGetServiceLevelName(5500, build, "SP3", out realName))
                            return realName;
                        if (TryGetServiceLevelName(4000, build, "SP2", out realName))
                            return realName;
                        if (TryGetServiceLevelName(2531, build, "SP1", out realName))
                            return realName;
                        if (TryGetServiceLevelName(1600, build, "RTM", out realName))
                            return realName;
                        return string.Empty;
                    }
                    if (version.Minor == 50)
                    {
                        if (TryGetServiceLevelName(4000, build, "SP2", out realName))
                            return realName;
                        if (TryGetServiceLevelName(2500, build, "SP1", out realName))
                            return realName;
                        if (TryGetServiceLevelName(1600, build, "RTM", out realName))
                            return realName;
                        return string.Empty;
                    }
                    break;
                case 11:
                    if (version.Minor == 0)
                    {
                        if (TryGetServiceLevelName(9000, build, "CTP1", out realName)) 
                            return realName;
                        if (TryGetServiceLevelName(3000, build, "SP1", out realName))
                            return realName;
                        if (TryGetServiceLevelName(2100, build, "RTM", out realName))
                            return realName;
                        return string.Empty;
                    }
                    break;
                default:
                    return string.Empty;
            }
            // Reached only when the major is known but the minor version is not listed, and then
            // realName is still empty.
            return realName;
        }

        //===================================================================
        // Method: AsByte
        /// <summary>
        /// Returns this version of SQL Server represented as a byte.
        /// </summary>
        /// <returns>A byte representing this version of SS (SS2000 SP3 = 80).</returns>
        public byte AsByte()
        {
            // Keeps only the major version times ten, for example 10.50 gives 100; the cast wraps
            // a major version of 26 or higher past 255.
            return (byte)(version.Major * 10);
        }

        //===================================================================
        // Method: AsVersion
        /// <summary>
        /// Returns the <see cref="System.Version"/> of this version of SQL Server.
        /// </summary>
        /// <returns>The version.</returns>
        public Version AsVersion()
        {
            // System.Version is immutable, so returning the stored instance cannot change this
            // object.
            return version;
        }
        #endregion // private methods

        #region Private variables

        private readonly Version version;
        private readonly string name;
        private readonly string servicelevel;
        private readonly SqlServerEditionType editionType;
        private readonly string edition;
        private readonly string platform;
        private readonly string processor;

        #endregion // Private Variables
    }
}
