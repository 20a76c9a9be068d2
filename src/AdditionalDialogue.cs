using System;
using System.Collections.Generic;

/// <summary>
/// Extra chat lines of a quest (Quest.additionalDialogues), appended to the quest chat, or a
/// dungeon end event, whose localization key contains localizationKey. The lines are read from the
/// language sheet like the quest's own: localizationKey_1, _2 ... until a key is missing, the
/// speaker code in the AB column (0 master, 1 player, 2 monster, 3 and 4 the left and right NPC)
/// and the NPC sprite in the AA column.
/// </summary>
[Serializable]
public class AdditionalDialogue
{
	public string localizationKey;
	public bool UseAdditionalDialogue = true;

	[NonSerialized]
	private List<Chat> _chats = new List<Chat>();

	/// <summary>
	/// Reads the lines from the sheet again, replacing those read before.
	/// </summary>
	public void PopulateChatType(string sheet)
	{
		if (_chats == null)
			_chats = new List<Chat>();
		_chats.Clear();
		if (string.IsNullOrEmpty(localizationKey))
			return;

		// "#!#" in the returned text marks a key that is missing from the sheet.
		for (int i = 1; ; i++)
		{
			string key = localizationKey + "_" + i;
			if (Language.Get(key, sheet).Contains("#!#"))
				break;

			Chat chat = new Chat();
			chat.key = key;
			chat.sheet = sheet;
			chat.speaker = SpeakerFromCode(Language.GetFromCache(LanguageCode.AB, key, sheet));
			string npcSprite = Language.GetFromCache(LanguageCode.AA, key, sheet);
			chat.NPCSprite = npcSprite.Contains("#!#") ? string.Empty : npcSprite;
			_chats.Add(chat);
		}
	}

	/// <summary>
	/// Appends copies of the lines read by PopulateChatType to the list.
	/// </summary>
	public void AddAdditionalDialogue(List<Chat> chats)
	{
		if (chats == null || _chats == null)
			return;
		foreach (Chat chat in _chats)
			chats.Add(chat.Clone());
	}

	private static Speaker SpeakerFromCode(string code)
	{
		switch (code)
		{
			case "1": return Speaker.Player;
			case "2": return Speaker.Monster;
			case "3": return Speaker.NPCLeft;
			case "4": return Speaker.NPCRight;
			default: return Speaker.Master;
		}
	}
}
