/*
 * A ComparisonCondition whose ToString returns its type name.
 */
namespace ApeModules
{
  using System.Web;

  internal sealed class UndefinedToken : ComparisonCondition
  {
    public override string ToString()
    {
      return "UndefinedToken";
    }
  }
}
