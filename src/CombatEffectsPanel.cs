/*
 * Exposes the most recently awakened panel through a static Instance set in Awake.
 */
using UnityEngine;

public class CombatEffectsPanel : MonoBehaviour {
    private static CombatEffectsPanel _instance;
    public static CombatEffectsPanel Instance {
        get { return _instance; }
    }
    
    void Awake() {
        _instance = this;
    }
}
