using System.Collections.Generic;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.DebugBar.Quality
{
	/// <summary>
	/// </summary>
	public abstract class QualityScreenBase : OverlayScreen, IListViewDataSource
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		const float ItemHeight = 80;

		/// <summary>
		/// Assigned by CreateTitle during Initialize; LayoutChildren reads it, so layout must not
		/// run before Initialize.
		/// </summary>
		TitleViewBase titleView;

		UIListView listView;

		/// <summary>
		/// Fixed, prebuilt row list: row index equals insertion order in Initialize, and GetItem
		/// indexes it directly.
		/// </summary>
		List<UIListViewItem> listViewItems;

		SwitchListViewItem qualityDebugSwitch;

		SwitchListViewItem forceLargeResolutionSwitch;

		DropdownListViewItem graphicsResolutionDropdown;

		TextListViewItem actualGraphicsResolutionText;

		TextListViewItem actualGraphicsResolutionInfoText;

		DropdownListViewItem textureQualityDropdown;

		DropdownListViewItem shadowsQualityDropdown;

		DropdownListViewItem lodBiasDropdown;

		DropdownListViewItem antialiasingDropdown;

		SwitchListViewItem vsyncSwitch;

		SwitchListViewItem anisotropicSwitch;

		/// <summary>
		/// Added in Awake so it exists before any list item callback can reach it.
		/// </summary>
		QualityScreenController controller;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Creates the title.
		/// </summary>
		/// <returns>The title.</returns>
		public abstract TitleViewBase CreateTitle();

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// The controller looks this screen up with GetComponent in its Start, so both must
			// live on the same GameObject.
			controller = AddComponent<QualityScreenController>();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			this.CloseOnEscape = true;

			titleView = CreateTitle();
			titleView.CloseButtonAction = () => this.Close();
			titleView.SetTitle("Quality");

			listView = ListViewFactory.Create(this.transform);
			listView.name = "listView";
			listView.BackgroundColor = Colors.White25;
			listView.SetCornerRadius(16);
			listView.MaskChildren = true;
			listView.DataSource = this;

			listViewItems = new List<UIListViewItem>();

			// Running row counter; it only drives the alternating row background in
			// CreateListViewItem, so reordering rows shifts the stripes.
			int n = 0;

			qualityDebugSwitch = this.CreateListViewItem<SwitchListViewItem>(n++);
			qualityDebugSwitch.SetName("Debug Quality");
			// The lambda reads the controller field at call time, so it works as long as Awake ran
			// first.
			qualityDebugSwitch.SwitchValueChanged = (value) => controller.QualityDebugSwitchValueChanged(value);
			listViewItems.Add(qualityDebugSwitch);

			forceLargeResolutionSwitch = this.CreateListViewItem<SwitchListViewItem>(n++);
			forceLargeResolutionSwitch.SetName("Force Large Resolution");
			forceLargeResolutionSwitch.SwitchValueChanged = (value) => controller.ForceLargeResolutionSwitchValueChanged(value);
			listViewItems.Add(forceLargeResolutionSwitch);

			graphicsResolutionDropdown = this.CreateListViewItem<DropdownListViewItem>(n++);
			graphicsResolutionDropdown.SetName("Graphics Resolution");
			graphicsResolutionDropdown.DropdownValueChanged = (index) => controller.GraphicsResolutionDropdownValueChanged(index);
			listViewItems.Add(graphicsResolutionDropdown);

			// Display-only rows: no callback; the controller fills their values one frame after a
			// resolution change.
			actualGraphicsResolutionText = this.CreateListViewItem<TextListViewItem>(n++);
			actualGraphicsResolutionText.SetName("Actual Graphics Resolution");
			listViewItems.Add(actualGraphicsResolutionText);

			actualGraphicsResolutionInfoText = this.CreateListViewItem<TextListViewItem>(n++);
			actualGraphicsResolutionInfoText.SetName("Actual Graphics Resolution Info");
			listViewItems.Add(actualGraphicsResolutionInfoText);

			textureQualityDropdown = this.CreateListViewItem<DropdownListViewItem>(n++);
			textureQualityDropdown.SetName("Texture Quality");
			textureQualityDropdown.DropdownValueChanged = (index) => controller.TextureQualityDropdownValueChanged(index);
			listViewItems.Add(textureQualityDropdown);

			shadowsQualityDropdown = this.CreateListViewItem<DropdownListViewItem>(n++);
			shadowsQualityDropdown.SetName("Shadows Quality");
			shadowsQualityDropdown.DropdownValueChanged = (index) => controller.ShadowsQualityDropdownValueChanged(index);
			listViewItems.Add(shadowsQualityDropdown);

			lodBiasDropdown = this.CreateListViewItem<DropdownListViewItem>(n++);
			lodBiasDropdown.SetName("LOD Bias");
			lodBiasDropdown.DropdownValueChanged = (index) => controller.LodBiasDropdownValueChanged(index);
			listViewItems.Add(lodBiasDropdown);

			antialiasingDropdown = this.CreateListViewItem<DropdownListViewItem>(n++);
			antialiasingDropdown.SetName("Antialiasing");
			// The handler is named as a switch but takes the selected dropdown index.
			antialiasingDropdown.DropdownValueChanged = (value) => controller.AntialiasingSwitchValueChanged(value);
			listViewItems.Add(antialiasingDropdown);

			vsyncSwitch = this.CreateListViewItem<SwitchListViewItem>(n++);
			vsyncSwitch.SetName("VSync");
			vsyncSwitch.SwitchValueChanged = (value) => controller.VsyncSwitchValueChanged(value);
			listViewItems.Add(vsyncSwitch);

			anisotropicSwitch = this.CreateListViewItem<SwitchListViewItem>(n++);
			anisotropicSwitch.SetName("Anisotropic");
			anisotropicSwitch.SwitchValueChanged = (value) => controller.AnisotropicSwitchValueChanged(value);
			listViewItems.Add(anisotropicSwitch);

			// Reload only after every row is in listViewItems, since GetRowCount returns the
			// list's count.
			listView.ReloadData();
		}

		/// <summary>
		/// Sets the quality debug switch.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void SetQualityDebugSwitch(bool value)
		{
			qualityDebugSwitch.SetValue(value);
		}

		/// <summary>
		/// Sets the force large resolution switch.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void SetForceLargeResolutionSwitch(bool value)
		{
			forceLargeResolutionSwitch.SetValue(value);
		}

		/// <summary>
		/// Sets the graphics resolution dropdown items.
		/// </summary>
		/// <param name="items">Items.</param>
		public void SetGraphicsResolutionDropdownItems(string[] items)
		{
			graphicsResolutionDropdown.SetDropdownItems(items);
		}

		/// <summary>
		/// Sets the graphics resolution dropdown selected item.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetGraphicsResolutionDropdownSelectedItem(int index)
		{
			graphicsResolutionDropdown.SetDropdownSelectedItem(index);
		}

		/// <summary>
		/// Sets the text of the actual graphics resolution.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetActualGraphicsResolutionText(string value)
		{
			actualGraphicsResolutionText.SetValue(value);
		}

		/// <summary>
		/// Sets the text of the actual graphics resolution info.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetActualGraphicsResolutionInfoText(string value)
		{
			actualGraphicsResolutionInfoText.SetValue(value);
		}

		/// <summary>
		/// Sets the texture quality dropdown items.
		/// </summary>
		/// <param name="items">Items.</param>
		public void SetTextureQualityDropdownItems(string[] items)
		{
			textureQualityDropdown.SetDropdownItems(items);
		}

		/// <summary>
		/// Sets the texture quality dropdown selected item.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetTextureQualityDropdownSelectedItem(int index)
		{
			textureQualityDropdown.SetDropdownSelectedItem(index);
		}

		/// <summary>
		/// Sets the shadows quality dropdown items.
		/// </summary>
		/// <param name="items">Items.</param>
		public void SetShadowsQualityDropdownItems(string[] items)
		{
			shadowsQualityDropdown.SetDropdownItems(items);
		}

		/// <summary>
		/// Sets the shadows quality dropdown selected item.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetShadowsQualityDropdownSelectedItem(int index)
		{
			shadowsQualityDropdown.SetDropdownSelectedItem(index);
		}

		/// <summary>
		/// Sets the LOD bias dropdown items.
		/// </summary>
		/// <param name="items">Items.</param>
		public void SetLodBiasDropdownItems(string[] items)
		{
			lodBiasDropdown.SetDropdownItems(items);
		}

		/// <summary>
		/// Sets the LOD bias dropdown selected item.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetLodBiasDropdownSelectedItem(int index)
		{
			lodBiasDropdown.SetDropdownSelectedItem(index);
		}

		/// <summary>
		/// Sets the antialiasing dropdown items.
		/// </summary>
		/// <param name="items">Items.</param>
		public void SetAntialiasingDropdownItems(string[] items)
		{
			antialiasingDropdown.SetDropdownItems(items);
		}

		/// <summary>
		/// Sets the antialiasing dropdown selected item.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetAntialiasingDropdownSelectedItem(int index)
		{
			antialiasingDropdown.SetDropdownSelectedItem(index);
		}

		/// <summary>
		/// Sets the vsync switch.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void SetVsyncSwitch(bool value)
		{
			vsyncSwitch.SetValue(value);
		}

		/// <summary>
		/// Sets the anisotropic switch.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void SetAnisotropicSwitch(bool value)
		{
			anisotropicSwitch.SetValue(value);
		}

		/// <summary>
		/// Lays the children out.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleView.Width = Width;
			titleView.Position = new Vector2(0, 0);

			// Leaves a 50 margin on each side and 75 above and below; for a 1920 x 1080 screen the
			// list is 1820 x 930.
			listView.Size = new Vector2(Width - (50 + 50), Height - (75 + 75));
			// Anchored top-centre and pushed down by the title height so the list sits below the
			// title.
			listView.Layout(
				0.5f, 0.0f, 0.5f, 0.0f,
				0, titleView.GetHeight(), 0, 0);
		}

		//===============================================================================
		// - UIListView
		//===============================================================================

		/// <summary>
		/// Gets the section count.
		/// </summary>
		/// <returns>The section count.</returns>
		/// <param name="listView">List view.</param>
		public int GetSectionCount(UIListView listView)
		{
			return 1;
		}

		/// <summary>
		/// Gets the rows count.
		/// </summary>
		/// <returns>The rows count.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		public int GetRowCount(UIListView listView, int section)
		{
			return listViewItems.Count;
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="row">row.</param>
		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			// Returns the same prebuilt instance each time; no recycling, and section is ignored
			// because there is only one.
			return listViewItems[row];
		}

		/// <summary>
		/// Items are created unparented; the list view is expected to place them.
		/// </summary>
		T CreateListViewItem<T>(int row) where T : UIListViewItem
		{
			T item = UIRect.Create<T>();
			// Kept alive by this screen, since the rows are built once and reused on every reload.
			item.AutoDestroy = false;
			// Even rows get the darker background, odd rows are clear: row 0 dark, row 1 clear,
			// row 2 dark.
			item.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;
			return item;
		}

		/// <summary>
		/// Updates the item.
		/// </summary>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="row">row.</param>
		public void UpdateItem(UIListView listView, int section, int row)
		{

		}

		/// <summary>
		/// Gets the item height.
		/// </summary>
		/// <returns>The item height.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="row">row.</param>
		public float GetItemHeight(UIListView listView, int section, int row)
		{
			return ItemHeight;
		}

		/// <summary>
		/// Gets the header.
		/// </summary>
		/// <returns>The header.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="autoDestroy">If set to <c>true</c> auto destroy.</param>
		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			autoDestroy = false;
			// No section header; GetHeaderHeight returns 0 to match.
			return null;
		}

		/// <summary>
		/// Gets the height of the header.
		/// </summary>
		/// <returns>The header height.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 0.0f;
		}

		//===============================================================================
		// - STATIC METHODS
		//===============================================================================

		/// <summary>
		/// Creates the screen.
		/// </summary>
		/// <returns>The screen.</returns>
		public static QualityScreenBase CreateScreen()
		{
			// Only the desktop variant is concrete; the other type slots fall back to the abstract
			// base.
			return UIScreen.CreateScreen<QualityScreenBase,
				QualityScreenDesktop,
				QualityScreenBase,
				QualityScreenBase>();
		}
	}
}
