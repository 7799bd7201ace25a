/*
 * Shares a localized invitation message through EasyMobile's native share sheet, choosing the text
 * by the language code saved in PlayerPrefs.
 */
using UnityEngine;
using EasyMobile;

public class InviteFriend : MonoBehaviour
{
    public string URL;
    public string text;
    [TextArea]
    public string fullText;
    [TextArea]
    public string fullTextENG;
    [TextArea]
    public string fullTextCHN;

    public void Invite()
    {
        // A missing key reads as "ru". Any stored code other than the three listed shares nothing.
        switch (PlayerPrefs.GetString("CUR_LOC", "ru"))
        { 
            case "ru":
                Sharing.ShareText(fullText, "");
                break;
            case "eng":
                Sharing.ShareText(fullTextENG, "");
                break;
            case "chn":
                Sharing.ShareText(fullTextCHN, "");
                break;
            default:
                break;
        }
    }
}
