/*
 * Supplies the title and the description text for an ANT+ info dialog, with one description on
 * Android and another on every other platform.
 */
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class AntInfoDialog : Dialog.InfoDialog
    {
        protected override string GetDescriptionText()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return
                    "Build-in ANT+ or external ANT+ stick can be used. Make sure ANT+ drivers are installed.";
            }

            return "Insert ANT+ USB stick to the USB. Make sure any other app is not using the ANT+ stick at the " +
                   "same time.";
        }

        protected override string GetTitleText()
        {
            return "ANT+";
        }
    }
}
