/*
 * Holds inspector-assigned sprite and label references for four completion icon slots.
 */
using UnityEngine;

public class CompletionIconsContainer : MonoBehaviour {
    public UISprite level, mainquest, sidequest, investigations;
    public UILabel levelText, mainquestText, sidequestText, investigationText;
}
