/*
 * Stores the current language code in PlayerPrefs and broadcasts changes. SetRU, SetENG and SetCHN
 * save a code and then refresh every active LocImg and LocText. The CustomText overloads replace a
 * LocText's three strings and refresh it. Text returns the string for the current language,
 * choosing and saving a default on first use.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Its language constants are the codes that LocImg, LocText and InviteFriend compare against the
/// CUR_LOC PlayerPrefs entry.
/// </summary>
public class Localization : Singleton<Localization>
{
    public const string CUR_LOC = "CUR_LOC";
    public const string RU = "ru";
    public const string CHN = "chn";
    public const string ENG = "eng";

    /// <summary>
    /// A protected constructor stops code outside the class hierarchy from creating instances with
    /// new.
    /// </summary>
    protected Localization() { }

    public void SetRU()
    {
        PlayerPrefs.SetString(CUR_LOC, RU);
        PlayerPrefs.Save();

        // FindObjectsOfType returns only active objects. Inactive ones pick up the new language in
        // their own OnEnable. Images are refreshed before texts.
        LocText[] texts = FindObjectsOfType<LocText>();
        LocImg[] imgs = FindObjectsOfType<LocImg>();
        foreach (LocImg item in imgs)
        {
            item.UpdateLang();
        }

        foreach (LocText item in texts)
        {
            item.UpdateLang();
        }
    }

    public void SetENG()
    {
        PlayerPrefs.SetString(CUR_LOC, ENG);
        PlayerPrefs.Save();

        LocText[] texts = FindObjectsOfType<LocText>();
        LocImg[] imgs = FindObjectsOfType<LocImg>();
        foreach (LocImg item in imgs)
        {
            item.UpdateLang();
        }

        foreach (LocText item in texts)
        {
            item.UpdateLang();
        }
    }

    public void SetCHN()
    {
        PlayerPrefs.SetString(CUR_LOC, CHN);
        PlayerPrefs.Save();

        LocText[] texts = FindObjectsOfType<LocText>();
        LocImg[] imgs = FindObjectsOfType<LocImg>();
        foreach (LocImg item in imgs)
        {
            item.UpdateLang();
        }

        foreach (LocText item in texts)
        {
            item.UpdateLang();
        }
    }

    /// <summary>
    /// Does nothing unless the Text's GameObject also has a LocText.
    /// </summary>
    public static void CustomText(UnityEngine.UI.Text text, string ru, string eng, string chn)
    {
        LocText locText = text.GetComponent<LocText>();

        if (locText == null)
            return;

        locText.ru = ru;
        locText.en = eng;
        locText.ch = chn;

        locText.UpdateLang();
    }

    /// <summary>
    /// This overload has no null check, so text must be non-null.
    /// </summary>
    public static void CustomText(LocText text, string ru, string eng, string chn)
    {
        text.ru = ru;
        text.en = eng;
        text.ch = chn;

        text.UpdateLang();
    }

    public static void CustomText(TextMeshProUGUI text, string ru, string eng, string chn)
    {
        LocText locText = text.GetComponent<LocText>();

        if (locText == null)
            return;

        locText.ru = ru;
        locText.en = eng;
        locText.ch = chn;

        locText.UpdateLang();
    }

    public static string Text(string ru, string eng, string chn)
    {
        string loc = string.Empty; 
        
        if(PlayerPrefs.HasKey(CUR_LOC))
        {
            // The RU default is only a fallback here, because HasKey has already confirmed the key
            // exists.
            loc = PlayerPrefs.GetString(CUR_LOC, RU);
            switch (loc)
            {
                case RU:
                    return ru;
                case ENG:
                    return eng;
                case CHN:
                    return chn;
                // An unrecognized stored code returns the Russian string and keeps the stored
                // value.
                default:
                    return ru;
            }
        }
        else // Устанавливаем изначальный язык
        {
            // On first use, the language is chosen from the system language and saved immediately.
            // Any language other than Russian, English or Chinese maps to ru.
            if(Application.systemLanguage == SystemLanguage.Russian)
            {
                PlayerPrefs.SetString(CUR_LOC, RU);
                PlayerPrefs.Save();
                return ru;
            }
            else if(Application.systemLanguage == SystemLanguage.English)
            {
                PlayerPrefs.SetString(CUR_LOC, ENG);
                PlayerPrefs.Save();
                return eng;
            }
            else if(Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                PlayerPrefs.SetString(CUR_LOC, CHN);
                PlayerPrefs.Save();
                return chn;
            }
            else
            {
                PlayerPrefs.SetString(CUR_LOC, RU);
                PlayerPrefs.Save();
                return ru;
            }
        }
    }
}
