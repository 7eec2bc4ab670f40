/*
 * Describes a selectable phase with an integer id and a name. The IsSelected setter stores a value
 * only when it differs from the current one, and it raises no change notification.
 */
using System;
using System.Reflection;

namespace RvLiveCoordinates.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PhaseItem
    {
        public bool _isSelected;

        [Obfuscation(Exclude = true)]
        public int IdInt { get; set; }

        [Obfuscation(Exclude = true)]
        public string Name { get; set; }

        [Obfuscation(Exclude = true)]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                }
            }
        }

        public PhaseItem()
        {

        }
    }
}
