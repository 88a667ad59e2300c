/*
 * Checks that ShapeListUndoStack records changes made to Current as undo points, and that Undo and
 * Redo move between those states while CanUndo and CanRedo stay in step, both with and without
 * crop info.
 */
using System.Drawing;
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    public class UndoStackTests
    {
        [Fact]
        public void AddingAShapeCanBeUndoneAndRedone()
        {
            var image = new Bitmap(8, 8);
            // The list given to the constructor is the starting state, so there is nothing to undo
            // yet.
            var stack = new ShapeListUndoStack(new ShapeList { CropInfo = new CropInfo(image, image, Rectangle.Empty) });
            Assert.False(stack.CanUndo);

            stack.Current.Add(new DrawShape(10, 20, DrawShapeType.Rectangle) { Width = 30, Height = 40 });
            Assert.True(stack.AddUndoPoint());
            // A second call with no change in between returns false and records no new point.
            Assert.False(stack.AddUndoPoint());
            Assert.True(stack.CanUndo);
            Assert.False(stack.CanRedo);

            // Undo goes back to the empty list the stack was built with, which leaves nothing
            // further to undo.
            Assert.True(stack.Undo());
            Assert.Empty(stack.Current);
            Assert.False(stack.CanUndo);
            Assert.True(stack.CanRedo);

            Assert.True(stack.Redo());
            var shape = Assert.Single(stack.Current);
            Assert.Equal(DrawShapeType.Rectangle, shape.Shape_Type);
            Assert.Equal(new Rectangle(10, 20, 30, 40), new Rectangle(shape.X, shape.Y, shape.Width, shape.Height));
            Assert.False(stack.CanRedo);
        }

        [Fact]
        public void AListWithoutCropInfoCanBeUndone()
        {
            // This list has no CropInfo, and the undo path must still work without it.
            var stack = new ShapeListUndoStack(new ShapeList());

            stack.Current.Add(new DrawShape(10, 20, DrawShapeType.Rectangle));
            Assert.True(stack.AddUndoPoint());
            Assert.True(stack.Undo());

            Assert.Empty(stack.Current);
        }
    }
}
