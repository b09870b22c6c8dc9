namespace ZENTEFEN.Reporting
{
  public enum RpHeadlineType
  {
    HeadlineSection, Headline1, Headline2, Headline3, NoHeadline = 99
  }
}
