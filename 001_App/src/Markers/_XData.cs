using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using App.Security;
using App.Windowing;
using App.WpfUtilities;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Markers;
using ProgressDialogs;
using Resources;
using GardaTra.Components;
using GardaTra.DataModels;
using Application = Autodesk.Revit.ApplicationServices.Application;
// ReSharper disable ExceptionNotDocumented

namespace Markers
{
  /// <summary>
  /// This attribute has no members and only tags the classes it is placed on.
  /// </summary>
  [Marker]
  internal sealed class MarkerAttribute : Attribute
  {
  }
}

namespace ModuleAttributes
{
  /// <summary>
  /// At most one of these can be applied to a module, and it is not inherited.
  /// </summary>
  [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
  [Marker]
  internal sealed class ModuleVersionAttribute : Attribute
  {
    public readonly int Version;

    public ModuleVersionAttribute(int version)
    {
      Version = version;
    }
  }
}

namespace Licensing
{
  public class AddinLicense
  {
    #region Autodesk

    public Application RevitApplication;

    /// <summary>
    ///   Current active Revit document pointer
    /// </summary>
    public Document ActiveDocument;

    /// <summary>
    ///   Revit API add-in UI application context
    /// </summary>
    public UIApplication UiApplication;

    /// <summary>
    ///   Revit API controlled application
    /// </summary>
    public ControlledApplication ControlledApp;

    /// <summary>
    ///   Current active Revit UI pointer
    /// </summary>
    public UIDocument ActiveUiDocument;

    /// <summary>
    ///   Revit API UI controlled application
    /// </summary>
    public UIControlledApplication UiControlledApp;

    #endregion

    /// <summary>
    ///   Add-in application name
    /// </summary>
    public string ProductName;

    public string Codename;

    public string MachineId;

    public string ActivationCode;

    public string Release;

    public int Year;

    public Window MainWindow;

    /// <summary>
    ///   Handle of the owner window
    /// </summary>
    public IntPtr OwnerHandle;

    /// <summary>
    ///   LicCheckResult enum value (contains validation result info)
    /// </summary>
    public LicCheckResult LicenseStatus = LicCheckResult.Unknown;

    public static string SettingsKey;

    public string ConfigPath;

    public string LicenseFilePath;

    public string LogPath;

    public string DocumentsPath;

    public string AppDataRoot;

    public string LastError = null;

    public string Vendor;

    public string Edition;

    public string Contact;

    public bool Verified;

    public string WindowToken;

    /// <summary>
    ///   Add-in version
    /// </summary>
    public Version AddinVersion;

    public static List<string> SearchPaths;

    public List<ResultItem> Results = new List<ResultItem>();

    public ViewMode DisplayMode = ViewMode.Third;

    public SortMode Channel = SortMode.Third;

    public LicenseManager Activation;

    public LicenseStore Store;

    public LicenseChecker Checker;

    public static ProgressWindow2 ActiveProgress;

    public static WindowHost LicenseHost { get; set; }

    public static DialogSession Broker { get; set; }

    public static Dictionary<Guid, string> WindowTokens = new Dictionary<Guid, string>();

    public static string BasePath = StringTable.Lookup011();

    public static WpfStartup StartupHelper = new WpfStartup();

    /// <summary>
    /// Add-in class constructor
    /// </summary>
    public AddinLicense(
      string release, string productName, Version version, string edition
      , string vendor, string contact)
    {
      Release = release;
      AddinVersion = version;
      ProductName = productName;

      Edition = edition;
      Vendor = vendor;
      Contact = contact;

      Codename = StringTable.Lookup000();
      MachineId = StringTable.Lookup001();

      // instantiate all work classes
      Activation
        = new LicenseManager(this);

      Store
        = new LicenseStore(this);

      // The checker takes the activation manager, so Activation has to be created before it.
      Checker
        = new LicenseChecker(this, Activation);

      // Release must hold a plain integer, or int.Parse throws and the constructor stops before
      // any path is set.
      Year = int.Parse(Release);

      // SettingsKey, SearchPaths, BasePath, WindowTokens and ActiveProgress are static and shared
      // by all instances. Creating a second instance overwrites the settings key and search paths
      // of the first.
      SettingsKey

        = ProductName + StringTable.Lookup002() + Release;

      // The licence, config and log paths all sit under AppDataRoot and differ only in their
      // subfolder part. Each is built from the product name and Release.
      AppDataRoot     = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + StringTable.Lookup003();
      LicenseFilePath = AppDataRoot + StringTable.Lookup004() + ProductName + StringTable.Lookup005() + Release + StringTable.Lookup006();
      ConfigPath      = AppDataRoot + StringTable.Lookup007() + ProductName + StringTable.Lookup005() + Release + StringTable.Lookup006();
      LogPath         = AppDataRoot + StringTable.Lookup008() + ProductName + StringTable.Lookup005() + Release + StringTable.Lookup006();
      SearchPaths     = new List<string>

      {

        BasePath + StringTable.Lookup009() + SettingsKey

        , BasePath + StringTable.Lookup009() + ProductName
      };

      var documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

      DocumentsPath = Path.Combine(documents, ProductName + StringTable.Lookup010());

      // This call runs last, so all fields and paths are set before Activation reads them.
      ActivationCode = Activation.GetMasterRecordPath();
    }

