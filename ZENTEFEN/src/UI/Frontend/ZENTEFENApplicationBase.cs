/*
 * Holds application-wide settings in static properties, together with the single application
 * instance. The base constructor registers each new object as that instance, so only one may be
 * created unless ResetInstanceBase clears it. The static constructor derives the install and image
 * paths before any of this runs. Naming and version properties fall back to the Windows Forms
 * product data when they are not set.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.PDM;

namespace ZENTEFEN.UI.Frontend {
   /// <summary>
   /// Central handler class for all Application specific Items.
   /// </summary>
   public class ZENTEFENApplicationBase {

      static ZENTEFENApplicationBase() {
         InstallPath = FilesAndDirectories.StartupDir;
         // Plain concatenation, so the image path is the startup directory followed by "/images/".
         ImagePath = InstallPath +"/images/";
      }
      public static ELicense2 ELicense { get; set; }
      public virtual string Serial {
         // Null when no license, or no license info, has been set.
         get { return ELicense != null && ELicense.licenseInfo != null ? ELicense.licenseInfo.Serial : null; }
      }
      public virtual string CustomerID { get { return null; } }

      public static string ApplicationDisplayName { get; set; }               // for startup screens etc.
      public static string ApplicationPrintName { get; set; }                 // displayed in popup print area
      public static string ApplicationNameSuffix { get; set; }                // displayed after print name
      public static Icon AppIcon { get; set; }
      public static string LogoFile { get; set; }
      public static Version ApplicationVersion { get; set; }
      public static string RegistryPath { get; set; }
      public static string InstallPath { get; set; }
      public static string ImagePath { get; set; }
      public static string ProjectFilePath { get; set; }
      public static string ProjectFileTempPath { get; set; }
      public static string ProjectFileExtension { get; set; }
      public static DateTime ReleaseDate { get; set; }

      public FilesAndDirectories FaD { get; set; }
      public DebugPersistency DebugPersistency { get; set; }

      private static ZENTEFENApplicationBase instance;

      /// <summary>
      /// The getter throws until an instance exists and the setter throws once one does;
      /// InstanceValid tests for an instance without an exception.
      /// </summary>
      public static ZENTEFENApplicationBase InstanceBase {
         get {
            if ( instance == null ) {
               throw new Exception("ZENTEFENApplication.Instance wurde noch nicht initialisiert!");
            }
            return instance;
         }
         set {
            if ( instance != null ) {
               throw new Exception("ZENTEFENApplication.Instance wurde schon initialisiert!");
            }
            instance = value;
         }
      }

      // only for Unit Test
      public static void ResetInstanceBase() {
         // Clearing this is the only way to construct a second instance in the same process.
         instance = null;
      }

      public static bool InstanceValid {
         get {
            return ( instance != null );
         }
      }

      public bool IsDebug {
         get { return DebugPersistency != null && DebugPersistency.Debug; }
      }

      #region Support for future setup/installation solution

      private string _applicationName;
      public string ApplicationName { 
         get {
            // Falls back to Application.ProductName while no value has been set or after null is
            // assigned.
            return _applicationName ?? Application.ProductName;
         }
         set {
            _applicationName = value;
         }
      }

      /// <summary>
      /// Application name used by online components, like Updater, WebForm etc.
      /// Should by default just be ApplicationName, give option to overwrite.
      /// </summary>
      private string _applicationNameOnlineUpdate;
      public string ApplicationNameOnlineUpdate {
         get {
            // Chains through ApplicationName, so an unset value also ends at the product name.
            return _applicationNameOnlineUpdate ?? ApplicationName;
         }
         set {
            _applicationNameOnlineUpdate = value;
         }
      }

      private string _applicationVersionString;
      public string ApplicationVersionString {
         get {
            // Assigning null restores the fallback to Application.ProductVersion.
            return _applicationVersionString ?? Application.ProductVersion;
         }
         set {
            _applicationVersionString = value;
         }
      }

      private bool _useDistribName;
      public bool UseDistribName {
         get {
            return _useDistribName;
         }
         set {
            _useDistribName = value;
         }
      }

      private string _distributorPrefix;
      public string DistributorPrefix {
         get {
            return _distributorPrefix;
         }
         set {
            _distributorPrefix = value;
         }
      }
      private bool _useDistributorPrefixInDocumentDir;
      public bool UseDistributorPrefixInDocumentDir {
         get {
            return _useDistributorPrefixInDocumentDir;
         }
         set {
            _useDistributorPrefixInDocumentDir = value;
         }
      }


      #endregion

      protected ZENTEFENApplicationBase() {
         _useDistribName = true;
         _distributorPrefix = "WELSALIN-Software";
         _useDistributorPrefixInDocumentDir = true;
         // Runs at the end of the base constructor but before any derived constructor body, so the
         // instance is already reachable while a subclass is still initialising; a second
         // construction throws here.
         InstanceBase = this;
      }
  }
}
