/*
 * Message subclasses send themselves through Messenger from their constructors, so creating one
 * delivers it.
 */
using UnityEngine;

public class Message
{
	public string listenerType;
	public string functionName;
	
	public Message()
	{
		
	}
	
	public void SendMessage(string type)
	{
		this.listenerType = type;
        // Substring(7) drops the seven characters of "Message", so MessageChooseMonster gives
        // "_ChooseMonster", the method name SendMessage calls on listeners.
        this.functionName = "_" + this.GetType().ToString().Substring(7);

        Messenger.Send(this);
	}

}

public class MessageTest : Message
{
	public int id;
	
	public MessageTest(int id)
	{
		this.id = id;
		this.SendMessage("test");
	}
}

public class MessageChooseMonster : Message
{
	public int index;
	
	public MessageChooseMonster(int index)
	{
		this.index = index;
		this.SendMessage("chooseMonster");
	}
}

public class MessageChoosePlayer : Message
{
	public int index;
	
	public MessageChoosePlayer(int index)
	{
		this.index = index;
		this.SendMessage("choosePlayer");
	}
}
