/*
 * Simulates sign-in: signIn stores both callbacks, records the editor flag as the signed-in state
 * and then invokes the success callback when the flag is true or the failure callback when it is
 * false. IsSignedIn reports that flag.
 */
using UnityEngine;
using TorroNor;

namespace TorroNor{
public class WebServiceFacade : TreeItem {
	public delegate void ReturnFunction();
	
	protected ReturnFunction onSignin = null;
	protected ReturnFunction onSignInFail = null;
	
	public virtual void signIn(ReturnFunction onSignin, ReturnFunction onSignInFail, bool doFakeSucessInEditor){
		
		this.onSignin = onSignin;
		this.onSignInFail = onSignInFail;
		_fakeSignedIn = doFakeSucessInEditor;
		
		if (doFakeSucessInEditor && onSignin != null)
			onSignin();
		
		if (!doFakeSucessInEditor && onSignInFail != null)
			onSignInFail();
		
		
	}
	bool _fakeSignedIn = false;
	
	public virtual bool IsSignedIn{
		get{return _fakeSignedIn; }
	}
}
}
