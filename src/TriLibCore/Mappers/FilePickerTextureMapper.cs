/*
 * Resolves a texture against the files the user picked, in the same way as the external data
 * mapper. The texture's short filename is compared without case to each picked item that has data,
 * and the first match is wrapped in a new TextureLoadingContext for the loader.
 */
using TriLibCore.Interfaces;
using TriLibCore.SFB;
using TriLibCore.Utils;
using System;
using System.Collections.Generic;
using System.IO;
namespace TriLibCore.Mappers
{
	/// <summary>
	/// Represents a <see cref="TextureMapper"/> implementation used to load Textures with the new FilePicker API.
	/// </summary>
	public class FilePickerTextureMapper : TextureMapper
	{
		/// <summary>
		/// Maps a Texture to the corresponding image selected with <see cref="StandaloneFileBrowser.OpenFilePanelAsync(string, string, string[], bool)"/>.
		/// </summary>
		/// <param name="assetLoaderContext">The Asset Loader Context related to the Texture to be loaded.</param>
		/// <param name="texture">The Texture to be loaded.</param>
		/// <returns>The Texture Loading Context, can be <see langword="null"/> if the <see cref="ITexture"/> path or URI is unknown.</returns>
		public override TextureLoadingContext Map(AssetLoaderContext assetLoaderContext, ITexture texture)
		{
			// Textures without a filename yield null before the custom data is checked, so they
			// never throw here.
			if (string.IsNullOrEmpty(texture.Filename))
				return null;
			if (assetLoaderContext.CustomData is IEnumerable<ItemWithStream> itemWithStreams)
			{
				var shortFilename = FileUtils.GetShortFilename(texture.Filename).ToLowerInvariant();
				foreach (var itemWithStream in itemWithStreams)
				{
					if (!itemWithStream.HasData)
						continue;
					var filename = FileUtils.GetShortFilename(itemWithStream.Name).ToLowerInvariant();
					if (shortFilename == filename)
					{
						// A successful match calls OpenStream on the item and hands that stream to
						// the loader inside the returned context.
						return new TextureLoadingContext
						{
							Context = assetLoaderContext,
							Stream = itemWithStream.OpenStream(),
							Texture = texture
						};
					}
				}
			}
			else
			{
				throw new Exception("Missing custom context data.");
			}
			return null;
		}
	}
}
