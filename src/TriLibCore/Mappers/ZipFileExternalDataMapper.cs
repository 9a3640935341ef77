/*
 * Resolves a model's external dependency by searching the zip archive held in the loader's custom
 * data for a file whose short name matches the requested one, ignoring case and folders. The
 * matching entry becomes a stream through AssetLoaderZip, and the archive's own name is reported
 * as the final path. When nothing matches, both the stream and the path are null.
 */
using System;
using System.IO;
using TriLibCore.Utils;
using ICSharpCode.SharpZipLib.Zip;
namespace TriLibCore.Mappers
{
	/// <summary>
	/// Represents a <see cref="ExternalDataMapper"/> implementation used to locate external resources inside a Zip Archive.
	/// </summary>
	public class ZipFileExternalDataMapper : ExternalDataMapper
	{
		/// <summary>
		/// Maps Asset Dependencies to the corresponding file in a Zip Archive.
		/// </summary>
		/// <param name="assetLoaderContext">The Asset Loader Context related to the Zip Archive.</param>
		/// <param name="originalFilename">The file path or URI to local or remote (may be required depending of your loading method implementation) files to be loaded.</param>
		/// <param name="finalPath">The mapped file path or URI, can be a local file system path or a URI, when using URIs it's a good practice to override also <see cref="ExternalDataMapper.GetUriWebRequestMiddleware"/>.</param>
		/// <returns>The image corresponding file inside the Zip Stream.</returns>
		public override Stream Map(AssetLoaderContext assetLoaderContext, string originalFilename, out string finalPath)
		{
			// The as-cast yields null when custom data is absent or of another type, so both cases
			// throw below.
			var zipLoadCustomContextData = assetLoaderContext.CustomData as ZipLoadCustomContextData;
			if (zipLoadCustomContextData == null)
			{
				throw new Exception("Missing custom context data.");
			}
			var zipFile = zipLoadCustomContextData.ZipFile;
			if (zipFile == null)
			{
				throw new Exception("Zip file instance is null.");
			}
			// Only short names are compared, so "textures/Wood.PNG" matches "wood.png"; if several
			// entries share a short name, the first one enumerated wins.
			var shortFilename = FileUtils.GetShortFilename(originalFilename).ToLowerInvariant();
			foreach (ZipEntry zipEntry in zipFile)
			{
				if (zipEntry.IsFile)
				{
					var filename = FileUtils.GetShortFilename(zipEntry.Name).ToLowerInvariant();
					if (shortFilename == filename)
					{
						finalPath = zipFile.Name;
						return AssetLoaderZip.ZipFileEntryToStream(out _, zipEntry, zipFile);
					}
				}
			}
			finalPath = null;
			return null;
		}
	}
}
