/*
 * Pairs a licence identifier number with a name; both are settable after construction.
 */
namespace LicenseControl
{
  public class Substitute
  {
    public LicenseIdentifier.IdentifierNumber Id { get; set; }

    public string  Name { get; set; }


    public Substitute(LicenseIdentifier.IdentifierNumber id, string  name)
    {
      Id   = id;
      Name = name;
    }
  }
}
