/*
 * Implements the screen for choosing virtual partners for a route: a filterable, paged list of
 * available partners on the left and the chosen partners on the right. The base screen builds both
 * lists, the filter and the headers, then hands each list's controller to
 * VirtualPartnersScreenController, which wires up their callbacks. The controller loads pages from
 * VirtualPartnerManager, drops entries whose power per kg is not positive, marks those already
 * chosen, and saves the chosen list after every select, every deselect and on close. CreateScreen
 * picks a desktop or mobile subclass; the desktop one rebuilds directional navigation whenever the
 * visible list items change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using Screen = PeldaRia.UI.UIScreen;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
  public abstract class VirtualPartnersScreenBase : BaseScreen
  {
    protected TitleViewBase titleView;
    protected VirtualPartnersListView availablePartnersList;
    protected VirtualPartnersFilterView availablePartnersFilter;
    protected VirtualPartnersListView selectedPartnersList;
    private UIView selectedPartnersHeader;
    private UILabel selectedPartnersTitle; 
    private UIWaitingIndicatorView waitingIndicator;
    private UILabel emptyLabel;

    protected abstract TitleViewBase CreateTitleView();

    public VirtualPartnersScreenController Controller { get; private set; }
    
    protected override void Awake()
    {
      base.Awake();
      // Added in Awake so that Controller exists before Initialize gives it the list controllers
      // and filter callbacks.
      Controller = this.AddComponent<VirtualPartnersScreenController>();
    }
    
    /// <summary>
    /// Passes the base type, the desktop type, the mobile type and the desktop type again to
    /// UIScreen.CreateScreen, which decides which subclass to create.
    /// </summary>
    public static VirtualPartnersScreenBase CreateScreen()
    {
      return Screen.CreateScreen
      <
        VirtualPartnersScreenBase,
        VirtualPartnersScreenDesktop,
        VirtualPartnersScreenMobile,
        VirtualPartnersScreenDesktop
      >();
    }
    
    protected override void Initialize()
    {
      base.Initialize();
      CreateBackgroundImage();
      
      CloseOnEscape = true;
      
      titleView = CreateTitleView();
      titleView.SetTitle(I18n.Dashboard.Get("virtualPartnersTitle"));
      titleView.CloseButtonAction = Close;
      
      //***** Available partners list ***** 
      availablePartnersList = UIRect.Create<VirtualPartnersListView>(transform, null);
      availablePartnersList.Size = new Vector2(460, 536);
      availablePartnersList.CornerRadius = new Vector4(0, 0, 16, 16);
      availablePartnersList.MaskChildren = true;
      availablePartnersList.BackgroundColor = Colors.White25;
      // Assigning the property runs the controller's setter, which configures selection display,
      // page loading and click handling for this list, so the list must be created first.
      Controller.AvailableVirtualPartnersController = availablePartnersList.Controller;
      
      //***** Selected partners list ***** 
      selectedPartnersList = UIRect.Create<VirtualPartnersListView>(transform, null);
      selectedPartnersList.Size = new Vector2(460, 536);
      selectedPartnersList.CornerRadius = new Vector4(0, 0, 16, 16); 
      selectedPartnersList.MaskChildren = true;
      selectedPartnersList.BackgroundColor = Colors.White25;
      Controller.SelectedVirtualPartnersController = selectedPartnersList.Controller;
      
      //***** Filter *****
      availablePartnersFilter = UIRect.Create<VirtualPartnersFilterView>(transform, null);
      availablePartnersFilter.Size = new Vector2(460,112);
      availablePartnersFilter.CornerRadius = new Vector4(16, 16, 0, 0);
      // Changing the sort and submitting a search both make the controller reload from page 0.
      availablePartnersFilter.OrderAction = Controller.SetOrder;
      availablePartnersFilter.SearchAction = Controller.Search;
      
      //***** Selected header *****
      selectedPartnersHeader = UIRect.Create<UIView>(transform, null);
      selectedPartnersHeader.BackgroundColor = Colors.VirtualPartnersBackgroundGray;
      selectedPartnersHeader.CornerRadius = new Vector4(16, 16, 0, 0);
      selectedPartnersHeader.Size = new Vector2(460, 64);
      
      //***** Selected title *****
      selectedPartnersTitle = LabelFactory.Create(selectedPartnersHeader.transform, 25, FontTypeFace.Proportional);
      selectedPartnersTitle.Text = I18n.Dashboard.Get("virtualPartnersSelectedTitle");
      selectedPartnersTitle.Size = new Vector2(selectedPartnersHeader.Width - 32, 32);
      selectedPartnersTitle.Alignment = TextAnchor.MiddleLeft;
      selectedPartnersTitle.Color = Colors.White;
      
      //***** Empty label *****
      emptyLabel = LabelFactory.Create(availablePartnersList.transform, 19, FontTypeFace.Proportional);
      emptyLabel.name = "emptyLabel";
      emptyLabel.Text = I18n.Dashboard.Get("virtualPartnersNoResults");
      emptyLabel.Size = selectedPartnersList.Size;
      emptyLabel.Alignment = TextAnchor.MiddleCenter; 
      emptyLabel.Color = Colors.White;
      
      //***** Waiting indicator *****
      waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform, null);
      // Shown over the available list while a page loads.
      waitingIndicator.SetTarget(availablePartnersList);
    }

    public void SetEmptyLabel(bool show)
    {
      emptyLabel.Active = show;
    }
    
    public void SetWaitingIndicator(bool show)
    {
      if (show)
        waitingIndicator.Show();
      else
        waitingIndicator.Hide();
    }
    
    /// <summary>
    /// The two columns sit 12 px on either side of the center. Each list overlaps the header above
    /// it by 2 px and stops 50 px above the bottom. For example, a Height of 800 with a 100 px
    /// title and the 112 px filter puts the available list's top at 210 and gives it a height of
    /// 540.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
     
      titleView.Width = Width;
      
      availablePartnersFilter.Right = Width / 2 - 12;
      availablePartnersFilter.Top = titleView.GetHeight();
      
      availablePartnersList.Right = availablePartnersFilter.Right;
      availablePartnersList.Top = availablePartnersFilter.Bottom - 2;
      availablePartnersList.Height = Height - availablePartnersList.Top - 50;
      
      emptyLabel.Size = availablePartnersList.Size;

      selectedPartnersHeader.Left = Width / 2 + 12;
      selectedPartnersHeader.Top = titleView.GetHeight();
      
      selectedPartnersList.Left = selectedPartnersHeader.Left;
      selectedPartnersList.Top = selectedPartnersHeader.Bottom - 2;
      selectedPartnersList.Height = Height - selectedPartnersList.Top - 50;
      
      selectedPartnersTitle.Center = selectedPartnersHeader.Size / 2;
    }
  }
  
  /// <summary>
  /// The sort order, direction and search text are kept between loads, so later pages requested by
  /// the list use the latest search and sort.
  /// </summary>
  public class VirtualPartnersScreenController : AppScreenController
  {
    private VirtualPartnerOrderBy orderBy = VirtualPartnerOrderBy.Time;
    private VirtualPartnerOrderDirection orderDir;
    /// <summary>
    /// Starts empty, so the first page loads requested by the list pass an empty filter.
    /// </summary>
    private string filter = string.Empty;
    private VirtualPartnerManager virtualPartnerManager;
    private VirtualPartnersListViewController availablePartnersController;
    private VirtualPartnersListViewController selectedPartnersController;
    private VirtualPartnersScreenBase view;
    
    /// <summary>
    /// Key used to load partners and to save choices; it is read on every load and every save.
    /// </summary>
    public int SelectedRouteId  { get; set; }
    public Action OnScreenClose { get; set; }

    public VirtualPartnersListViewController AvailableVirtualPartnersController
    {
      get => availablePartnersController;
      // Makes this controller the list's page loader and click handler and turns on the
      // selected-state display; the list is also marked as updated.
      set
      {
        availablePartnersController = value;
        availablePartnersController.IndicateSelected = true;
        availablePartnersController.UpdatedList = true;
        availablePartnersController.LoadPageAction = LoadVirtualPartners;
        availablePartnersController.VirtualPartnerSelectionChanged = AvailablePartnersItemClicked;
      }
    }

    public VirtualPartnersListViewController SelectedVirtualPartnersController
    {
      get => selectedPartnersController;
      // The selected list does not show selected state, and clicking any of its items deselects
      // that item.
      set
      {
        selectedPartnersController = value;
        selectedPartnersController.IndicateSelected = false;
        selectedPartnersController.VirtualPartnerSelectionChanged = SelectedPartnersItemClicked;
      }
    }
    
    protected override void Awake()
    {
      base.Awake();
      SetCrashHandlerScreenName("partners_selection");
      var userManager = IoC.Get<IUserManager>();
      virtualPartnerManager = new VirtualPartnerManager(userManager);
      view = GetComponent<VirtualPartnersScreenBase>();
    }

    /// <summary>
    /// Toggles the item based on its current Selected flag.
    /// </summary>
    public void AvailablePartnersItemClicked(VirtualPartnerData vp)
    {
      if(vp.Selected)
        DeselectVirtualPartner(vp);
      else 
        SelectVirtualPartner(vp);
    }

    public void SelectedPartnersItemClicked(VirtualPartnerData vp)
    {
      DeselectVirtualPartner(vp);
    }

    /// <summary>
    /// Updates both lists so they stay consistent, then saves the whole selected list for the
    /// route, so each click is stored at once.
    /// </summary>
    private void DeselectVirtualPartner(VirtualPartnerData vp)
    {
      selectedPartnersController.RemoveItem(vp);
      availablePartnersController.SetItemSelected(vp, false);
      virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId,
        selectedPartnersController.Data);
    }

    private void SelectVirtualPartner(VirtualPartnerData vp)
    {
      selectedPartnersController.AddItem(vp);
      availablePartnersController.SetItemSelected(vp, true);
      virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId,
        selectedPartnersController.Data);
    }

    /// <summary>
    /// A new search restarts from page 0, and the stored filter is reused for later pages.
    /// </summary>
    public void Search(string filter)
    {
      this.filter = filter;
      LoadVirtualPartners(0, true, filter);
    }

    public void SetOrder(VirtualPartnerOrderBy orderBy, VirtualPartnerOrderDirection orderDir)
    {
      this.orderBy = orderBy;
      this.orderDir = orderDir;
      LoadVirtualPartners(0, true, filter);
    }
    
    public override void OnClose()
    {
      base.OnClose();
      virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId,
        selectedPartnersController.Data);
      OnScreenClose?.Invoke();
    }

    private void LoadVirtualPartners(int page)
    {
      LoadVirtualPartners(page, false, filter);
    }
 
    /// <summary>
    /// Requests 100 partners per page at offset page*100, so page 2 starts at item 200. The empty
    /// label is hidden and the spinner shown while the request runs.
    /// </summary>
    private async void LoadVirtualPartners(int page, bool newSearch, string filter = null)
    {
      view.SetEmptyLabel(false);
      view.SetWaitingIndicator(true);
      
      var avpData = await VirtualPartnerManager.GetVirtualPartners(SelectedRouteId,
        VirtualPartnerFilterHelper.Create(filter, orderBy, orderDir), 100, page * 100);

      // The screen can be destroyed during the await; returning here avoids touching views that no
      // longer exist.
      if(IsDestroyed)
        return;
      
      // A null result is treated as an empty page, so the rest of the method runs with zero items.
      avpData ??= new VirtualPartnerData[0];
      // Recorded before the power filter, so it counts what the request returned rather than what
      // is shown.
      availablePartnersController.LastLoadedCount = avpData.Count;
      
      avpData = FilterPrivateProfiles(avpData);
      
      // Saved choices are reloaded on every page load; they are filtered the same way and saved
      // back, so entries dropped by the filter are no longer stored.
      var svpData = virtualPartnerManager.LoadChosenVirtualPartners(SelectedRouteId);
      if (svpData != null && svpData.Count > 0)
      {
        svpData = FilterPrivateProfiles(svpData);
        
        virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId, svpData.ToList());
        // Marks each available item as selected when its ActivityId appears among the saved
        // choices.
        foreach (var vp in avpData)
          vp.Selected = svpData.Any(sp => sp.ActivityId == vp.ActivityId);         
        foreach (var vp in svpData)
          vp.Selected = true;   
        SelectedVirtualPartnersController.AddItems(svpData, true);
      }

      // newSearch is true for search and sort changes and false for paging requests from the list.
      AvailableVirtualPartnersController.AddItems(avpData, newSearch);
  
      view.SetWaitingIndicator(false);
      // The empty label appears only when no items remain after the power filter.
      view.SetEmptyLabel(avpData.Count == 0);
    }
    
    /// <summary>
    /// Keeps only partners whose average power per kg is above zero.
    /// </summary>
    private List<VirtualPartnerData> FilterPrivateProfiles(IEnumerable<VirtualPartnerData> virtualPartners)
    {
      return virtualPartners.Where(vp => vp.AveragePowerPerKg > 0).ToList();
    }
  }

  public class VirtualPartnersScreenDesktop : VirtualPartnersScreenBase
  {
    private UINavigation navigation;
    
    protected override TitleViewBase CreateTitleView()
    {
      return UIRect.Create<TitleViewDesktop>(transform);
    }

    protected override void Initialize()
    {
      base.Initialize();
      availablePartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
      selectedPartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
      navigation = this.AddComponent<UINavigation>();
      navigation.AnimateTransition = false;
      // The component shares this screen's transform, so this moves the screen one position
      // earlier among its siblings.
      var index = navigation.transform.GetSiblingIndex();
      navigation.transform.SetSiblingIndex(index - 1);
      UpdateNavigation();
    }

    /// <summary>
    /// Rebuilds the whole navigation graph each time visible items change, and does nothing while
    /// the navigation component is disabled.
    /// </summary>
    private void UpdateNavigation()
    {
      if (!navigation.enabled)
        return;
      
      navigation.Clear();
      
      var backNode = navigation.Add(titleView.CloseButton.ButtonComponent);
        var timeNode = navigation.Add(availablePartnersFilter.TimeSortButton.ButtonComponent);
        var wattNode = navigation.Add(availablePartnersFilter.WattkgSortButton.ButtonComponent);
        var searchButtonNode = navigation.Add(availablePartnersFilter.SearchButton.ButtonComponent);
        var searchInputNode = navigation.Add(availablePartnersFilter.SearchInput.InputFieldComponent);
        var availableNodes = new List<Node>();
        foreach (var listItem in availablePartnersList.VisibleItems)
        {
          var node = navigation.Add(listItem.SelectableComponent);
          availableNodes.Add(node);
        }
        var selectedNodes = new List<Node>();
        foreach (var listItem in selectedPartnersList.VisibleItems)
        {
          var node = navigation.Add(listItem.SelectableComponent);
          selectedNodes.Add(node);
        }
        var firstAvailableNode = availableNodes.FirstOrDefault();
        var firstSelectedNode = selectedNodes.FirstOrDefault();
        
        // Back moves down to the first selected item, or to the first available item when the
        // selected list shows nothing.
        backNode.Left(searchInputNode).Down((firstSelectedNode ?? firstAvailableNode));
        searchInputNode.Right(searchButtonNode).Up(backNode).Down(firstAvailableNode);
        searchButtonNode.Left(searchInputNode).Down(firstAvailableNode)
          .Right(timeNode).Up(backNode);
        timeNode.Left(searchButtonNode).Down(firstAvailableNode)
          .Right(wattNode).Up(backNode);
        // Right from the watt sort button goes to the first selected item, or wraps to back when
        // there is none.
        wattNode.Left(timeNode).Down(firstAvailableNode).Up(backNode).Right(firstSelectedNode ?? backNode);
        // Available items form a vertical chain: the first goes up to the search input, the last
        // has no down neighbor, and all of them go right to the first selected item or to back.
        for (var i = 0; i < availableNodes.Count; i++)
        {
          var upNode = i > 0 ? availableNodes[i - 1] : searchInputNode;
          var downNode = i < availableNodes.Count -1 ? availableNodes[i + 1] : null;
          var rightNode = firstSelectedNode ?? backNode;

          availableNodes[i].Up(upNode).Right(rightNode).Down(downNode);
        }

        // Selected items chain the same way, with the first going up to back. Left goes to the
        // first available item, or to the search input when the available list is empty.
        for (var i = 0; i < selectedNodes.Count; i++)
        {
          var upNode = i > 0 ? selectedNodes[i - 1] : backNode;
          var downNode = i < selectedNodes.Count -1 ? selectedNodes[i + 1] : null;
          var leftNode = firstAvailableNode ?? searchInputNode;

          selectedNodes[i].Left(leftNode).Up(upNode).Right(backNode).Down(downNode);
        }
        
        // Focus starts on the back button after each rebuild.
        navigation.Default = backNode;
        navigation.UpdateTopology();
    }
  } 
  
  /// <summary>
  /// Differs from the base only in its title view and adds no navigation.
  /// </summary>
  public class VirtualPartnersScreenMobile : VirtualPartnersScreenBase
  {
    protected override TitleViewBase CreateTitleView()
    {
      return UIRect.Create<TitleViewMobile>(transform);
    }
  }
}
