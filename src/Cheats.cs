/*
 * Static switches for test behaviours. The static constructor sets all seven to false, and the
 * private setters mean only code inside Cheats could change them, so as shown they stay false.
 */
using UnityEngine;

public static class Cheats
{
    static Cheats()
    {
        DisableEnemyAI = false;
        IgnoreAllDamage = false;
        IgnoreAllManaCost = false;
        AlwaysCounter = false;
        AlwaysDealCriticals = false;
        PlayersAlwaysGoFirst = false;
        SkillsFreeTargeting = false;
    }

    public static bool AlwaysDealCriticals { get; private set; }
    public static bool IgnoreAllManaCost { get; private set; }
    public static bool AlwaysCounter { get; private set; }
    public static bool DisableEnemyAI { get; private set; }
    public static bool IgnoreAllDamage { get; private set; }
    public static bool PlayersAlwaysGoFirst { get; private set; }
    public static bool SkillsFreeTargeting { get; private set; }
}
