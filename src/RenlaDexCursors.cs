/*
 * Exposes an eyedropper cursor, built once from an embedded bitmap resource.
 */
namespace CommonResource
{
    using System.Windows.Forms;

    public static class RenlaDexCursors
    {
        public static Cursor EyeDropperCursor { get; } = new Cursor(Properties.Resources.EyeDropper.GetHicon());
    }
}
