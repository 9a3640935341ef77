// Stand-in for the TriLib model loader types that src/TriLibCore and Networking.cs use. The loader
// downloads the URI through UnityWebRequest, opens a zip with SharpZipLib, takes the first entry
// that Readers has a reader for, and hands the callbacks a root GameObject named after it, with an
// AssetUnloader. No mesh is parsed. Any failure goes to the error callback.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using TriLibCore.Interfaces;
using TriLibCore.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
    }

    public class AssetLoaderContext
    {
        public GameObject RootGameObject;
        public object CustomData;
    }

    public interface IContextualizedError
    {
    }

    public class ContextualizedError : Exception, IContextualizedError
    {
        public ContextualizedError(string message) : base(message)
        {
        }

        public override string ToString() => "TriLib error: " + Message;
    }

    public abstract class ExternalDataMapper
    {
        public abstract Stream Map(AssetLoaderContext assetLoaderContext, string originalFilename, out string finalPath);
    }

    public abstract class TextureMapper
    {
        public abstract TextureLoadingContext Map(AssetLoaderContext assetLoaderContext, ITexture texture);
    }

    public class TextureLoadingContext
    {
        public AssetLoaderContext Context;
        public Stream Stream;
        public ITexture Texture;
    }

    public abstract class ReaderBase
    {
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions() => new AssetLoaderOptions();
    }

    public static class AssetLoaderZip
    {
        /// <summary>The entry's bytes as a stream, and its extension in lower case without the dot.</summary>
        public static Stream ZipFileEntryToStream(out string fileExtension, ZipEntry zipEntry, ZipFile zipFile)
        {
            fileExtension = Path.GetExtension(zipEntry.Name).TrimStart('.').ToLowerInvariant();
            var memory = new MemoryStream();
            using (Stream entry = zipFile.GetInputStream(zipEntry))
            {
                entry.CopyTo(memory);
            }
            memory.Position = 0;
            return memory;
        }
    }

    public static class AssetDownloader
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner runner;

        public static UnityWebRequest CreateWebRequest(string uri) => UnityWebRequest.Get(uri);

        public static Coroutine LoadModelFromUri(UnityWebRequest unityWebRequest, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions,
            object customContextData, string fileExtension, bool? isZipFile)
        {
            if (runner == null)
            {
                runner = new GameObject("TriLibDownloader").AddComponent<Runner>();
                UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
            }
            // onProgress, wrapperGameObject and assetLoaderOptions are not passed on, so no
            // progress is reported and the root is not parented under the wrapper, as TriLib does.
            return runner.StartCoroutine(Load(unityWebRequest, onLoad, onMaterialsLoad, onError, customContextData, fileExtension, isZipFile == true));
        }

        private static IEnumerator Load(UnityWebRequest request, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<IContextualizedError> onError, object customContextData, string fileExtension, bool isZip)
        {
            yield return request.SendWebRequest();
            var context = new AssetLoaderContext { CustomData = customContextData };
            if (request.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke(new ContextualizedError(request.error));
                yield break;
            }
            string modelName;
            try
            {
                byte[] data = request.downloadHandler.data;
                // Without a zip the downloaded bytes are never read: a known extension alone
                // yields a root named after it, for example "Model.fbx".
                modelName = isZip ? FindModelInZip(data, context, onError, onMaterialsLoad) : Readers.FindReaderForExtension(fileExtension) != null ? "Model." + fileExtension : null;
            }
            catch (Exception e)
            {
                onError?.Invoke(new ContextualizedError(e.Message));
                yield break;
            }
            if (modelName == null)
            {
                onError?.Invoke(new ContextualizedError("No model file that a reader reads"));
                yield break;
            }
            var root = new GameObject(modelName);
            AssetUnloader unloader = root.AddComponent<AssetUnloader>();
            unloader.Allocations = new List<UnityEngine.Object>();
            unloader.Id = AssetUnloader.GetNextId();
            context.RootGameObject = root;
            onLoad?.Invoke(context);
            // Both callbacks run back to back in the same frame with the same childless root,
            // whereas TriLib calls onMaterialsLoad only after materials and textures have loaded.
            onMaterialsLoad?.Invoke(context);
        }

        private static string FindModelInZip(byte[] data, AssetLoaderContext context, Action<IContextualizedError> onError, Action<AssetLoaderContext> onMaterialsLoad)
        {
            var stream = new MemoryStream(data);
            var zipFile = new ZipFile(stream);
            context.CustomData = new ZipLoadCustomContextData { ZipFile = zipFile, Stream = stream, CustomData = context.CustomData, OnError = onError, OnMaterialsLoad = onMaterialsLoad };
            foreach (ZipEntry entry in zipFile)
            {
                if (entry.IsFile && Readers.FindReaderForExtension(Path.GetExtension(entry.Name).TrimStart('.').ToLowerInvariant()) != null)
                {
                    return FileUtils.GetShortFilename(entry.Name);
                }
            }
            return null;
        }
    }
}

namespace TriLibCore.Interfaces
{
    public interface ITexture
    {
        string Filename { get; }
    }
}

namespace TriLibCore.Utils
{
    public static class FileUtils
    {
        public static string GetShortFilename(string path)
        {
            int slash = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
            return path.Substring(slash + 1);
        }
    }
}

namespace TriLibCore.SFB
{
    /// <summary>A file that the player picked, with its content.</summary>
    public class ItemWithStream
    {
        public string Name { get; set; }
        public Stream Stream { get; set; }
        public bool HasData => Stream != null;

        public Stream OpenStream() => Stream;
    }
}

namespace TriLibCore.Fbx.Reader
{
    public class FbxReader : ReaderBase
    {
        public static IList<string> GetExtensions() => new List<string> { "fbx" };
    }
}

namespace TriLibCore.Gltf.Reader
{
    public class GltfReader : ReaderBase
    {
        public static IList<string> GetExtensions() => new List<string> { "gltf", "glb" };
    }
}

namespace TriLibCore.Obj.Reader
{
    public class ObjReader : ReaderBase
    {
        public static IList<string> GetExtensions() => new List<string> { "obj" };
    }
}

namespace TriLibCore.Stl.Reader
{
    public class StlReader : ReaderBase
    {
        public static IList<string> GetExtensions() => new List<string> { "stl" };
    }
}

namespace TriLibCore.Ply.Reader
{
    public class PlyReader : ReaderBase
    {
        public static IList<string> GetExtensions() => new List<string> { "ply" };
    }
}

namespace TriLibCore.ThreeMf.Reader
{
    public class ThreeMfReader : ReaderBase
    {
        public static IList<string> GetExtensions() => new List<string> { "3mf" };
    }
}
