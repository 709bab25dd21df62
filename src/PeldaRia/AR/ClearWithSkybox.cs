using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Fills the background of the camera on the same game object with the skybox just before
    /// the camera renders (the camera itself clears depth only), so a panorama skybox shows
    /// behind what that camera draws.
    /// </summary>
    public class ClearWithSkybox : MonoBehaviour
    {
        private Camera ownCamera;

        private void OnPreRender()
        {
            if (ownCamera == null)
            {
                ownCamera = GetComponent<Camera>();
            }

            if (ownCamera != null)
            {
                GL.ClearWithSkybox(false, ownCamera);
            }
        }
    }
}
