using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaRia.UI
{
    /// <summary>
    /// A label whose text carries a rich-text link (&lt;link="url"&gt;...&lt;/link&gt;); a click on the
    /// label opens the first link's address.
    /// </summary>
    public class UIHyperlinkLabel : UILabel, IPointerClickHandler
    {
        private static readonly Regex LinkPattern = new Regex("<link=\"?([^\">]+)\"?>");

        /// <summary>
        /// Address of the first link in the text, or null.
        /// </summary>
        private string LinkUrl
        {
            get
            {
                var match = LinkPattern.Match(Text);
                return match.Success ? match.Groups[1].Value : null;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var url = LinkUrl;
            if (url != null)
            {
                Application.OpenURL(url);
            }
        }
    }
}
