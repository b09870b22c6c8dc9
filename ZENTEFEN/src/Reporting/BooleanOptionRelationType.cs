/*
 * Ways a group of boolean options can relate to each other.
 */
namespace ZENTEFEN.Reporting
{
  public enum BooleanOptionRelationType
  {
    Independent,
    Exclusive,
    AtLeastOne,
    AtMostOne,
  }
}
