/*
 * Bit flags for border edges that combine with |, e.g. Top | Left = 5.
 */
using System;

namespace ZENTEFEN.Reporting
{
  [Flags]
  public enum RpBorderType
  {
    None = 0,
    Top = 1,
    Bottom = 2,
    Left = 4,
    Right = 8,
    HorizontalInside = 16,
    VerticalInside = 32,
    AllInner = HorizontalInside | VerticalInside,
    All = Top | Bottom | Left | Right | HorizontalInside | VerticalInside
  }
}
