/*
 * Plays the credits scene. Start fades in from black, lines up one sprite per distinct monster
 * sprite name in level order, and scrolls the line left over 90 seconds. Update cycles the
 * background through the colors list. FadeOut waits 95 seconds, fades to black over 5 seconds,
 * then loads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CreditsMonsters : MonoBehaviour
{
    public GameObject monsterPrefab;
    public GameObject monsterListObj;
    public List<Color> colors;
    public UISprite colorBackground;

    private int index;
    private float timer;

    void Start()
    {
        audio.volume = PlayerPrefs.GetFloat("musicVolume", 1.0f);
        // Lerp clamps its factor, so a negative timer holds colors[0] for the first 12 seconds.
        timer = -12.0f;

        Texture2D solidTexture = new Texture2D(1, 1);
        solidTexture.SetPixel(0, 0, Color.black);
        solidTexture.Apply();
        iTween.CameraFadeAdd(solidTexture, -1);
        iTween.CameraFadeFrom(1f, 2f);
        
        int monsterCount = 0;
        var monsters = GameLibrary.Instance.monstersTypes;
        // Sorts the shared monstersTypes list in place by ascending Level.
        monsters.Sort((_c1, _c2) => _c1.Level - _c2.Level);
        var names = new List<string>();
        foreach (Character c in monsters)
        {
            // make sure we've not already added this sprite
            if (names.Contains(c.SpriteName))
            {
                continue;
            }

            names.Add(c.SpriteName);

            // Each kept monster is placed 1.2 units right of the previous one; for example, the
            // third distinct sprite sits 2.4 units right of the prefab.
            GameObject mon = Instantiate(monsterPrefab,
                                         monsterPrefab.transform.position + (Vector3.right*monsterCount*1.2f),
                                         monsterPrefab.transform.rotation) as GameObject;

            // add mom to the front
            if (c.SpriteName == "enemy_mom")
            {
                // enemy_mom is pushed 4 more units right, ahead of the line as it moves left.
                mon.transform.Translate(Vector3.right * 4);
            }


            mon.transform.parent = monsterListObj.transform;
            mon.transform.localScale = Vector3.one * 2;

            // From here on, mon is the "sprite" child, which takes the monster's own atlas and its
            // idle frames.
            mon = mon.transform.FindChild("sprite").gameObject;

            mon.GetComponent<UISprite>().atlas = c.transform.FindChild("sprite").GetComponent<UISprite>().atlas;
            mon.GetComponent<UISprite>().spriteName = c.SpriteName + "-idle-1";
            mon.GetComponent<UISprite>().MakePixelPerfect();
            mon.GetComponent<UISpriteAnimation>().namePrefix = c.SpriteName + "-idle";

            monsterCount++;
        }

        // Moves the line left by count × 1.2 + 5 units over 90 seconds; with 10 monsters that is
        // 17 units.
        iTween.MoveBy(monsterListObj, iTween.Hash("x", -monsterCount * 1.2f - 5,
                                                  "time", 90,
                                                  "easetype", iTween.EaseType.linear));

        StartCoroutine(FadeOut());
    }

    void Update()
    {
        timer += Time.deltaTime;
        // Each cycle blends to the next color in 0.2 seconds (timer × 5 reaches 1), holds it, and
        // after 12 seconds advances index. The colors list must be non-empty.
        colorBackground.color = Color.Lerp(colors[index], colors[(index + 1) % colors.Count], timer * 5.0f);

        if (timer > 12.0f)
        {
            timer = 0.0f;
            index = (index + 1) % colors.Count;
        }
    }

    IEnumerator FadeOut()
    {
        // Waits 95 seconds, 5 seconds past the end of the scroll, before fading out.
        yield return new WaitForSeconds(95.0f);

        var solidTexture = new Texture2D(1, 1);
        solidTexture.SetPixel(0, 0, Color.black);
        solidTexture.Apply();
        iTween.CameraFadeAdd(solidTexture, -1);
        iTween.CameraFadeTo(1f, 5f);

        yield return new WaitForSeconds(5.0f);

        Application.LoadLevel(0);
    }
}
