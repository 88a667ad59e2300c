/*
 * A generic undo/redo history over cloneable snapshots, with a ShapeList specialisation. Current
 * is the working copy that callers edit. AddUndoPoint records it when its fingerprint differs from
 * the last recorded one. Undo and Redo move snapshots between the two stacks and always hand out
 * clones, so edits never alter a stored snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonResource
{
    using CommonResource.Utils;

    public class UndoStack<T> : ViewModelBase where T : class, IItem<T>
    {
        /// <summary>
        /// The constructor clones its argument twice, so the caller's object, the baseline and
        /// Current are three separate instances.
        /// </summary>
        private readonly T _initialItem;
        protected readonly Stack<T> _undoStack = new Stack<T>();
        protected readonly Stack<T> _redoStack = new Stack<T>();
        private string _hash;

        private bool _canUndo;
        public bool CanUndo
        {
            get { return _canUndo; }
            private set { Set(ref _canUndo, value); }
        }

        private bool _canRedo;
        public bool CanRedo
        {
            get { return _canRedo; }
            private set { Set(ref _canRedo, value); }
        }

        private T _current;
        public T Current
        {
            get { return _current; }
            private set { Set(ref _current, value); }
        }

        public UndoStack(T item)
        {
            _initialItem = item.Clone();
            Current = _initialItem.Clone();
            _hash = Current.UndoStackId;
        }

        public bool AddUndoPoint()
        {
            Current.UndoStackId = Current.GetUndoStackId();

            // Nothing is recorded when the fingerprint is unchanged, so repeated calls without
            // edits do not stack up.
            if (Current.UndoStackId == _hash)
                return false;

            _redoStack.Clear();
            // Current itself is stored, then replaced by a clone, so the stored snapshot stays
            // frozen while editing continues on the copy.
            _undoStack.Push(Current);
            _hash = Current.UndoStackId;

            Current = Current.Clone();

            CanRedo = false;
            CanUndo = true;

            return true;
        }

        public bool Undo()
        {
            if (!CanUndo) return false;

            var currentHash = Current.GetUndoStackId();

            // If Current has unrecorded edits, it is pushed to redo and the undo stack is not
            // popped. This undo therefore discards only those edits, and Redo can bring them back.
            if (currentHash != _hash)
            {
                Current.UndoStackId = currentHash; // Changed before undo
                _redoStack.Push(Current);
            }
            else
            {
                _redoStack.Push(_undoStack.Pop());
            }

            CanRedo = true;

            Current = ((_undoStack.Count > 0) ? _undoStack.Peek() : _initialItem).Clone();
            _hash = Current.UndoStackId;

            // With initial id A and recorded B and C, the first Undo pops C and the second pops B,
            // leaving _hash equal to A, so CanUndo turns false.
            CanUndo = (_undoStack.Count > 0) || (_hash != _initialItem.UndoStackId);

            return true;
        }

        public bool Redo()
        {
            if (!CanRedo) return false;

            _undoStack.Push(_redoStack.Pop());
            CanUndo = true;

            Current = _undoStack.Peek().Clone();
            _hash = Current.UndoStackId;

            CanRedo = _redoStack.Count > 0;

            return true;
        }

        public string Debug()
        {
            return $"{_initialItem}\n--------\n{string.Join("\n", _undoStack.Reverse())}\n  ===> {Current}\n{string.Join("\n", _redoStack)}";
        }
    }

    public class ShapeListUndoStack : UndoStack<ShapeList>
    {
        public ShapeListUndoStack(ShapeList item) : base(item)
        {
        }

        /// <summary>
        /// True when any recorded snapshot holds a crop whose cropped part is other than its
        /// original image.
        /// </summary>
        public bool HasCrop => _undoStack.Any(s => s.CropInfo != null && s.CropInfo.CroppedPart != s.CropInfo.OriginalImage);
    }
}
