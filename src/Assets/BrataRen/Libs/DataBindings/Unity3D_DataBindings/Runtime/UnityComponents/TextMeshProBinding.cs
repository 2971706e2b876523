/*
 * Shows a bound string in a TextMeshProUGUI through formatString. When the value is empty it
 * disables the text, or in editor debug builds shows a placeholder.
 */
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;
using TMPro;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class TextMeshProBinding : ComponentBinding<TextMeshProUGUI, string>
    {
        public string formatString = "{0}";
        public Transform container;

        /// <summary>
        /// Here '@' names another context path instead of a Resources asset, so the text is read
        /// indirectly from that path.
        /// </summary>
        protected override string LoadResource(string path)
        {
            return context.GetValue<string>(path);
        }

        protected override void OnValueChanged(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                if (Application.isEditor && Debug.isDebugBuild)
                {
                    component.text = "[NULL]";
                }
                else
                {
                    component.enabled = false;
                }

                return;
            }
            else
            {
                component.enabled = true;
            }


            string val = string.Format(formatString, value);

            // The check runs after formatting: formatString "@labels.{0}" with value "gold" reads
            // the context path "labels.gold". An empty result hides container when one is set.
            if (val[0] == '@')
            {
                var t = LoadResource(val.Substring(1));
                if (string.IsNullOrEmpty(t) && container != null)
                {
                    container.gameObject.SetActive(false);
                }
                else
                {
                    if (container != null)
                    {
                        container.gameObject.SetActive(true);
                    }
                    component.text = t;
                }
            }
            else if(formatString == "1")
            {
                component.text = value;

            }
            else
            {
                component.text = string.Format(formatString, value);
            }
        }
    }
}
