/*
 * CharExtension tests whether a character is a CJK Unified Ideograph. LocText holds ru, en and ch
 * strings and writes the one for the current language into a TextMeshProUGUI, switching to a
 * separate font asset and material for Chinese. If the object only has a legacy UI Text, it
 * delegates the choice to Localization.Text. On first use, it picks and saves a default language
 * from the system language, with the same mapping as LocImg.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class CharExtension
{
    /// <summary>
    /// Only the CJK Unified Ideographs block matches. For example, '中' returns true, while 'a' and
    /// the ideographic full stop '。' return false.
    /// </summary>
    public static bool IsChinese(this char c)
    {
        return cjkCharRegex.IsMatch(c.ToString());
    }

    /// <summary>
    /// A single static regex is built once and reused by every call.
    /// </summary>
    static readonly System.Text.RegularExpressions.Regex cjkCharRegex = new System.Text.RegularExpressions.Regex(@"\p{IsCJKUnifiedIdeographs}");
}

public class LocText : MonoBehaviour
{
    [TextArea]
    public string ru;
    [TextArea]
    public string en;
    [TextArea]
    public string ch;
    public TMP_FontAsset standartFont;
    public TMP_FontAsset chnFont;
    public Material standartMat;
    public Material chnMat;

    string loc;

    void OnEnable()
    {
        UpdateLang();
    }

    /// <summary>
    /// After clearing, UpdateLang on a saved language leaves the current text as it is, because
    /// that branch skips empty strings.
    /// </summary>
    public void ClearValues(){
        ru = string.Empty;
        en = string.Empty;
        ch = string.Empty;
    }

    /// <summary>
    /// Restores the default font and material without touching the text.
    /// </summary>
    public void ToStandartMat()
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();

        if (text == null)
        {
            return;
        }
        
        text.font = standartFont;
        text.fontSharedMaterial = standartMat;
    }

    public void UpdateLang()
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();

        // The legacy Text path has no font switching, and it writes the chosen string even when
        // that string is empty.
        if (text == null) {
            UnityEngine.UI.Text oldText = GetComponent<UnityEngine.UI.Text>();
            if(oldText != null)
            {
                oldText.text = Localization.Text(ru, en, ch);
            }
            return;
        }

        // With a saved language, an empty string keeps the existing text, but the font and
        // material are still switched.
        if (PlayerPrefs.HasKey(Localization.CUR_LOC))
        {
            loc = PlayerPrefs.GetString(Localization.CUR_LOC);
            switch (loc)
            {
                case Localization.RU:
                    if(!string.IsNullOrEmpty(ru)){
                        text.text = ru;
                    }
                    text.font = standartFont;
                    text.fontSharedMaterial = standartMat;
                    return;
                case Localization.ENG:
                    if(!string.IsNullOrEmpty(en)){
                        // English text is lowercased, so "Play Now" becomes "play now".
                        text.text = en.ToLower();
                    }
                    text.font = standartFont;
                    text.fontSharedMaterial = standartMat;
                    return;
                case Localization.CHN:
                    if(!string.IsNullOrEmpty(ch))
                    {
                        text.text = ch;
                    }
                    text.font = chnFont;
                    text.fontSharedMaterial = chnMat;
                    return;
                default:
                    if(!string.IsNullOrEmpty(ru)){
                        text.text = ru;
                    }
                    text.font = standartFont;
                    text.fontSharedMaterial = standartMat;
                    return;
            }
        }
        else // Устанавливаем изначальный язык
        {
            // The first-run branch writes the string even when it is empty, and it does not
            // lowercase English.
            if(Application.systemLanguage == SystemLanguage.Russian)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.RU);
                text.text = ru;
                text.font = standartFont;
                text.fontSharedMaterial = standartMat;
            }
            else if(Application.systemLanguage == SystemLanguage.English)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.ENG);
                text.text = en;
                text.font = standartFont;
                text.fontSharedMaterial = standartMat;
            }
            else if(Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.CHN);
                text.text = ch;
                text.font = chnFont;
                text.fontSharedMaterial = chnMat;
            }
            else
            {
                PlayerPrefs.SetString(Localization.CUR_LOC, Localization.RU);
                text.text = ru;
                text.font = standartFont;
                text.fontSharedMaterial = standartMat;
            }
        }
        PlayerPrefs.Save();
    }
}
