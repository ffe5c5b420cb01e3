/*
 * Validate neither checks nor throws, so every user name and password passes it.
 */
using System.IdentityModel.Selectors;

namespace Melretro.CoreServices.Authentication
{
    public class CustomUserValidator : UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
        }
    }
}
