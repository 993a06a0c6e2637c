/*
 * Provides static helpers, where LerpRect blends each of a rectangle's four fields independently.
 */
using UnityEngine;
namespace TorroNor{
	public class Utils {


		/*------------------------------------------------------------------------------*/
		//lerp a rect into another
		public static void LerpRect( Rect from, Rect to, float t, ref Rect result ){
			// Mathf.Lerp clamps t to 0..1, so with x going from 0 to 10 and t at 0.5, x becomes 5.
			result.x = Mathf.Lerp( from.x, to.x, t );
			result.y = Mathf.Lerp( from.y, to.y, t );

			result.width = Mathf.Lerp( from.width, to.width, t );
			result.height = Mathf.Lerp( from.height, to.height, t );
		}

	}
}
