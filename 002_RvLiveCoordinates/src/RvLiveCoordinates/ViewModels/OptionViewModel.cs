using System.Reflection;

namespace RvLiveCoordinates.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class OptionViewModel
    {
        public bool LiveUpdate { get; set; }

        public bool UpdateOnOpened { get; set; }

        public OptionViewModel(bool liveUpdate, bool updateOnOpened)
        {
            LiveUpdate = liveUpdate;
            UpdateOnOpened = updateOnOpened;
        }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public OptionViewModel() { }
    }
}