    /// <summary>
    /// Wrapper to show windows
    /// </summary>
    /// <param name="w">Window pointer</param>
    /// <param name="nonModal">Determines how to call a window (NonModal/Modal)</param>
    public void ShowWindow(Window w, bool nonModal = false)
    {
      // The owner is set only when OwnerHandle is a window handle; otherwise the window opens
      // without an owner.
      if (UiHelpers.IsWindowHandle(OwnerHandle))
      {
        var helper = new WindowInteropHelper(w);
        helper.Owner = OwnerHandle;
      }

      // ShowDialog blocks the caller until the window closes, while Show returns at once.
      if (nonModal)
        w.Show();
      else
        w.ShowDialog();
    }
    /// <summary>
    /// Full license key check out
    /// </summary>
    public void CheckLicense
      ()
    {
      // Once the status is ValidLicence or ValidTrial, later calls return here without running the
      // checker or showing any dialog again.
      if (LicenseStatus == LicCheckResult.ValidLicence || LicenseStatus == LicCheckResult.ValidTrial) return; // no need to check it again
      LicenseStatus = Checker.CheckLicense(Release);
      switch (LicenseStatus)
      {
        case LicCheckResult.FirstRun:
          {
            var firstRun = new FirstRunWindow(this, Activation, Checker);
            ShowWindow(firstRun);
            break;
          }
        case LicCheckResult.ValidLicence:
        case LicCheckResult.ValidTrial:
          // The activation window appears only when a notice exists and no line of the licence
          // file equals it exactly. A missing licence file counts as not shown.
          var notice = Activation.GetLatestVersion(AddinVersion);
          if (notice != null)
            // check if shown already
            if (!File.Exists(LicenseFilePath

                             )

                || !new List<string>(File.ReadLines(LicenseFilePath

                   )

                ).Contains(notice)

            )
            {
              var activationWindow = new ActivationWindow(notice, this, Activation);
              ShowWindow(activationWindow);
            }

          break;
        // Every status other than FirstRun, ValidLicence and ValidTrial, including Unknown, opens
        // the licence result window.
        default:
          {
            var resultWindow = new LicenseResultWindow(LicenseStatus, this, Activation, Checker);
            ShowWindow(resultWindow);
            break;
          }
      }
    }

    /// <summary>
    /// The code is stored before the activated flag is set.
    /// </summary>
    internal void SaveActivation(string code)
    {
      Activation.SetMasterRecordPath(code);
      Activation.DebugChecker2(true);
    }

    /// <summary>
    /// Creates the progress window
    /// </summary>
    public void ShowProgress(string title = null, string message = null)
    {
      // Each call replaces the shared ActiveProgress with a new window. The window is created but
      // not shown here.
      ActiveProgress

        = new ProgressWindow2(

            this

            , title

            , message

        );
    }

    /// <summary>
    /// Stores the window placement in the window placement string
    /// </summary>
    /// <param name="w">Window pointer</param>
    public void SaveWindowToken(Window w)
    {
      // The handle stays zero until the window has been shown. Calling this earlier captures no
      // real placement.
      WindowToken = WindowPlacementHelper.SavePlacement(new WindowInteropHelper(w).Handle);
    }

    /// <summary>
    /// Restores the window placement from the window placement string
    /// </summary>
    /// <param name="w">Window pointer</param>
    public void RestoreWindowToken(Window w)
    {
      // When nothing has been saved yet, the window keeps its default placement.
      if (WindowToken == null) return;
      WindowPlacementHelper.RestorePlacement(new WindowInteropHelper(w).Handle, WindowToken);
    }

    /// <summary>
    /// Stores the window placement in the window placement dictionary by window ID
    /// </summary>
    /// <param name="w">Window pointer</param>
    /// <param name="t">Window internal identifier GUID</param>
    public void SaveWindowToken(Window w, Guid t)
    {
      // Saving again under the same GUID overwrites the earlier placement.
      WindowTokens [t] = WindowPlacementHelper.SavePlacement(new WindowInteropHelper(w).Handle);
    }

    /// <summary>
    /// Restores the window placement from the window placement dictionary by window ID
    /// </summary>
    /// <param name="w">Window pointer</param>
    /// <param name="t">Window internal identifier GUID</param>
    public void RestoreWindowToken(Window w, Guid t)
    {
      // A GUID with no saved placement leaves the window where it is.
      if (!WindowTokens

            .TryGetValue(t

               ,

               out var token

            ))
        return;
      WindowPlacementHelper.RestorePlacement(new WindowInteropHelper(w).Handle, token);
    }
  }
}
