/*
 * Declares an option whose value is an EvraniaGrid member, defaulting to EvraniaGrid.UK.
 */
namespace Evrania.Command
{
    public class EvraniaGridOptionAttribute : EnumOptionAttribute, IEnumOption<EvraniaGrid>
    {

        public EvraniaGridOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            Default = EvraniaGrid.UK;
        }

        public EvraniaGrid Default { get; set; }
    }
}
