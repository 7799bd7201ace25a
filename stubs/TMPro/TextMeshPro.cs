// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text with its UI form and the font asset.
// Nothing is rendered; the text, font and material are kept so the start's text screen can read them.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A font for TextMesh Pro texts.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        [SerializeField]
        protected TMP_FontAsset m_fontAsset;

        [SerializeField]
        protected Material m_sharedMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    /// <summary>TextMesh Pro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
