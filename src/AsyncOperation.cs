/*
 * Lets a coroutine yield on a callback-based operation: Execute runs Operation then polls, Wait
 * only polls, until the ResultCallback delegate stores data and sets done.
 */
using System.Collections;
using System;
using System.Collections.Generic;

public class AsyncOperation<T> where T : class {
	public System.Action Operation { get; set; }
	public IEnumerator Execute { get { return GetEnumerator(true); } }
	public IEnumerator Wait { get { return GetEnumerator(false); } }
	public DelegateResult<T> ResultCallback { 
		get { 
			return new DelegateResult<T>(OperationComplete);
		} 
	}
	public AsyncValue<T> Value { get; private set;}
	
	public AsyncOperation() {
		Value = new AsyncValue<T>();
	}
	
	void OperationComplete(T data) {
		Value.data = data;
		Value.done = true;
	}
	
	IEnumerator GetEnumerator(bool doOperation) {
		// Operation runs on the first MoveNext, not when Execute is read.
		if(doOperation) Operation.Invoke();
		while(!Value.done) yield return null;
	}
}

public class AsyncValue<T1> {
	public T1 data;
	public bool done = false;
}
