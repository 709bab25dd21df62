/*
 * Loads the avatar presets that match the user's gender and applies the chosen one to the local
 * setup and the preview model. LoadData fetches the presets, the gender and the saved setup, marks
 * which presets the user owns, and preselects the saved preset. SetPreset replaces the local parts
 * category by category and loads every part into the model concurrently. CheckChange and
 * UpdateSetupModel decide whether anything is saved and what: the preset when another or a
 * restored one was picked, plus recoloured parts when the colour changed. ShowRestore drives the
 * screen's restore button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
	public class SelectPresetScreenController : BaseAvatarPartSetupScreenController<AvatarPresetData>
	{
		/// <summary>
		/// Taken from the same GameObject in Awake.
		/// </summary>
		private SelectPresetScreenBase screen;
		/// <summary>
		/// True after the saved preset was picked again, so it is written on save even though the
		/// preset id is unchanged.
		/// </summary>
		private bool presetRestored;
		/// <summary>
		/// The saved setup loaded in LoadData; ShowRestore, UpdateSetupModel and SetPreset read it
		/// without a null check, so they rely on LoadData having run.
		/// </summary>
		private UserAvatarSetup currentSetup;
		
		/// <summary>
		/// True only when the saved preset is selected and at least one of its parts has a
		/// different id from the local part in the same category, e.g. the preset has hair A but
		/// the local setup has hair B.
		/// </summary>
		public bool ShowRestore
		{
			get
			{
				if (Data.IsNullOrEmpty())
				{
					return false;
				}

				if (currentSelectedItemId != currentSetup.PresetId)
				{
					return false;
				}

				// The saved preset may be missing from the gender-filtered list, or the saved setup
				// may have no preset id, so no match means there is nothing to restore.
				var current = Data.FirstOrDefault(d => d.Id == currentSelectedItemId);

				if (current == null)
				{
					return false;
				}

				foreach (var part in current.Parts)
				{
					// A category that is missing from the local setup does not count as a
					// difference.
					var localPart = localAvatarSetup.Parts.FirstOrDefault(p => p.Category == part.Category);
					
					if (localPart != null && localPart.Id != part.Id)
					{
						return true;
					}
				}

				return false;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			
			screen = GetComponent<SelectPresetScreenBase>();
		}

		protected override bool CheckChange()
		{
			if (currentSetup == null || string.IsNullOrEmpty(currentSelectedItemId))
			{
				return false;
			}

			// Selecting the saved preset is not a change, unless it was restored or its colour was
			// changed.
			if (currentSetup.PresetId == currentSelectedItemId && !presetRestored && !partColorChanged)
			{
				return false;
			}

			return true;
		}

		protected override void SetColors()
		{
			if (!AllowsColorChange)
			{
				return;
			}
			
			screen.SetColorSliderColors(AvailableColors, AllowsColorGradient);

			// The first available colour becomes the initial selection.
			SetSelectedColor(AvailableColors.First().ToUnityColorString());
		}

		protected override UserAvatarSetupBuilder UpdateSetupModel(UserAvatarSetupBuilder builder)
		{
			var preset = Data.FirstOrDefault(p => p.Id == currentSelectedItemId);

			if (preset == null)
			{
				return builder;
			}
			
			// The preset itself is written only when it differs from the saved one or was
			// restored.
			if (currentSetup.PresetId != currentSelectedItemId || presetRestored)
			{
				builder.WithPreset(preset);
			}

			if (partColorChanged)
			{
				// Each colourable category gets the preset's part id for that category with the
				// currently selected colour.
				foreach (var category in preset.ColorableCategories)
				{
					builder.WithChangedPart(new UserAvatarPartItem
					{
						Category = category,
						Color = currentSelectedItemColor,
						Id = preset.Parts.First(p => p.Category == category).Id
					});
				}
			}

			return builder;
		}

		protected override async Task<bool> LoadData()
		{
			var allPresets = await userAvatarManager.GetUserAvatarPresets();
			var currentGender = await userAvatarManager.GetUserAvatarGenderAsync();
			currentSetup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();
			// Presets are matched on the gender code; ownership is then checked one preset at a
			// time.
			var genderFilteredPresets = allPresets.Where(preset => preset.Gender == currentGender.Code).ToList();
			
			foreach (var preset in genderFilteredPresets)
			{
				preset.Owned = await preset.UserOwnsPreset(avatarInfoManager);
			}

			Data = genderFilteredPresets;
			
			// Preselects the saved preset; an empty filtered list makes LoadData report failure.
			currentSelectedItemId = currentSetup.PresetId;

			return !Data.IsNullOrEmpty();
		}

		protected override void LoadDataSuccess()
		{
			base.LoadDataSuccess();
			
			screen.UpdateRestoreButton(ShowRestore);
		}

		public async void SetPreset(AvatarPresetData preset)
		{
			screen.ShowActivityIndicator();
			// Re-picking the saved preset counts as a restore for CheckChange and
			// UpdateSetupModel.
			presetRestored = preset.Id == currentSetup.PresetId;
			currentSelectedItemId = preset.Id;

			var operations = new List<(AvatarPart part, Color color)>();

			foreach (var part in preset.Parts)
			{
				// Removing before adding keeps a single part per category in the local setup.
				localAvatarSetup.Parts.RemoveAll(x => x.Category == part.Category);
				localAvatarSetup.Parts.Add(part);
				
				// The selected colour is used only if the preset offers more than one colour, the
				// category is colourable and a colour was chosen; otherwise the part keeps its own
				// colour.
				if (preset.AvailableColors.Colors.Count > 1 && preset.ColorableCategories.Contains(part.Category)
				                                            && !string.IsNullOrEmpty(currentSelectedItemColor))
				{
					operations.Add((part, currentSelectedItemColor.ToUnityColor()));
				}
				else
				{
					operations.Add((part, part.Color.ToUnityColor()));
				}
			}

			screen.UpdateRestoreButton(ShowRestore);
			
			// All parts load concurrently; the indicator is hidden only after every load has
			// finished.
			await Task.WhenAll(operations.Select(async x => await screen.SetModelPart(x.part.Category, x.part.Id, x.color)));

			// If the screen was destroyed during the loads, it is not touched again.
			if (IsDestroyed)
			{
				return;
			}

			screen.HideActivityIndicator();
		}

		protected override void SetColorToModel(Color color)
		{
			// Recolours every colourable category of the selected preset.
			foreach (var category in Data.First(d => d.Id == currentSelectedItemId).ColorableCategories)
			{
				screen.SetModelPartColor(category, color);
			}
		}

		public void RestorePreset()
		{
			screen.ShowLoadingIndicator();
			// Re-applies the selected preset, so SetPreset marks it restored when it is the saved
			// one.
			var preset = Data.First(d => d.Id == currentSelectedItemId);
			SetPreset(preset);
			screen.HideLoadingIndicator();
		}
	}
}
