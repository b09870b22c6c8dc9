/*
 * Headline levels; NoHeadline is 99, and the shorter names alias these values.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpHeadlineType
  {
    HeadlineSection, Headline1, Headline2, Headline3, NoHeadline = 99,
    None = NoHeadline, Head1 = Headline1, Head2 = Headline2, Head3 = Headline3
  }
}
