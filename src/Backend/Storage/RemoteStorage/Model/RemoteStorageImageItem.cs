using JetBrains.Annotations;
using UnityEngine;

namespace Sydenor.Backend.Storage.RemoteStorage.Model
{
	/// <summary>
	/// Keeps an image as PNG bytes together with its size, so the texture can be rebuilt later.
	/// </summary>
	public class RemoteStorageImageItem
	{
		public byte[] Binary { get; }

		public int Width { get; }

		public int Height { get; }

		public RemoteStorageImageItem(Texture2D image)
		{
			Binary = image.EncodeToPNG();
			Width = image.width;
			Height = image.height;
		}

		[CanBeNull]
		public Texture2D CreateTexture2D()
		{
			var image = new Texture2D(Width, Height);
			// LoadImage resizes the texture to the decoded image. Failure gives null rather than a
			// blank texture.
			if (!image.LoadImage(Binary))
			{
				return null;
			}
			return image;
		}
	}
}
