/*
 * Finds movie textures by name where the framework keeps named assets: the lookUp.<name> entry that
 * KickStart.StoreAdditionalAsset writes for bundle assets and additionalAssetsToParse points at the
 * tree item that holds the MovieTexture. getMovie hands out a MovieTextureInfo that plays it.
 */
using UnityEngine;

namespace TorroNor
{
	public class MovieTextureManager
	{
		/// <summary>
		/// doLoop marks a movie that is played again and again, as a group's main loop is: each
		/// time it ends it is rewound, so the next playMovie starts it from its first frame.
		/// </summary>
		public static MovieTextureInfo getMovie(string movieName, Vector2 size, bool doLoop)
		{
			return new MovieTextureInfo(movieName, size, doLoop);
		}
		
		/// <summary>
		/// Returns null when no asset of that name was stored.
		/// </summary>
		public static MovieTexture findMovie(string movieName)
		{
			TreeItem lookUp = FacadeManager.Instance.getItem("lookUp." + movieName);
			if (lookUp == null)
			{
				return null;
			}
			TreeItem asset = FacadeManager.Instance.getItem(lookUp.Value.String);
			return asset == null ? null : asset.Value.GetValue<MovieTexture>();
		}
	}
}
