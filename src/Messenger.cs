using System.Collections;
using UnityEngine;


/// <summary>
/// Broadcast hub keyed by listener-type string. Each key holds an ArrayList of GameObjects, and
/// every one of them receives each Message sent under that key.
/// </summary>
public class Messenger
{
	#region Listen

	/// <summary>
	/// Listen the specified listenerType and go.
	/// </summary>
	/// <param name='listenerType'>
	/// Listen type.
	/// </param>
	/// <param name='go'>
	/// Go.
	/// </param>
	public static void Listen( string listenerType, GameObject go )
	{
		// A Hashtable indexer returns null for a missing key, so the first Listen for a type
		// creates its list.
		if ( listeners[ listenerType ] == null )
		{
			listeners[ listenerType ] = new ArrayList();
		}

		var list = ( ArrayList ) listeners[ listenerType ];
		// Registering the same object twice is ignored, so a message reaches each object at most
		// once per Send.
		if ( list.Contains( go ) )
		{
			return;
		}
		list.Add( go );
	}

	/// <summary>
	/// Registers the component's GameObject, not the component, so every script on that object can
	/// receive the message.
	/// </summary>
	public static void Listen( string listenerType, Component component )
	{
		Listen( listenerType, component.gameObject );
	}

	#endregion


	#region Stop Listen

	/// <summary>
	/// Stops the listen.
	/// </summary>
	/// <param name='listenerType'>
	/// Listen type.
	/// </param>
	/// <param name='go'>
	/// Go.
	/// </param>
	public static void StopListen( string listenerType, GameObject go )
	{
		// An unknown type gives a null list, making StopListen a no-op for types that never had
		// listeners.
		var list = ( ArrayList ) listeners[ listenerType ];
		if ( list == null )
		{
			return;
		}

		list.Remove( go );
	}

	#endregion

	#region Send


	/// <summary>
	/// Send the specified msg.
	/// </summary>
	/// <param name='msg'>
	/// Message.
	/// </param>
	public static void Send( Message msg )
	{
		// Sending under a type nobody listens to does nothing.
		if (listeners[ msg.listenerType ] == null)
		{
			return;
		}
		
		foreach ( GameObject go in ((ArrayList)listeners[ msg.listenerType ]).ToArray() )
		{
			// Destroyed objects stay in the list until StopListen and compare equal to null here,
			// so they are skipped rather than messaged.
			if (go == null) continue;
			// DontRequireReceiver lets an object with no method of that name ignore the message
			// without Unity logging an error.
			go.SendMessage( msg.functionName, msg, SendMessageOptions.DontRequireReceiver );
		}
	}
	#endregion

	#region STATIC
	private static Hashtable listeners = new Hashtable();
	#endregion
}
