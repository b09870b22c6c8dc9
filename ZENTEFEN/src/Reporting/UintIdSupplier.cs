/*
 * Hands out increasing uint IDs from zero; SetCounter chooses the next ID returned.
 */
namespace ZENTEFEN.Reporting
{
  public sealed class UintIdSupplier
  {
    private uint _counter;

    public uint NewId()
    {
      return _counter++;
    }

    public void SetCounter(uint newValue)
    {
      _counter = newValue;
    }
  }
}
