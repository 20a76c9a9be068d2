/*
 * Holds one int, float, string and bool value passed as an EventDelegate's parameters. Init must
 * run before CopyFrom, which copies the values and rebinds the delegate to this holder.
 */
using UnityEngine;

public class JalririaDelegateDataholder : MonoBehaviour
{
    private EventDelegate _del;
	public int intParamValue;
	public float floatParamValue;
	public string stringParamValue;
	public bool boolParamValue;
	
	public EventDelegate Callback {
		get {
			return _del;
		}
	}
	
	public void Init(EventDelegate del) {
		this._del = del;
	}
	
	public void CopyFrom(JalririaDelegateDataholder other) {
		this.intParamValue = other.intParamValue;
		this.floatParamValue = other.floatParamValue;
		this.stringParamValue = other.stringParamValue;
		this.boolParamValue = other.boolParamValue;
		JalririaExtensions.SetParams (this._del, this);
	}
}
