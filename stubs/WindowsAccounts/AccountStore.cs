// Stand-in for Windows sign-in (LogonUser) and a user's Windows groups, which this machine does not have: a plain
// account store read once from a text file, WINDOWS_ACCOUNTS_FILE or else accounts.txt beside the program.
// One account a line, "DOMAIN\user:password:DOMAIN\group,DOMAIN\group" (no ':' in the password; '#' starts a
// comment). Account and group names compare without case, as Windows' do; passwords compare exactly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsAccounts
{
    public static class AccountStore
    {
        private static readonly Dictionary<string, Account> Accounts = Load(
            Environment.GetEnvironmentVariable("WINDOWS_ACCOUNTS_FILE") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt"));

        /// <summary>True when domain\user exists and the password is its own.</summary>
        public static bool LogonUser(string domain, string userName, string password)
        {
            Account account;
            return Accounts.TryGetValue(domain + "\\" + userName, out account) && account.Password == password;
        }

        /// <summary>The groups (DOMAIN\group) of an account given as DOMAIN\user; none for an unknown account.</summary>
        public static List<string> GetGroups(string accountName)
        {
            Account account;
            return Accounts.TryGetValue(accountName, out account) ? account.Groups.ToList() : new List<string>();
        }

        private static Dictionary<string, Account> Load(string path)
        {
            var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var fields = line.Split(new[] { ':' }, 3);
                if (fields.Length < 2)
                    throw new FormatException("Not an account line of " + path + ": " + line);
                var groups = fields.Length == 3 ? fields[2].Split(',').Select(g => g.Trim()).Where(g => g.Length > 0).ToArray() : new string[0];
                accounts[fields[0].Trim()] = new Account { Password = fields[1], Groups = groups };
            }
            return accounts;
        }

        private class Account
        {
            public string Password;
            public string[] Groups;
        }
    }
}
