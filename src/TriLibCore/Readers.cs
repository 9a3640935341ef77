/*
 * Maps file extensions to the bundled model readers. Extensions joins every reader's extension
 * list in one fixed order. FindReaderForExtension checks the readers in that same order and
 * returns a new instance of the first one whose list contains the extension, or null when none
 * does.
 */
using System.Collections.Generic;
using TriLibCore.Fbx.Reader;
using TriLibCore.Gltf.Reader;
using TriLibCore.Obj.Reader;
using TriLibCore.Ply.Reader;
using TriLibCore.Stl.Reader;
using TriLibCore.ThreeMf.Reader;

namespace TriLibCore
{
    /// <summary>Represents a static Loaders accessor.</summary>
    public class Readers
    {
        /// <summary>Gets the Supported Extensions list.</summary>
        public static IList<string> Extensions
        {
            get
            {
                // Builds a new list on every get, so a caller that changes it does not affect
                // later reads; an extension listed by two readers appears twice.
                var retVal = new List<string>();
                retVal.AddRange(FbxReader.GetExtensions());
                retVal.AddRange(GltfReader.GetExtensions());
                retVal.AddRange(ObjReader.GetExtensions());
                retVal.AddRange(StlReader.GetExtensions());
                retVal.AddRange(PlyReader.GetExtensions());
                retVal.AddRange(ThreeMfReader.GetExtensions());
                return retVal;
            }
        }

        /// <summary>Finds the Reader Instance for the file extension.</summary>
        public static ReaderBase FindReaderForExtension(string extension)
        {
            // The first match in this order wins, so an extension listed by several readers goes
            // to the earliest of them.
            if (FbxReader.GetExtensions().Contains(extension))
            {
                // Each call creates a new reader, so callers never share one instance.
                return new FbxReader();
            }

            if (GltfReader.GetExtensions().Contains(extension))
            {
                return new GltfReader();
            }

            if (ObjReader.GetExtensions().Contains(extension))
            {
                return new ObjReader();
            }

            if (StlReader.GetExtensions().Contains(extension))
            {
                return new StlReader();
            }

            if (PlyReader.GetExtensions().Contains(extension))
            {
                return new PlyReader();
            }

            if (ThreeMfReader.GetExtensions().Contains(extension))
            {
                return new ThreeMfReader();
            }

            // No reader lists the extension, so callers must handle null.
            return null;
        }
    }
}
