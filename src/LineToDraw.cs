/*
 * Defines a serializable line stored as integer start and end coordinates, and a serialization
 * binder through which binary formatting resolves the shape types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CommonResource
{
    using System;
    using System.Diagnostics;
    using CommonResource.Utils;

    [Serializable]
    [DebuggerDisplay("{StartX};{StartY}-{EndX};{EndY}")]
    public class LineToDraw
    {
        public int StartX;
        public int StartY;
        public int EndX;
        public int EndY;
    }

    public class DrawShapeSerializationBinder : SerializationBinder
    {
        private DrawShapeSerializationBinder()
        {
        }

        public static DrawShapeSerializationBinder Default { get; } = new DrawShapeSerializationBinder();

        /// <summary>
        /// For an assembly other than CommonResource, only generic lists of LineToDraw or DrawShape
        /// resolve, mapped to this assembly's list types, and anything else returns null. Names
        /// from CommonResource are looked up in this assembly.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (!assemblyName.StartsWith("CommonResource,"))
            {
                if (typeName.StartsWith("System.Collections.Generic.List`1[[CommonResource.LineToDraw,"))
                    return typeof(List<LineToDraw>);
                if (typeName.StartsWith("System.Collections.Generic.List`1[[CommonResource.DrawShape,"))
                    return typeof(List<DrawShape>);
                return null;
            }
            return typeof(DrawShapeSerializationBinder).Assembly.GetType(typeName);
        }
    }
}
