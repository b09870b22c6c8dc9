/*
 * Row height is either absolute or sized automatically.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpRowSizeType
  {
    Absolute, AutoSize
  }
}
