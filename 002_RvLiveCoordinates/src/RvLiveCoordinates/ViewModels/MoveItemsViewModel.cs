using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.CoordinateLinks;

namespace RvLiveCoordinates.ViewModels
{
    /// <summary>
    /// Scope choice of the Move Items window; the choice is kept in the document's MoveState, so
    /// the window opens with the last one.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MoveItemsViewModel
    {
        private readonly MoveState _settings;

        public List<MoveItemScope> Scopes { get; } = Enum.GetValues(typeof(MoveItemScope)).Cast<MoveItemScope>().ToList();

        public MoveItemScope Scope
        {
            get => _settings.MoveScope;
            set => _settings.MoveScope = value;
        }

        public MoveItemsViewModel(MoveState settings)
        {
            _settings = settings;
        }
    }
}
