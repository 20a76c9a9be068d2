/*
 * Builds the localized title and message text for item-use dialogs from the "Interface" sheet. The
 * item's name is wrapped in an NGUI colour tag before it goes into the confirmation question.
 */
using UnityEngine;

public static class LanguageHelper
{
    public static void QuestionUseItem(Item item, out string title, out string question)
    {
        title = Language.Get("UseItem_Confirm_Title", "Interface");
        question = Language.GetWithParams("UseItem_Confirm", "Interface", "[449944]" + item.ItemName(1) + "[-]");
    }

    public static void AlertItemUseNotPossible(Item item, out string title, out string question)
    {
        title = Language.Get("UseItem_Confirm_Fail_Not_Battle_Title", "Interface");
        question = Language.Get("UseItem_Confirm_Fail_Not_Battle", "Interface");
    }
}
