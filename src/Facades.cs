/*
 * Typed shortcuts to facade instances stored on the FacadeManager singleton's value. Register
 * refuses null and logs an error.
 */
using UnityEngine;

namespace TorroNor
{
	public class Facades<T> where T : class
	{
		public static T Instance
		{
			get
			{
				return FacadeManager.Instance.Value.GetValue<T>();
			}
		}

		public static void Register( T instance )
	    {
	        if( instance == null )
	        {
	            Debug.LogError( "" + typeof( T ).Name + " is null when registering" );
	            return;
	        }

	        FacadeManager.Instance.Value.SetValue<T>( instance );
	    }
	}
}
