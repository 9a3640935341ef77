using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using UnityEngine.Networking;

namespace TriLibCore
{
    /// <summary>Represents the Uri Loading Additional Custom Data Class.</summary>
    public class UriLoadCustomContextData
    {
        /// <summary>A reference to the UnityWebRequest instance.</summary>
        public UnityWebRequest UnityWebRequest;

        /// <summary>Custom Data</summary>
        public object CustomData;
    }

    /// <summary>Represents the Zip Loading Additional Custom Data Class.</summary>
    public class ZipLoadCustomContextData
    {
        /// <summary>A reference to the ZipFile instance.</summary>
        public ZipFile ZipFile;

        /// <summary>A reference to the Zip file's content stream.</summary>
        public Stream Stream;

        /// <summary>Custom Data</summary>
        public object CustomData;

        /// <summary>Error Event</summary>
        public Action<IContextualizedError> OnError;

        /// <summary>Materials Event</summary>
        public Action<AssetLoaderContext> OnMaterialsLoad;
    }
}
