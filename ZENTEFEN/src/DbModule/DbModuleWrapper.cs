
/*
 * Every public method forwards its arguments unchanged to one DbModuleImplementation created in
 * the constructor and returns its result. MakePictureFromConstruction defaults to 300 dpi and a
 * 100 by 100 mm area when those arguments are omitted.
 */
namespace DbModule
{
    public class DbModuleWrapper
    {

        #region Public members

        public DbModuleWrapper()
        {
            impl = new DbModuleImplementation();
        }

        public void Initialize(string databasePath, string dataPath)
        {
            impl.Initialize(databasePath, dataPath);
        }

        public void Release()
        {
            impl.Release();
        }

        public DbObject SelectDbObject(Entities entity, string initialDbId)
        {
            return impl.SelectDbObject(entity, initialDbId);
        }

        public byte[] MakePictureFromConstruction(string dbId, double dpi = 300, double width_mm = 100, double height_mm = 100)
        {
            return impl.MakePictureFromConstruction(dbId, dpi, width_mm, height_mm);
        }

        #endregion


        #region Private members

        DbModuleImplementation impl;

        #endregion
    }
}
