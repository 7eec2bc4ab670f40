/*
 * Groups a chosen family type, a base point and a list of input coordinates. InputCoordinates
 * stays null until a caller assigns a list.
 */
using System.Collections.Generic;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;

namespace RvLiveCoordinates.CoordinateLinks
{
    public class DocumentState
    {
        public FamilyTypeItem FamilyType { get; set; }

        public CoordinateBase BasePoint { get; set; }

        public List<InputCoordinatesItem> InputCoordinates { get; set; }

        public DocumentState()
        {

        }
    }
}
