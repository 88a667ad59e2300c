/*
 * Serializable list of shape kinds, with measuring and selection variants of several shapes; None
 * comes first, so it is the default value.
 */
using System;

namespace CommonResource
{
    [Serializable]
    public enum DrawShapeType
    {
        None,
        Rectangle,
        Ellipse,
        Arrow,
        Text,
        Path,
        PathEnclosed,
        Image,
        MeasureLine,
        MeasureGrid,
        MeasureRectangle,
        MeasureEllipse,
        MeasurePathEnclosed,
        SelectRectangle,
        SelectEllipse,
        SelectPath,
        MeasurePath,
        Sequence,
        SelectChip,
        Table
    }
}
