/*
 * A list of drawing shapes that can be snapshotted for undo. GetUndoStackId turns the shapes'
 * fields and the crop state into an MD5 fingerprint, and UndoStack compares these fingerprints to
 * see whether anything changed. Clone deep-copies the shapes by a binary serialization round trip
 * and keeps the selection pointing into the copy. Load and Save write shape lists to disk through
 * BinaryFormatter and the shape binder. Load normalises older arrow records as it reads.
 */
using System.Collections.Generic;

namespace CommonResource
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using Utils;

    public class ShapeList : List<DrawShape>, IItem<ShapeList>
    {
        public string UndoStackId { get; set; }

        public override string ToString() => UndoStackId;

        /// <summary>
        /// Writes each shape's properties in a fixed order into a memory stream and hashes the
        /// bytes. Equal shape data in the same order therefore gives the same id, and reordering
        /// the shapes changes it. With no shapes and no crop, the hash covers an empty stream.
        /// </summary>
        public string GetUndoStackId()
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memoryStream))
                {
                    foreach (var shape in this)
                    {
                        writer.Write((int) shape.Shape_Type);
                        writer.Write(shape.Pen_Color.ToArgb());
                        writer.Write(shape.X);
                        writer.Write(shape.Y);
                        writer.Write(shape.LabelPos);
                        writer.Write(shape.ArrowBegin);
                        writer.Write(shape.ArrowEnd);
                        writer.Write(shape.Width);
                        writer.Write(shape.Height);
                        writer.Write(shape.Pen_Width);
                        writer.Write(shape.Text);
                        writer.Write(shape.Font);
                        writer.Write(shape.Font_Size);
                        writer.Write(shape.isBold);
                        writer.Write(shape.isItalic);
                        writer.Write(shape.isSelected);
                        writer.Write(shape.GridWidth);
                        writer.Write(shape.isGridText);
                        writer.Write(shape.isDrawBox);
                        writer.Write(shape.isFilled);
                        writer.Write(shape.Transparency);
                        writer.Write(shape.ArrowHead);
                        writer.Write(shape.UnitOfMeas ?? "");
                        writer.Write(shape.TableRows);
                        writer.Write(shape.TableColumns);
                        writer.Write(shape.PathPoints.Count);
                    }

                    // The crop enters the fingerprint through its images' hash codes and its
                    // position, so a new crop, or one moved, yields a new id.
                    if (CropInfo != null)
                    {
                        writer.Write(CropInfo.OriginalImage.GetHashCode());
                        writer.Write(CropInfo.CroppedPart.GetHashCode());
                        writer.Write(CropInfo.Position.X);
                        writer.Write(CropInfo.Position.Y);
                    }

                    // The writer has advanced the stream to its end, so it must be rewound before
                    // hashing. BitConverter.ToString renders the digest as hyphen-separated hex
                    // pairs.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return BitConverter.ToString(MD5.Create().ComputeHash(memoryStream)) ?? "";
                }
            }
        }

        /// <summary>
        /// Currently selected shape
        /// May or maybe not be part of this list
        /// </summary>
        public DrawShape SelectedShape { get; set; }

        /// <summary>
        /// This is stored on the list because it its motified on undo/redo operations
        /// </summary>
        public DrawShape SelectionArea { get; set; }

        /// <summary>
        /// This is stored on the list because it its motified on undo/redo operations
        /// </summary>
        public Utils.CropInfo CropInfo { get; set; }

        /// <summary>
        /// UndoStackId is copied as is rather than recomputed, so a fresh clone reports the same id
        /// as its source until something calls GetUndoStackId.
        /// </summary>
        public ShapeList Clone()
        {
            var list = new ShapeList
                       {
                           UndoStackId = UndoStackId,
                           CropInfo = CropInfo?.Clone(),
                           SelectionArea = SelectionArea?.Clone()
                       };

            if (this.Any())
            {
                using (var memoryStream = new MemoryStream())
                {
                    // Serializing the whole list in one call keeps references shared between
                    // shapes intact within the copy, and the copy shares no shape objects with
                    // this list.
                    var fmt = new BinaryFormatter {Binder = DrawShapeSerializationBinder.Default};
                    fmt.Serialize(memoryStream, this.ToList());

                    memoryStream.Seek(0, SeekOrigin.Begin);

                    var newList = (List<DrawShape>) fmt.Deserialize(memoryStream);
                    list.AddRange(newList);
                }

                // The selection is remapped by position, because the copy holds new objects. If
                // the selected shape is the selection area, or is not in this list, the clone's
                // SelectedShape stays null.
                if (SelectedShape != null && SelectedShape != SelectionArea)
                {
                    var i = IndexOf(SelectedShape);
                    list.SelectedShape = (i >= 0) ? list[i] : null;
                }
            }

            return list;
        }

        /// <summary>
        /// Any failure, whether an unreadable file or a wrong type, is swallowed, so a missing or
        /// damaged file yields an empty list, never an exception.
        /// </summary>
        public static List<DrawShape> Load(string fileName)
        {
            if (File.Exists(fileName))
                try
                {
                    using (var stream = File.Open(fileName, FileMode.Open))
                    {
                        var fmt = new BinaryFormatter {Binder = DrawShapeSerializationBinder.Default};
                        var list = (List<DrawShape>) fmt.Deserialize(stream);

                        // Selection and hover flags are cleared because a loaded drawing starts
                        // with nothing selected.
                        list.ForEach(s =>
                        {
                            s.isSelected = s.hasCursor = false;
                        });

                        // Shape moves when pos is BL, TR, BR
                        list.Where(s => s.Shape_Type == DrawShapeType.Arrow || (s.Shape_Type == DrawShapeType.MeasureLine && s.ArrowPos != null)).ForEach(s =>
                        {
                            // Converts an anchor corner into a signed extent: the start moves to
                            // the recorded corner and the size is negated, so the shape covers the
                            // same area. For TR with X=10 and Width=30, X becomes 40 and Width
                            // becomes -30.
                            switch (s.ArrowPos)
                            {
                                case "TR":
                                    s.X += s.Width;
                                    s.Width = -s.Width;
                                    break;
                                case "BL":
                                    s.Y += s.Height;
                                    s.Height = -s.Height;
                                    break;
                                case "BR":
                                    s.X += s.Width;
                                    s.Width = -s.Width;
                                    s.Y += s.Height;
                                    s.Height = -s.Height;
                                    break;
                            }

                            // ArrowPos is cleared so that a later save does not shift the shape a
                            // second time.
                            s.ArrowPos = null;
                        });

                        return list;
                    }
                }
                catch
                {
                }

            return new List<DrawShape>();
        }

        /// <summary>
        /// The optional grid is appended only to the saved copy, never to this list.
        /// </summary>
        public void Save(string fileName, DrawShape grid)
        {
            // The old file is removed first, so an empty drawing leaves no file behind at all.
            FileExtensions.TryDeleteFile(fileName);
            
            var shapes = this.ToList();
            
            if (grid != null)
                shapes.Add(grid);

            if (shapes.Any())
            {
                // Selection flags are cleared on this list's own shapes before writing, so a
                // reloaded drawing starts unselected; the grid shape is not touched.
                ForEach(shape => { shape.isSelected = false; });

                using (Stream stream = File.Open(fileName, FileMode.Create))
                {
                    var fmt = new BinaryFormatter {Binder = DrawShapeSerializationBinder.Default};
                    fmt.Serialize(stream, shapes);
                    stream.Close();
                }

                // The saved file is marked hidden.
                FileExtensions.SetHidden(fileName);
            }
        }
    }
}
