/*
 * Draws screen-space lines in immediate-mode GUI by rotating the GUI matrix around the start
 * point, drawing a horizontal rectangle as long as the line, then rotating back. Color lines
 * stretch one cached 1x1 texture over the rectangle, while texture lines tile the texture at its
 * own size. Calls must run where GUI drawing is allowed, such as OnGUI.
 */
using UnityEngine;

namespace TorroNor {
	public static class GuiHelper {
		
		/// <summary>
		/// Shared by all color calls; a color change destroys it and builds a new one, so
		/// alternating colors create a new texture on every call.
		/// </summary>
		private static Texture2D _coloredLineTexture;
		private static Color _coloredLineColor;
		
		
		/// Draws a line with the the given color;
	    public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Color color) {
	        DrawLine(lineStart, lineEnd, color, 1);
	    }
	     
	    /// Draws a line with the the given color and thickness
		public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Color color, int thickness) {
	        if (_coloredLineTexture == null || _coloredLineColor != color) {
	 			_coloredLineColor = color;
	            if (_coloredLineTexture != null) Object.Destroy(_coloredLineTexture); // the old colour's texture is not used again
	            _coloredLineTexture = new Texture2D(1, 1);
	            _coloredLineTexture.SetPixel(0, 0, _coloredLineColor);
	            _coloredLineTexture.wrapMode = TextureWrapMode.Repeat;
	            _coloredLineTexture.Apply();
	        }
	 
	        DrawLineStretched(lineStart, lineEnd, _coloredLineTexture, thickness);
	    }
	     
	 
	     /// Draws a fast line using the given texture. The texture is stretched to fit the line. If your texture is small 
	     /// or simple you might want to consider using this for performance reasons
		public static void DrawLineStretched(Vector2 lineStart, Vector2 lineEnd, Texture2D texture, int thickness) {
	 
	        var diff = lineEnd - lineStart;
	        // Atan covers only -90 to 90 degrees, so left-pointing lines get 180 added: from (0,0)
	        // to (-10,0) gives 0, then 180. A vertical line divides by zero, which gives infinity
	        // and an angle of plus or minus 90.
	        var angle = diff.x == 0 && diff.y == 0 ? 0 : Mathf.Rad2Deg * Mathf.Atan(diff.y / diff.x); // angle in degrees, 0 for a zero-length line
	 
	        if (diff.x < 0) {
	            angle += 180.0f;
	        }
	 
	        // min thickness is 1
	        if (thickness < 1) {
	            thickness = 1;
	        }

	        // Integer division happens before Ceil, so thickness 3 gives offset 1 and the
	        // rectangle runs from y-1 to y+2.
	        int pixelOffset = (int)Mathf.Ceil(thickness / 2);
	 
	        GUIUtility.RotateAroundPivot(angle, lineStart);
	        GUI.DrawTexture(new Rect(lineStart.x, lineStart.y - pixelOffset, diff.magnitude, thickness), texture);
	        // Undoing the rotation keeps later GUI calls unrotated.
	        GUIUtility.RotateAroundPivot(-angle, lineStart);
		}
		
	    /// <summary>
	    /// Draws a (potentially dashed) line using the supplied texture
	    /// </summary>
		public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Texture2D texture) {
	        DrawLine(lineStart, lineEnd, texture, 1);
	    }
	     
	 
	    /// <summary>
	    /// Draws a (potentially dashed) line using the supplied texture
	    /// </summary>
		public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Texture2D texture, int thickness) {
	 
	        var diff = lineEnd - lineStart;
	 
	        var angle = diff.x == 0 && diff.y == 0 ? 0 : Mathf.Rad2Deg * Mathf.Atan(diff.y / diff.x); // angle in degrees, 0 for a zero-length line
	 
	        if (diff.x < 0) {
	            angle += 180.0f;
	        }
	 
	        // min thickness is 1
	        if (thickness < 1) {
	            thickness = 1;
	        }
	 
	        int pixelOffset = (int)Mathf.Ceil(thickness / 2);
	 
	        var length = Vector2.Distance(lineStart, lineEnd); // distance between the two points. we'll use this for the real rectangle width
	        var rect = new Rect(lineStart.x, lineStart.y - pixelOffset, length, thickness);
	 
	        GUIUtility.RotateAroundPivot(angle, lineStart);
	 
	        // The group clips tiles to the line rectangle, so the last partial tile in each row is
	        // cut off at the line's end; tile positions are relative to the group.
	        GUI.BeginGroup(rect);
	        {
	            int lineWidth = Mathf.RoundToInt(rect.width);
	            int lineHeight = Mathf.RoundToInt(rect.height);
	 
	            for (int y = 0; y < lineHeight; y += texture.height) {
	                for (int x = 0; x < lineWidth; x += texture.width) {
	                    GUI.DrawTexture(new Rect(x, y, texture.width, texture.height), texture);
	                }
	            }
	        }
	        GUI.EndGroup();
	 
	        GUIUtility.RotateAroundPivot(-angle, lineStart);
		
		}
	}
}
