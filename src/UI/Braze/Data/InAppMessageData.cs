/*
 * In-app message as used by the UI and the adapters; TriggerId is its key in the mobile adapter
 * and identifies it to the JavaScript page.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Sydenor.UI.Braze.Data
{
    public class InAppMessageData
    {
        #region Variables

        [DataMember(Name = "triggerId")]
        public string TriggerId;

        [DataMember(Name = "header")]
        public string Title;

        [DataMember(Name = "message")]
        public string Message;

        [DataMember(Name = "imageUrl")]
        public string ImageUrl;

        /// <summary>
        /// Null when the mobile conversion finds no buttons.
        /// </summary>
        [DataMember(Name = "buttons")]
        public List<InAppMessageButtonData> Buttons;

        #endregion
    }
}
