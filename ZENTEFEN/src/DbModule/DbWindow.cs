/*
 * Extends DbObject with a description, empty by default, and uValue.
 */
namespace DbModule
{
    public class DbWindow : DbObject
    {
        public string description = "";
        public double uValue;
    }
}
