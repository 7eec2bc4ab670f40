/*
 * Describes a family type choice. Until a caller assigns values, it holds a name taken from the
 * string table, the invalid element id to show that no element is chosen, and one-level-based
 * placement.
 */
using System;
using System.Reflection;
using Autodesk.Revit.DB;
using Resources;


namespace RvLiveCoordinates.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class FamilyTypeItem
    {
        [Obfuscation(Exclude = true)]
        public string Name { get; set; } = StringTable.GetText040();

        [Obfuscation(Exclude = true)]
        public ElementId Id { get; set; } = ElementId.InvalidElementId;

        [Obfuscation(Exclude = true)]
        public FamilyPlacementType PlacementType { get; set; } = FamilyPlacementType.OneLevelBased;

        public FamilyTypeItem()
        {

        }
    }
}
