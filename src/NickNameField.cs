/*
 * Writes a nickname into a legacy UI Text. When chineseBold is set, it makes the text bold if any
 * character is a CJK ideograph and normal otherwise.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class NickNameField : MonoBehaviour
{
    public bool chineseBold;

    public void SetText(string text)
    {
        Text textUI = GetComponent<Text>();

        if (textUI == null)
        {
            return;
        }

        textUI.text = text;
        // For example, "玩家1" contains ideographs and becomes bold, while "Player1" becomes normal.
        if(text.Any(c => c.IsChinese()))
        {
            if(chineseBold)
            {
                textUI.fontStyle = FontStyle.Bold;
            }
        }
        else
        {
            if(chineseBold)
            {
                textUI.fontStyle = FontStyle.Normal;
            }
        }
    }
}
