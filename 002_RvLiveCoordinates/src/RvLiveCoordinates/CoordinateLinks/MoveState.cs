/*
 * Holds the scope for moving items, which starts as MoveItemScope.All.
 */
using RvLiveCoordinates.Components;

namespace RvLiveCoordinates.CoordinateLinks
{
    public class MoveState
    {
        public MoveItemScope MoveScope { get; set; } = MoveItemScope.All;

        public MoveState()
        {

        }
    }
}
