/*
 * One movie of a MovieComponentGroup. The texture is fetched through MovieTextureManager when the
 * movie is played and released by stopMovie. Once a played movie has ended and delayFrames more
 * update calls have passed, the completion callback runs once. A movie that is not found counts as
 * ended at once, so the group still moves on to its next phase.
 */
using UnityEngine;

namespace TorroNor
{
	public class MovieTextureInfo
	{
		private string movieName;
		private Vector2 size;
		private bool doLoop;
		
		private MovieTexture movie;
		private DisplayObject.ReturnFunction onComplete;
		private int delayFramesLeft;
		private bool isWaitingForEnd;
		
		public MovieTextureInfo(string movieName, Vector2 size, bool doLoop)
		{
			this.movieName = movieName;
			this.size = size;
			this.doLoop = doLoop;
		}
		
		public void playMovie(DisplayObject.ReturnFunction onComplete, int delayFrames)
		{
			if (movie == null)
			{
				movie = MovieTextureManager.findMovie(movieName);
			}
			this.onComplete = onComplete;
			delayFramesLeft = delayFrames;
			isWaitingForEnd = true;
			
			if (movie == null)
			{
				Debug.LogWarning("MovieTextureInfo: movie [" + movieName + "] not found");
				return;
			}
			movie.Play();
		}
		
		public void update()
		{
			if (!isWaitingForEnd || (movie != null && movie.isPlaying)) return;
			
			if (delayFramesLeft > 0)
			{
				delayFramesLeft--;
				return;
			}
			
			isWaitingForEnd = false;
			if (doLoop && movie != null)
			{
				movie.Stop(); // rewind for the next pass
			}
			if (onComplete != null) onComplete();
		}
		
		/// <summary>
		/// Draws the current frame filling size at the origin of the group that is open.
		/// </summary>
		public void onGUI()
		{
			if (movie != null)
			{
				GUI.DrawTexture(new Rect(0, 0, size.x, size.y), movie);
			}
		}
		
		public void stopMovie()
		{
			isWaitingForEnd = false;
			if (movie != null)
			{
				movie.Stop();
			}
			movie = null; // unloads the texture
		}
	}
}
