/*
 * Holds one X, Y, Z coordinate triple together with a selection flag. The properties store values
 * as given, with no conversion, rounding or range checks. The selection setter only writes a
 * changed value and raises no notification.
 */
using System;
using System.Reflection;

namespace RvLiveCoordinates.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class InputCoordinatesItem
    {
        private double _x;
        private double _y;
        private double _z;
        public bool _isSelected;

        [Obfuscation(Exclude = true)]
        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public double Z
        {
            get { return _z; }
            set
            {
                _z = value;
            }
        }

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

        /// <summary>
        /// Leaves all three coordinates at 0. It also lets serializers create the item before they
        /// set its properties.
        /// </summary>
        public InputCoordinatesItem()
        {

        }

        /// <summary>
        /// Goes through the property setters, which store each value unchanged.
        /// </summary>
        public InputCoordinatesItem(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
