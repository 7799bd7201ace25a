using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the Image sprite to match the stored language, on enable and when Localization switches
/// language.
/// </summary>
public class LocImg : MonoBehaviour
{
    public Sprite ru;
    public Sprite en;
    public Sprite ch;

    string loc;

    void OnEnable()
    {
        UpdateLang();
    }

    public void UpdateLang()
    {
        Image text = GetComponent<Image>();

        // Without an Image nothing happens, and the language key is not written either.
        if (text == null)
            return;

        if(PlayerPrefs.HasKey(Localization.CUR_LOC))
        {
            loc = PlayerPrefs.GetString(Localization.CUR_LOC);
            // These returns skip the Save at the end; Save only runs after the first-use branch.
            switch (loc)
            {
                case Localization.RU:
                    text.sprite = ru;
                    return;
                case Localization.ENG:
                    text.sprite = en;
                    return;
                case Localization.CHN:
                    text.sprite = ch;
                    return;
                default:
                    text.sprite = ru;
                    return;
            }
        }
        else // Устанавливаем изначальный язык
        {
            if(Application.systemLanguage == SystemLanguage.Russian)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.RU);
                text.sprite = ru;
            }
            else if(Application.systemLanguage == SystemLanguage.English)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.ENG);
                text.sprite = en;
            }
            else if(Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.CHN);
                text.sprite = ch;
            }
            else
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.RU);
                text.sprite = ru;
            }
        }
        PlayerPrefs.Save();
    }
}
