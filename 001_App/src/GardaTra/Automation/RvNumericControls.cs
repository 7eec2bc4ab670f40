/*
 * Exposes the IntegerUpDown and NumericUpDown controls to UI Automation as spinners that support
 * the RangeValue pattern. Each peer answers pattern requests with itself and reads value, bounds,
 * step and read-only state from the control it wraps, converting them to double. Writes from
 * automation clients come back through SetValue, which checks that the peer is enabled and the
 * value is within bounds before assigning the control's Value. RaiseValueChanged reports a change
 * to automation clients as a pair of doubles.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using GardaTra.Controls;


namespace GardaTra.Automation {
    public class IntegerUpDownAutomationPeer : FrameworkElementAutomationPeer, IRangeValueProvider {
        public IntegerUpDownAutomationPeer(IntegerUpDown owner) : base(owner) { }

        public override object GetPattern(PatternInterface patternInterface) {
            // Return the IRangeValueProvider for RangeValuePatternIdentifiers.Pattern or
            // the default implementation for anything else.
            if (patternInterface == PatternInterface.RangeValue)
                return this;
            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Owner is the control passed to the constructor, so this cast always sees an
        /// IntegerUpDown.
        /// </summary>
        IntegerUpDown OwnerControl { get { return (IntegerUpDown)Owner; } }

        double IRangeValueProvider.Value {
            get { return OwnerControl.Value; }
        }

        double IRangeValueProvider.Minimum {
            get { return OwnerControl.Minimum; }
        }

        double IRangeValueProvider.Maximum {
            get { return OwnerControl.Maximum; }
        }

        double IRangeValueProvider.SmallChange {
            get { return OwnerControl.Increment; }
        }

        /// <summary>
        /// No separate large step exists, so LargeChange reports the same Increment as SmallChange.
        /// </summary>
        double IRangeValueProvider.LargeChange {
            get { return OwnerControl.Increment; }
        }

        bool IRangeValueProvider.IsReadOnly {
            get { return OwnerControl.IsReadOnly; }
        }

        /// <summary>
        /// Rejects the write with ElementNotEnabledException while the peer reports itself as
        /// disabled.
        /// </summary>
        void IRangeValueProvider.SetValue(double value) {
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            // The cast truncates toward zero, so 3.9 becomes 3 and -2.7 becomes -2 before the
            // range check.
            int val = (int)value;
            IntegerUpDown owner = OwnerControl;
            // The check runs after truncation, so with Maximum 10 a request of 10.5 becomes 10 and
            // is accepted.
            if (val < owner.Minimum || val > owner.Maximum)
                throw new ArgumentOutOfRangeException("value");

            owner.Value = val;
        }

        protected override string GetClassNameCore() {
            return "IntegerUpDown";
        }

        protected override AutomationControlType GetAutomationControlTypeCore() {
            return AutomationControlType.Spinner;
        }

        /// <summary>
        /// Both values are widened to double because the RangeValue Value property is published as
        /// a double.
        /// </summary>
        internal void RaiseValueChanged(int oldValue, int newValue) {
            RaisePropertyChangedEvent(RangeValuePatternIdentifiers.ValueProperty, (double)oldValue, (double)newValue);
        }
    }

    /// <summary>
    /// Same pattern as the integer peer, but values are held as decimal and converted to and from
    /// double.
    /// </summary>
    public class NumericUpDownAutomationPeer : FrameworkElementAutomationPeer, IRangeValueProvider {
        public NumericUpDownAutomationPeer(NumericUpDown owner) : base(owner) { }

        public override object GetPattern(PatternInterface patternInterface) {
            // Return the IRangeValueProvider for RangeValuePatternIdentifiers.Pattern or
            // the default implementation for anything else.
            if (patternInterface == PatternInterface.RangeValue)
                return this;
            return base.GetPattern(patternInterface);
        }

        NumericUpDown OwnerControl { get { return (NumericUpDown)Owner; } }

        double IRangeValueProvider.Value {
            get { return (double)OwnerControl.Value; }
        }

        double IRangeValueProvider.Minimum {
            get { return (double)OwnerControl.Minimum; }
        }

        double IRangeValueProvider.Maximum {
            get { return (double)OwnerControl.Maximum; }
        }

        double IRangeValueProvider.SmallChange {
            get { return (double)OwnerControl.Increment; }
        }

        double IRangeValueProvider.LargeChange {
            get { return (double)OwnerControl.Increment; }
        }

        bool IRangeValueProvider.IsReadOnly {
            get { return OwnerControl.IsReadOnly; }
        }

        void IRangeValueProvider.SetValue(double value) {
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            // The cast from double throws OverflowException for NaN, infinity or values outside
            // the decimal range, before the bounds check runs.
            decimal val = (decimal)value;
            NumericUpDown owner = OwnerControl;
            // Bounds are compared in decimal, so a double such as 0.1 is checked after its
            // conversion to decimal.
            if (val < owner.Minimum || val > owner.Maximum)
                throw new ArgumentOutOfRangeException("value");

            owner.Value = val;
        }

        protected override string GetClassNameCore() {
            return "NumericUpDown";
        }

        protected override AutomationControlType GetAutomationControlTypeCore() {
            return AutomationControlType.Spinner;
        }

        /// <summary>
        /// Converting to double can lose precision for decimals with many significant digits.
        /// </summary>
        internal void RaiseValueChanged(decimal oldValue, decimal newValue) {
            RaisePropertyChangedEvent(RangeValuePatternIdentifiers.ValueProperty, (double)oldValue, (double)newValue);
        }
    }
}
