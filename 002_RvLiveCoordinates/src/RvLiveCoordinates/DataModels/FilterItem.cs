/*
 * Describes a selectable filter by name and integer id. IsPlaceholder marks entries that stand for
 * no real filter.
 */
using System;
using System.Reflection;

namespace RvLiveCoordinates.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class FilterItem
    {
        public bool _isSelected;

        [Obfuscation(Exclude = true)]
        public string Name { get; set; } 

        /// <summary>
        /// Starts at -1 until a caller assigns an id.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public int Id { get; set; } = -1;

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

        [Obfuscation(Exclude = true)]
        public bool IsPlaceholder { get; set; } = false;

        public FilterItem()
        {
            
        }
    }
}
