using System;
using System.Collections.Generic;
using Prism.Commands;

namespace LantaNix.TankGenerator.Data.GUI
{
    /// <summary>
    /// Keeps the boxes of each delete, so undo shows the last deleted boxes again.
    /// </summary>
    public class UndoManager
    {
        private readonly Stack<List<(int, int, int, CubicBox)>> _states = new Stack<List<(int, int, int, CubicBox)>>();
        private readonly Action _onUndo;

        public UndoManager(Action onUndo)
        {
            _onUndo = onUndo;
            UndoCommand = new DelegateCommand<object>(_ => Undo());
        }

        public DelegateCommand<object> UndoCommand { get; }

        public void PushUndoState(List<(int, int, int, CubicBox)> state)
        {
            _states.Push(state);
        }

        /// <summary>
        /// Does nothing when no delete is left to undo.
        /// </summary>
        private void Undo()
        {
            if (_states.Count == 0)
            {
                return;
            }

            foreach (var (_, _, _, box) in _states.Pop())
            {
                box.Selected = false;
                box.Visible = true;
            }

            _onUndo?.Invoke();
        }
    }
}
