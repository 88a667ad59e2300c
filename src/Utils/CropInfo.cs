/*
 * Immutable record of a region cut from a bitmap: the source, the cut-out bitmap and its
 * rectangle.
 */
using System.Drawing;

namespace CommonResource.Utils
{
    public class CropInfo
    {
        public Bitmap OriginalImage { get; }
        public Bitmap CroppedPart { get; }
        public Rectangle Position { get; }

        public CropInfo(Bitmap originalImage, Bitmap croppedPart, Rectangle position)
        {
            OriginalImage = originalImage;
            CroppedPart = croppedPart;
            Position = position;
        }

        /// <summary>
        /// Shallow copy: both instances share the same two bitmaps.
        /// </summary>
        public CropInfo Clone() => new CropInfo(OriginalImage, CroppedPart, Position);
        /// <summary>
        /// Built from the bitmaps' hash codes and the position's location only, so two crops
        /// differing only in size give the same string.
        /// </summary>
        public string Hash => $"{OriginalImage.GetHashCode()}|{CroppedPart.GetHashCode()}|{Position.Location}";
    }
}
