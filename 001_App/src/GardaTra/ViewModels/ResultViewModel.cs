/*
 * Builds a result window's view model from a license object after a run. The display mode picks
 * one of two headline texts and one of two image file names. The license's Results fill the list
 * that the window shows through its default collection view. The image loads from a URI built from
 * looked-up strings, the assembly's simple name and the chosen file name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using App.WpfUtilities;
using Licensing;
using Resources;
using GardaTra.DataModels;

namespace GardaTra.ViewModels
{
    public class ResultViewModel : App.Core.ObservableBase
    {
        // fields for bindable properties
        private ObservableCollection<ResultItem> _logCollection;
        private ICollectionView _resultView;
        private BitmapImage _resultImage;
        private string _resultText;
        private string _subText;

        public ObservableCollection<ResultItem> LogCollection
        {
            get => _logCollection;
            set
            {
                if (value != _logCollection)
                {
                    _logCollection = value;
                    OnPropertyChanged();
                }
            }
        }

        public ICollectionView ResultView
        {
            // The null-forgiving operator only silences the compiler warning; the constructor
            // always sets the field.
            get => _resultView!;
        }

        public BitmapImage ResultImage
        {
            get => _resultImage;
            set
            {
                _resultImage = value;
                OnPropertyChanged();
            }
        }

        public string ResultText
        {
            get => _resultText;
            set
            {
                _resultText = value;
                OnPropertyChanged();
            }
        }

        public string SubText
        {
            get => _subText;

            set
            {
                _subText = value;
                OnPropertyChanged();
            }
        }

        // constructor
        public ResultViewModel(AddinLicense _RvbUtils, string subText)
        {
            // Any mode other than ViewMode.First gets the second text. The field is written
            // directly, so no notification is raised.
            _resultText = _RvbUtils.DisplayMode == ViewMode.First
                ? StringTable.Lookup292()
                : StringTable.Lookup291();

            string imgFilename = _RvbUtils.DisplayMode == ViewMode.First
                ? StringTable.Lookup294()
                : StringTable.Lookup293();


            // This goes through the setter, but nothing can subscribe during construction, so the
            // notification reaches no one.
            SubText = subText;

            // ----- LOAD IMAGE file -----
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

            // Finished Successfully/Failed Image/Logo
            _resultImage = new BitmapImage();
            // UriSource takes effect at EndInit, where the image loads; a bad URI fails at the Uri
            // constructor, and a missing image fails here, during construction.
            _resultImage.BeginInit();
            string sourceString = StringTable.Lookup118() + assemblyName + StringTable.Lookup295() + imgFilename;
            _resultImage.UriSource = new Uri(sourceString);
            _resultImage.EndInit();

            // The new collection is a copy of Results, so later changes to Results do not show up
            // here.
            _logCollection = new ObservableCollection<ResultItem>(_RvbUtils.Results);
            // Every binding to this same collection shares the default view. If LogCollection is
            // replaced later, ResultView still wraps the old collection.
            _resultView = CollectionViewSource.GetDefaultView(_logCollection);
        }
    }
}
