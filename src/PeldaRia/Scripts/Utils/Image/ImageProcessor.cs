/*
 * Prepares a texture for posting. It crops the texture in place around its centre to a
 * width/height ratio range, then shrinks it so the longer side fits a limit. Both public steps
 * reject null or sub-2-pixel images with ArgumentException. Each step returns early when the image
 * already meets its target.
 */
using System;
using UnityEngine;

namespace PeldaRia.Scripts.Utils.Image {
    public static class ImageProcessor {
        public static void PrepareImageForPosting(Texture2D image) {
            // Cropping runs first so scaling sees the final ratio: 3000x1000 (ratio 3) is cut to
            // 1500x1000, then scaled to 1000x666.
            CropImageToRatio(image, 1f, 1.5f);
            ScaleDownImage(image, 1000);
        }

        public static void ScaleDownImage(Texture2D image, int maxSize) {
            if (image == null) {
                throw new ArgumentException("image is null", nameof(image));
            }
            if (image.width < 2 || image.height < 2) {
                throw new ArgumentException("image is too small", nameof(image));
            }

            if (maxSize < 1) {
                throw new ArgumentException("maxSize can't be lesser than 1", nameof(maxSize));
            }

            if (image.width <= maxSize && image.height <= maxSize) {
                return;
            }

            if (image.width > image.height) {
                // Aspect is kept and the short side floored; a square image takes the else branch,
                // so 2000x2000 becomes 1000x1000.
                int height = Mathf.FloorToInt((float) maxSize / image.width * image.height);
                if (height > 0) {
                    TextureScale.Bilinear(image, maxSize, height);
                }
            } 
            else {
                int width = Mathf.FloorToInt((float) maxSize / image.height * image.width);
                if (width > 0) {
                    TextureScale.Bilinear(image, width, maxSize);
                }
            }
        }

        public static void CropImageToRatio(Texture2D image, float minRatio, float maxRatio) {
            if (image == null) {
                throw new ArgumentException("image is null", nameof(image));
            }
            if (image.width < 2 || image.height < 2) {
                throw new ArgumentException("image is too small", nameof(image));
            }

            // Bounds are accepted in either order.
            if (maxRatio < minRatio) {
                float tmpRatio = maxRatio;
                maxRatio = minRatio;
                minRatio = tmpRatio;
            }

            float imageRatio = (float) image.width / image.height;
            if (imageRatio >= minRatio && imageRatio <= maxRatio) {
                return;
            }

            if (imageRatio > maxRatio) {
                // Too wide: width becomes height times maxRatio; too tall: height becomes width
                // divided by minRatio, so 1000x2000 with minRatio 1 becomes 1000x1000.
                CropWidth(image, Mathf.FloorToInt(image.height * maxRatio));
            } else if (imageRatio < minRatio) {
                CropHeight(image, Mathf.FloorToInt(image.width / minRatio));
            }
        }

        private static void CropWidth(Texture2D image, int newWidth) {
            if (newWidth < 1) {
                return;
            }

            // Centred crop: cutting 3000 wide down to 1500 gives a margin of 750 on each side.
            int margin = (image.width - newWidth) / 2;
            // Pixels are read before Resize because resizing leaves the old contents undefined;
            // Apply then uploads the cropped pixels to the GPU.
            Color[] pixels = image.GetPixels(margin, 0, newWidth, image.height);
            image.Resize(newWidth, image.height);
            image.SetPixels(pixels);
            image.Apply();
        }

        private static void CropHeight(Texture2D image, int newHeight) {
            if (newHeight < 1) {
                return;
            }

            int margin = (image.height - newHeight) / 2;
            Color[] pixels = image.GetPixels(0, margin, image.width, newHeight);
            image.Resize(image.width, newHeight);
            image.SetPixels(pixels);
            image.Apply();
        }
    }
}
