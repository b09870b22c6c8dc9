/*
 * Border line style: a single line or no border.
 */
using System;

namespace ZENTEFEN.Reporting
{
  public enum RpBorderStyle
  {
    Single,
    None
  }
}
