/*
 * Sets this GameObject's Image to one of three sprites according to the saved language code. On
 * first use, it picks a language from the system language and saves it. It runs on enable and
 * again whenever Localization's Set methods refresh every active LocImg.
 */
using UnityEngine;
using UnityEngine.UI;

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
        Image image = GetComponent<Image>();

        // Without an Image component, nothing happens and no language is saved.
        if (image == null)
            return;

        // The stored-language branch returns directly, so PlayerPrefs.Save at the end runs only
        // after a new default has been written.
        if(PlayerPrefs.HasKey(Localization.CUR_LOC))
        {
            loc = PlayerPrefs.GetString(Localization.CUR_LOC);
            switch (loc)
            {
                case Localization.RU:
                    image.sprite = ru;
                    return;
                case Localization.ENG:
                    image.sprite = en;
                    return;
                case Localization.CHN:
                    image.sprite = ch;
                    return;
                // An unrecognized stored code shows the Russian sprite but is not overwritten.
                default:
                    image.sprite = ru;
                    return;
            }
        }
        else // Устанавливаем изначальный язык
        {
            // Russian maps to ru, English to eng, and any of the three Chinese enum values to chn.
            // Every other system language gets ru; a German device, for example, stores "ru".
            if(Application.systemLanguage == SystemLanguage.Russian)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.RU);
                image.sprite = ru;
            }
            else if(Application.systemLanguage == SystemLanguage.English)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.ENG);
                image.sprite = en;
            }
            else if(Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.CHN);
                image.sprite = ch;
            }
            else
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.RU);
                image.sprite = ru;
            }
        }
        // Saving here means later launches and other components read the same choice instead of
        // choosing again.
        PlayerPrefs.Save();
    }
}
