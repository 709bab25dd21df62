/*
 * Toggles the renderers of a simple AR object on and off with its visibility level, leaving boxes,
 * spheres and chunk segments untouched.
 */
using PeldaRia.AR;
using UnityEngine;
using System.Collections.Generic;

namespace PeldaRia.AR.Objects {
    public class SimpleRendererObject : ARObject {
        private Renderer[] renderers;
        private float previousVisibilityLevel = -1f;
        private bool visibilityChangeEnabled;

        /// <summary>
        /// Collects this object's own renderer and its children's once; GetComponentsInChildren
        /// also returns the object's own renderer, so it can appear twice.
        /// </summary>
        private void Start() {
            List<Renderer> tmp = new List<Renderer>();
            Renderer thisRenderer = GetComponent<Renderer>();
            if (thisRenderer != null) {
                tmp.Add(thisRenderer);
            }
            foreach (Renderer ren in GetComponentsInChildren<Renderer>()) {
                if (ren != null) {
                    tmp.Add(ren);
                }
            }
            renderers = tmp.ToArray();

            // Boxes, spheres and chunk segments are excluded from visibility changes.
            visibilityChangeEnabled = ObjectType != ARObjectType.Box &&
                ObjectType != ARObjectType.Sphere &&
                !name.Contains("chunk_segment");
        }

        /// <summary>
        /// Renderers are enabled for any visibility level other than exactly zero, including
        /// negative values.
        /// </summary>
        protected override void Update() {
            base.Update();
            if (!visibilityChangeEnabled) {
                return;
            }

            foreach (Renderer ren in renderers) {
                if (VisibilityLevel == 0f) {
                    ren.enabled = false;
                } else {
                    ren.enabled = true;
                }
            }
        }
    }
}
