/*
 * Resolves a model's external dependency against the files the user picked, which the loader's
 * custom data holds as ItemWithStream items. Names are compared by short filename without case.
 * The first matching item that has data is opened as a stream, and its name becomes the final
 * path. No match gives a null stream and a null path.
 */
using TriLibCore.SFB;
using TriLibCore.Utils;
using System;
using System.Collections.Generic;
using System.IO;
namespace TriLibCore.Mappers
{
	/// <summary>
	/// Represents a <see cref="ExternalDataMapper"/> implementation used to locate external resources when using the new FilePicker API.
	/// </summary>
	public class FilePickerExternalDataMapper : ExternalDataMapper
	{
		/// <summary>
		/// Maps Asset Dependencies to the corresponding selected files with <see cref="StandaloneFileBrowser.OpenFilePanelAsync(string, string, string[], bool)"/>.
		/// </summary>
		/// <param name="assetLoaderContext">The Asset Loader Context related to the Zip Archive.</param>
		/// <param name="originalFilename">The file path or URI to local or remote (may be required depending of your loading method implementation) files to be loaded.</param>
		/// <param name="finalPath">The mapped file path or URI, can be a local file system path or a URI, when using URIs it's a good practice to override also <see cref="ExternalDataMapper.GetUriWebRequestMiddleware"/>.</param>
		/// <returns>The mapped Stream, can be <see langword="null"/> if the path or URI is unknown.</returns>
		public override Stream Map(AssetLoaderContext assetLoaderContext, string originalFilename, out string finalPath)
		{
			// An empty or null name returns null at once, before the custom data is checked, so it
			// never throws.
			if (!string.IsNullOrEmpty(originalFilename))
			{
				if (assetLoaderContext.CustomData is IEnumerable<ItemWithStream> itemWithStreams)
				{
					var shortFilename = FileUtils.GetShortFilename(originalFilename).ToLowerInvariant();
					foreach (var itemWithStream in itemWithStreams)
					{
						// Items without data are skipped, so a name match on one of them never
						// ends the search.
						if (!itemWithStream.HasData)
							continue;
						var filename = FileUtils.GetShortFilename(itemWithStream.Name).ToLowerInvariant();
						if (shortFilename == filename)
						{
							finalPath = itemWithStream.Name;
							return itemWithStream.OpenStream();
						}
					}
				}
				else
				{
					throw new Exception("Missing custom context data.");
				}
			}
			finalPath = null;
			return null;
		}
	}
}
