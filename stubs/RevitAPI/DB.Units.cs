// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. Units: internal length is feet; ForgeTypeId (new in 2021) and the legacy
// UnitType / DisplayUnitType families side by side, both converting alike.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() { TypeId = ""; }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-1.0.0");
        public static ForgeTypeId Area => new ForgeTypeId("autodesk.spec.aec:area-1.0.0");
        public static ForgeTypeId Volume => new ForgeTypeId("autodesk.spec.aec:volume-1.0.0");
        public static ForgeTypeId Angle => new ForgeTypeId("autodesk.spec.aec:angle-1.0.0");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec.aec:number-1.0.0");

        internal static ForgeTypeId FromUnitType(UnitType t)
        {
            switch (t)
            {
                case UnitType.UT_Length: return Length;
                case UnitType.UT_Area: return Area;
                case UnitType.UT_Volume: return Volume;
                case UnitType.UT_Angle: return Angle;
                case UnitType.UT_Number: return Number;
                default: return new ForgeTypeId();
            }
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet => new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Inches => new ForgeTypeId("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId FeetFractionalInches => new ForgeTypeId("autodesk.unit.unit:feetFractionalInches-1.0.0");
        public static ForgeTypeId FractionalInches => new ForgeTypeId("autodesk.unit.unit:fractionalInches-1.0.0");
        public static ForgeTypeId Meters => new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Centimeters => new ForgeTypeId("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Millimeters => new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId SquareFeet => new ForgeTypeId("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId SquareMeters => new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId CubicFeet => new ForgeTypeId("autodesk.unit.unit:cubicFeet-1.0.1");
        public static ForgeTypeId CubicMeters => new ForgeTypeId("autodesk.unit.unit:cubicMeters-1.0.1");
        public static ForgeTypeId Degrees => new ForgeTypeId("autodesk.unit.unit:degrees-1.0.1");
        public static ForgeTypeId Radians => new ForgeTypeId("autodesk.unit.unit:radians-1.0.1");
        public static ForgeTypeId General => new ForgeTypeId("autodesk.unit.unit:general-1.0.1");
    }

    /// <summary>Revit 2021 legacy display units (deprecated in 2021).</summary>
    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2, DUT_CUSTOM = -1, DUT_METERS = 0, DUT_CENTIMETERS = 1, DUT_MILLIMETERS = 2,
        DUT_DECIMAL_FEET = 3, DUT_FEET_FRACTIONAL_INCHES = 4, DUT_FRACTIONAL_INCHES = 5, DUT_DECIMAL_INCHES = 6,
    }

    public enum UnitSystem { Metric = 0, Imperial = 1 }

    /// <summary>Unit table: value in unit = value in internal units * factor.</summary>
    internal static class UnitTable
    {
        internal static readonly (ForgeTypeId Id, DisplayUnitType Dut, double Factor, string Label, bool Imperial)[] Rows =
        {
            (UnitTypeId.Feet, DisplayUnitType.DUT_DECIMAL_FEET, 1.0, "Feet", true),
            (UnitTypeId.FeetFractionalInches, DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, 1.0, "Feet and fractional inches", true),
            (UnitTypeId.Inches, DisplayUnitType.DUT_DECIMAL_INCHES, 12.0, "Inches", true),
            (UnitTypeId.FractionalInches, DisplayUnitType.DUT_FRACTIONAL_INCHES, 12.0, "Fractional inches", true),
            (UnitTypeId.Meters, DisplayUnitType.DUT_METERS, 0.3048, "Meters", false),
            (UnitTypeId.Centimeters, DisplayUnitType.DUT_CENTIMETERS, 30.48, "Centimeters", false),
            (UnitTypeId.Millimeters, DisplayUnitType.DUT_MILLIMETERS, 304.8, "Millimeters", false),
            (UnitTypeId.SquareFeet, DisplayUnitType.DUT_UNDEFINED, 1.0, "Square feet", true),
            (UnitTypeId.SquareMeters, DisplayUnitType.DUT_UNDEFINED, 0.09290304, "Square meters", false),
            (UnitTypeId.CubicFeet, DisplayUnitType.DUT_UNDEFINED, 1.0, "Cubic feet", true),
            (UnitTypeId.CubicMeters, DisplayUnitType.DUT_UNDEFINED, 0.028316846592, "Cubic meters", false),
            (UnitTypeId.Degrees, DisplayUnitType.DUT_UNDEFINED, 180.0 / Math.PI, "Degrees", false),
            (UnitTypeId.Radians, DisplayUnitType.DUT_UNDEFINED, 1.0, "Radians", false),
            (UnitTypeId.General, DisplayUnitType.DUT_UNDEFINED, 1.0, "General", false),
        };

        internal static (ForgeTypeId Id, DisplayUnitType Dut, double Factor, string Label, bool Imperial) Of(ForgeTypeId id) =>
            Rows.FirstOrDefault(r => r.Id == id) is var r && r.Id != null ? r
                : throw new Exceptions.ArgumentException($"'{id}' is not a valid unit.");

        internal static (ForgeTypeId Id, DisplayUnitType Dut, double Factor, string Label, bool Imperial) Of(DisplayUnitType dut) =>
            Rows.FirstOrDefault(r => r.Dut == dut && dut != DisplayUnitType.DUT_UNDEFINED) is var r && r.Id != null ? r
                : throw new Exceptions.ArgumentException($"'{dut}' is not a valid display unit.");
    }

    public static class UnitUtils
    {
        /// <summary>
        /// Only the fourteen units listed in UnitTable convert in this stub, and any other
        /// ForgeTypeId throws ArgumentException. Revit converts every unit it defines.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitTable.Of(unitTypeId).Factor;
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitTable.Of(unitTypeId).Factor;
        /// <summary>
        /// This stub's DisplayUnitType has only the seven length units, while Revit's legacy enum
        /// also has members such as DUT_SQUARE_METERS or DUT_DECIMAL_DEGREES. Legacy conversion and
        /// labels therefore work here for lengths only. FormatOptions.DisplayUnits also gives
        /// DUT_UNDEFINED for area, volume and angle units, where Revit names the matching display
        /// unit.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value * UnitTable.Of(displayUnit).Factor;
        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value / UnitTable.Of(displayUnit).Factor;
    }

    public static class LabelUtils
    {
        public static string GetLabelFor(DisplayUnitType displayUnitType) => UnitTable.Of(displayUnitType).Label;
    }

    public class FormatOptions
    {
        private ForgeTypeId unit;
        public FormatOptions(ForgeTypeId unitTypeId, double accuracy) { unit = unitTypeId; Accuracy = accuracy; }

        public double Accuracy { get; set; } = 0.01;
        public ForgeTypeId GetUnitTypeId() => unit;
        public DisplayUnitType DisplayUnits
        {
            get => UnitTable.Of(unit).Dut;
            set => unit = UnitTable.Of(value).Id;
        }

        internal FormatOptions Copy() => new FormatOptions(unit, Accuracy);

        /// <summary>Display value rounded to Accuracy, digits as many as Accuracy has.</summary>
        internal string Format(double internalValue)
        {
            var v = UnitUtils.ConvertFromInternalUnits(internalValue, unit);
            if (Accuracy > 0) v = Math.Round(v / Accuracy) * Accuracy;
            var digits = Accuracy > 0 && Accuracy < 1 ? Math.Min(9, (int)Math.Ceiling(-Math.Log10(Accuracy) - 1e-9)) : 0;
            // Fractional units come out here as a plain decimal, unlike Revit, which writes feet
            // and fractional inches as feet and inches with fractions. For the imperial length
            // default, Accuracy is 1/256/12 ≈ 0.000326 and Ceiling(3.487) gives 4 digits, so 1.5
            // feet reads "1.5000".
            return v.ToString("F" + digits, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Format options per spec (length, area, volume, angle, number).</summary>
    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> options = new Dictionary<ForgeTypeId, FormatOptions>();

        /// <summary>Metric: millimetres (accuracy 1); imperial: feet and fractional inches (1/256").</summary>
        public Units(UnitSystem unitSystem)
        {
            bool metric = unitSystem == UnitSystem.Metric;
            options[SpecTypeId.Length] = metric ? new FormatOptions(UnitTypeId.Millimeters, 1) : new FormatOptions(UnitTypeId.FeetFractionalInches, 1.0 / 256 / 12);
            options[SpecTypeId.Area] = metric ? new FormatOptions(UnitTypeId.SquareMeters, 0.01) : new FormatOptions(UnitTypeId.SquareFeet, 0.01);
            options[SpecTypeId.Volume] = metric ? new FormatOptions(UnitTypeId.CubicMeters, 0.01) : new FormatOptions(UnitTypeId.CubicFeet, 0.01);
            options[SpecTypeId.Angle] = new FormatOptions(UnitTypeId.Degrees, 0.01);
            options[SpecTypeId.Number] = new FormatOptions(UnitTypeId.General, 0.01);
        }

        private Units() { }

        /// <summary>
        /// In this stub, only the five specs filled in by the constructor have format options, and
        /// any other spec throws ArgumentException. Revit keeps format options for every measurable
        /// spec.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            options.TryGetValue(specTypeId, out var fo) ? fo.Copy() : throw new Exceptions.ArgumentException($"'{specTypeId}' is not a spec with format options.");

        public FormatOptions GetFormatOptions(UnitType unitType) => GetFormatOptions(SpecTypeId.FromUnitType(unitType));

        internal bool IsImperialLength => UnitTable.Of(options[SpecTypeId.Length].GetUnitTypeId()).Imperial;

        internal Units Copy()
        {
            var u = new Units();
            foreach (var kv in options) u.options[kv.Key] = kv.Value.Copy();
            return u;
        }
    }
}
