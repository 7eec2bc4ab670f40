using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using App.Core;
using App.Security;
using App.WindowHosting;
using App.WpfUtilities;
using Licensing;
using Resources;
using GardaTra
  .Components;

namespace ProgressDialogs
{
  public class ProgressWindow : Window, IComponentConnector
  {
    public LogRunViewModel ViewModel;
    private IntPtr targetHandle;
    internal ProgressBar DetailProgress;
    internal TextBlock StatusText;
    internal ProgressBar OverallProgress;
    internal ItemsControl ItemsList;
    internal ToggleButton PauseToggle;
    internal Button CloseButton;
    private bool contentLoaded;

    public ProgressWindow(WindowStartInfo startInfo)
    {
      targetHandle = IntPtr.Zero;
      InitializeComponent();
      Title = startInfo.Text;
      ViewModel = new LogRunViewModel();
      DataContext = ViewModel;
    }

    public void UpdateProgress(
      string message, int detailMax, int detailValue, int overallMax, int overallValue)
    {
      Dispatcher

        .BeginInvoke(

           new UiAction(

               delegate

               {
                 OverallProgress
                   .Maximum

                   = overallMax;

                 OverallProgress
                     .Value

                   = overallValue;

                 StatusText.Text = message ?? StringTable.Lookup106();
                 DetailProgress.Maximum

                   = detailMax;

                 DetailProgress
                     .Value

                   = detailValue;
               }
             )
             , DispatcherPriority.Background

           ,

           Array.Empty<object>()

        );
    }

    public void SetStatus(string message)
    {
      Dispatcher

        .BeginInvoke(

           new UiAction(

               delegate { ViewModel.StartLogging(message); }


             )
             , DispatcherPriority.Send

           ,

           Array.Empty<object>()

        );
    }

    public void ShowToggleLabel()
    {
      Dispatcher

        .BeginInvoke(new UiAction(SetToggleLabel)

             , DispatcherPriority.Background

           ,

           Array.Empty<object>()

        );
    }

    public void ShowCompleted()
    {
      Dispatcher

        .BeginInvoke(new UiAction(ApplyCompleted)

             , DispatcherPriority.Background

           ,

           Array.Empty<object>()

        );
    }

    public void RequestClose(IntPtr handle)
    {
      targetHandle = handle;
      Dispatcher

        .BeginInvoke(

           new UiAction(CloseTarget)
             , DispatcherPriority.Background

           ,

           Array.Empty<object>()

        );
    }

    private void SetToggleLabel()
    {
      PauseToggle.Content = StringTable.Lookup012();
    }

    private void CloseTarget()
    {
      ViewModel.IsDone = true;
      try
      {
        WindowCloser
              .CloseWindow(targetHandle);
      }
      catch (Exception)
      {
      }

      Close();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "9.0.8.0")]
    public void InitializeComponent()
    {
      if (contentLoaded)
        return;
      contentLoaded = true;
      Uri resourceLocater = new Uri(StringTable.Lookup013(), UriKind.Relative);
      Application

        .LoadComponent(

           this

           , resourceLocater

        );
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "9.0.8.0")]
    internal Delegate CreateEventDelegate(Type delegateType, string handler)
    {
      return Delegate.CreateDelegate(

        delegateType

        , this

        , handler);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "9.0.8.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          DetailProgress = (ProgressBar)target;
          return;
        case 2:
          StatusText = (TextBlock)target;
          return;
        case 3:
          OverallProgress = (ProgressBar)target;
          return;
        case 4:
          ItemsList = (ItemsControl)target;
          return;
        case 5:
          PauseToggle = (ToggleButton)target;
          return;
        case 6:
          CloseButton = (Button)target;
          CloseButton.Click += CloseButton_Click;
          return;
        default:
          contentLoaded = true;
          return;
      }
    }

    private void ApplyCompleted()
    {
      CloseButton.Visibility = Visibility.Visible;
      PauseToggle.Visibility = Visibility.Collapsed;
      OverallProgress.Value = OverallProgress.Maximum;
      DetailProgress.Value = DetailProgress.Maximum;
      OverallProgress.Visibility = Visibility.Collapsed;
      StatusText.Visibility = Visibility.Collapsed;
    }

    private delegate void UiAction();
  }

  public class AboutWindow : Window, IComponentConnector
  {
    private static AddinLicense license;
    internal Button ActivateButton;
    internal TextBlock SubtitleText;
    internal TextBlock TitleText;
    private bool contentLoaded;

    public AboutWindow(AddinLicense addinLicense)
    {
      InitializeComponent();
      license = addinLicense;
      TitleText.Text = addinLicense.ProductName;
      FontFamily fontFamily = UiHelpers.GetFontFamily();
      SubtitleText.FontFamily = fontFamily;
      TitleText.FontFamily = fontFamily;
      if (license.LicenseStatus == LicCheckResult.ValidLicence)
        ActivateButton.Visibility = Visibility.Visible;
      else
        ActivateButton.Visibility = Visibility.Collapsed;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      FolderLauncher

        .OpenLocation(

             e

                 .Uri

                 .ToString()

        );
    }

    private void ActivateButton_Click(object sender, RoutedEventArgs e)
    {
      if (license

          .LicenseStatus

          !=

          LicCheckResult.

            ValidLicence

        )
        return;
      if (license

          .Activation

          .RequestNewLicence(license, false))
      {
        string text = StringTable.Lookup014();
        MessageBox

          .Show(text, StringTable.Lookup015(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        Close();
        Window owner = Owner;
        if (owner != null)
          owner.Close();
      }
      else
      {
        string text2 = StringTable.Lookup016();
        MessageBox

          .Show(text2, StringTable.Lookup015(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "9.0.8.0")]
    public void InitializeComponent()
    {
      if (contentLoaded)
        return;
      contentLoaded = true;
      Uri resourceLocater = new Uri(StringTable.Lookup017(), UriKind.Relative);
      Application

        .LoadComponent(

           this

           , resourceLocater

        );
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "9.0.8.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          ActivateButton = (Button)target;
          ActivateButton.Click += ActivateButton_Click;
          return;
        case 2:
          SubtitleText = (TextBlock)target;
          return;
        case 3:
          TitleText = (TextBlock)target;
          return;
        case 4:
          ((Hyperlink)target).RequestNavigate += Hyperlink_RequestNavigate;
          return;
        case 5:
          ((Hyperlink)target).RequestNavigate += Hyperlink_RequestNavigate;
          return;
        case 6:
          ((Hyperlink)target).RequestNavigate += Hyperlink_RequestNavigate;
          return;
        case 7:
          ((Hyperlink)target).RequestNavigate += Hyperlink_RequestNavigate;
          return;
        case 8:
          ((Hyperlink)target).RequestNavigate += Hyperlink_RequestNavigate;
          return;
        default:
          contentLoaded = true;
          return;
      }
    }
  }
}
