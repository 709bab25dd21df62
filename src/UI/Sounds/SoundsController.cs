/*
 * Plays a click clip, loaded from Resources once and shared, through an AudioSource added at
 * Start; Update triggers it on Submit or Cancel input, and PlayClick skips it while one plays or
 * sounds are off in the settings.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Sounds
{
	public class SoundsController : MonoBehaviour
	{
		public bool AllowsClickSound => appSettingsManager.Load().SoundsEnabled;

		private static readonly Lazy<AudioClip> clickClip =
			new Lazy<AudioClip>(() => Resources.Load<AudioClip>("Sounds/multimedia_click"));

		private AudioSource audioSource;
		private AppSettingsManager appSettingsManager;

		private void Start()
		{
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.volume = 0.5f;
			audioSource.playOnAwake = false;

			appSettingsManager = IoC.Get<AppSettingsManager>();
			SetEnabled(appSettingsManager.Load().SoundsEnabled);
		}

		private void Update()
		{
			if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel"))
			{
				PlayClick();
			}
		}

		public void PlayClick()
		{
			if (gameObject.activeSelf && !audioSource.isPlaying && AllowsClickSound)
			{
				audioSource.clip = clickClip.Value;
				audioSource.Play();
			}
		}

		/// <summary>
		/// Disabling the component stops only the Update polling; PlayClick still checks the saved
		/// setting itself.
		/// </summary>
		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}
	}
}
