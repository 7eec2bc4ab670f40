/*
 * Describes a parameter by name and integer type, with separate selected and checked flags. Only
 * the checked flag has a side effect when set.
 */
using System;
using System.Reflection;
using System.Windows;
using Resources;

namespace RvLiveCoordinates.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ParamItem
    {
        public bool _isSelected;
        private bool _isChecked;

        [Obfuscation(Exclude = true)]
        public string Name { get; set; } 

        [Obfuscation(Exclude = true)]
        public int Type { get; set; }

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
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Unchecking a checked item first shows a blocking message box, then clears the
                // flag. Checking an item, or setting the value it already has, shows nothing.
                if (_isChecked == true && value == false) 
                    MessageBox.Show(StringTable.GetText122());

                if (value != _isChecked)
                {
                    _isChecked = value;
                }
            }
        }

        public ParamItem()
        {

        }
    }
}
