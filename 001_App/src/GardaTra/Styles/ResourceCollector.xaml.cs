/*
 * A resource dictionary that fills itself from its XAML through InitializeComponent. One shared
 * instance is created when the type initializes and is exposed as Instance.
 */
using System.Windows;

namespace GardaTra.Styles
{
    public partial class ResourceCollector : ResourceDictionary
    {
        private static readonly ResourceCollector _instance = new ResourceCollector();

        public static ResourceCollector Instance
        {
            get { return _instance; }
        }

        public ResourceCollector()
        {
            InitializeComponent();
        }
    }
}
