using TMPro;
using UnityEngine;

namespace BrataRen.CityMerge.FX
{
    /// Sets the TextMeshPro label of a pooled effect, e.g. the "+N" experience of a merge.
    public class TMPTextSetter : MonoBehaviour
    {
        public TMP_Text text;

        public void SetText(string value)
        {
            if (text == null) {
                text = GetComponentInChildren<TMP_Text>();
            }
            text.text = value;
        }
    }
}
