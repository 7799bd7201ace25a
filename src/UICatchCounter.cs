/*
 * Mirrors the CatchManager catch count in a text label, set once in Awake and then on each
 * CATCH_COUNT change.
 */
using TMPro;
using UnityEngine;

public class UICatchCounter : MonoBehaviour
{
    public CatchManager m_CatchManager;
    public TextMeshProUGUI m_Text;
    private void Awake()
    {
        m_CatchManager.PropertyChanged += OnCatchManager_PropertyChanged;
        m_Text.text = m_CatchManager.CatchCount.ToString();
    }

    private void OnCatchManager_PropertyChanged(string propertyName, object value)
    {
        if (propertyName == CatchManager.CATCH_COUNT)
        {
            // A CATCH_COUNT change must carry a boxed int, or this cast throws.
            var count = (int)value;
            m_Text.text = count.ToString();
        }
    }

}
