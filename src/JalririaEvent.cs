using System;

/// <summary>
/// EventType must be a delegate type; any other target becomes null after the cast and adds no
/// listener.
/// </summary>
public class JalririaEvent<EventType>
	where EventType : class
{
	private Delegate _genericDelegate;
	private Action _codeToRun;

	public JalririaEvent() {
	}
	
	public JalririaEvent(Action codeToRun) {
		this._codeToRun = codeToRun;
	}
	
	/// <summary>
	/// Removing before combining means repeated Listen calls with the same target register it only
	/// once.
	/// </summary>
	public void Listen( EventType target)
	{
		// First, if a function was specified to be run on listening, run it automatically
		if (_codeToRun != null) {
			_codeToRun ();
		}
		Delegate d = target as Delegate;
		if (_genericDelegate != null)
			_genericDelegate = Delegate.Remove (_genericDelegate, d);
		_genericDelegate = Delegate.Combine (_genericDelegate, d);
	}
	
	public void Unlisten( EventType target)
	{
		Delegate d = target as Delegate;
		if (_genericDelegate != null)
			_genericDelegate = Delegate.Remove (_genericDelegate, d);
	}
	
	/// <summary>
	/// Arguments must match each listener's signature; a listener that throws, including on a
	/// mismatch, is removed.
	/// </summary>
	public void Invoke( params object[] p)
	{
		if (_genericDelegate == null) {
			return;
		}
		
		// This line here makes the delegate use the ..safe.. version (GetInvocationList) of calling CallBack functions.
		// Without it, if any method subscribed to the event triggers an Exception
		// the code will halt and not execute any other subscribers
		Delegate[] dels =  _genericDelegate.GetInvocationList();
		
		// Iterate the delegates backwards so we can remove invalidated (Exceptioned) methods
		for (int i=dels.Length-1; i>=0; --i) {
			Delegate del = dels[i];
		    try
		    {
				del.DynamicInvoke(p);
		    }
		    catch (Exception)
		    {
				// If the execution of the CallBack fails, meaning an object is dead, just remove it
				_genericDelegate = Delegate.RemoveAll (_genericDelegate, del);
		    }
		}
	}
	
	public void ClearListeners()
	{
		_genericDelegate = null;
	}
}
