namespace EnEV
{
    /// <summary>
    /// Names of the content files that are installed beside the program.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Only a folder name, so the caller has to build the full path.
        /// </summary>
        public const string contentFolderName = "Content";
        /// <summary>image of the product information (DBModule.ProductInfoPath)</summary>
        public const string OptimalRollerLocationImageFile = "OptimalRollerLocation.png";
    }
}
