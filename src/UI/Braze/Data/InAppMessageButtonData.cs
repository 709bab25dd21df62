/*
 * Button of an in-app message, with JSON names from DataMember; Id is the value that click logging
 * sends back to the SDK.
 */
using System.Runtime.Serialization;

namespace Sydenor.UI.Braze.Data
{
    public class InAppMessageButtonData
    {
        [DataMember(Name = "id")]
        public int Id;

        [DataMember(Name = "text")]
        public string Text;

        [DataMember(Name = "clickAction")]
        public string ClickActionType;

        [DataMember(Name = "uri")]
        public string ActionUri;
    }
}
