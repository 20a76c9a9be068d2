/*
 * Forwards each queued telemetry event to Flurry. Init hooks EventAdded, which copies every entry
 * as strings, including the "event" key itself, and logs them under the "event" name.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

public class FlurryTelemetry : PrilalioTelemetry
{
	protected override void Init()
	{
		base.Init();
		queuedTelemetry.eventAddedDelegate = EventAdded;
	}
	
	void EventAdded(OrderedDictionary param)
	{
		string eventName = param["event"].ToString();
		Dictionary<string, string> paramsDict = new Dictionary<string, string>();
		foreach( DictionaryEntry pair in param )
		{
			paramsDict.Add(pair.Key.ToString(), pair.Value.ToString());
		}
		FlurryWrapper.logEventWithParameters(eventName, paramsDict, false );
	}
}
