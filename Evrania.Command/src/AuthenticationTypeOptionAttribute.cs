/*
 * Declares an option whose value is an AuthenticationType member, defaulting to Cloud. Its
 * attribute usage comes from EnumOptionAttribute.
 */
namespace Evrania.Command
{
    public class AuthenticationTypeOptionAttribute : EnumOptionAttribute, IEnumOption<AuthenticationType>
    {

        public AuthenticationTypeOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            Default = AuthenticationType.Cloud;
        }

        public AuthenticationType Default { get; set; }
    }
}
