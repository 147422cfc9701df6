/*
 * Sets the dungeon's sky look and its background music. A ColorSet supplies the camera background,
 * back overlay and front overlay colors. SetAir uses the underground set with a caller-given
 * overlay alpha for positive levels, and the ground set for level 0 or below. SetSpecialAir picks
 * a fixed set at full alpha. MainBGM stores a track name and fades out any different track,
 * leaving StartBGM to play it.
 */
using UnityEngine;

public class DungeonEnvironment : MonoBehaviour
{
    [Header("AIR")]
    [SerializeField] private SpriteRenderer backAir = default;
    [SerializeField] private SpriteRenderer frontAir = default;

    [SerializeField] private ColorSet underColorSet = default;
    [SerializeField] private ColorSet groundColorSet = default;
    [SerializeField] private ColorSet sunsetColorSet = default;
    [SerializeField] private ColorSet nightColorSet = default;

    [System.Serializable]
    private class ColorSet
    {
        public Color baseColor;
        public Color overColor;
        public Color frontColor;
        public bool coverFromUnder;
    }

    [Header("BGM")]
    [SerializeField] private string mainBgm = default;

    public void SetAir(float light, int level)
    {
        // フロア1は過去エリア
        if (level <= 0) SetSpecialAir(SpecialAir.ground);
        else SetAirColor(underColorSet, light);
    }

    public void SetSpecialAir(SpecialAir air)
    {
        // Values outside the three cases leave the colors unchanged.
        switch (air)
        {
            case SpecialAir.ground:
                SetAirColor(groundColorSet); break;

            case SpecialAir.sunset:
                SetAirColor(sunsetColorSet); break;

            case SpecialAir.night:
                SetAirColor(nightColorSet); break;
        }
    }

    /// <summary>
    /// coverAlpha replaces only the back overlay's alpha, and coverFromUnder flips that sprite
    /// vertically. The front overlay is disabled whenever its color alpha is 0.
    /// </summary>
    private void SetAirColor(ColorSet set, float coverAlpha = 1f)
    {
        Camera.main.backgroundColor = set.baseColor;

        var back = set.overColor;
        back.a = coverAlpha;
        backAir.color = back;
        backAir.flipY = set.coverFromUnder;

        frontAir.color = set.frontColor;
        frontAir.enabled = set.frontColor.a > 0f;
    }

    public enum SpecialAir
    {
        ground,
        sunset,
        night
    }

    public string MainBGM
    {
        get { return mainBgm; }
        // A new name stops a different playing track with StopBGM(2f) but does not start the new
        // one. StartBGM must be called.
        set
        {
            mainBgm = value;
            if (SoundPlayer.PlayingBGM() != mainBgm)
                SoundPlayer.StopBGM(2f);
        }
    }

    public void StartBGM()
    {
        SoundPlayer.PlayBGM(mainBgm);
    }
}
