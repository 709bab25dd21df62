/*
 * Shows a screen where the user picks a video quality for a route, with one button per offered
 * video built by SetRouteInfo. When a regular and an O-flow video share a quality, only the O-flow
 * one gets a button. Choosing a button raises VideoQualityChosen with that video and closes the
 * screen. UINavigation links the close button and the quality buttons in a loop and is rebuilt
 * whenever the buttons change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class VideoQualityScreen : BaseScreen
    {
        // MARK: - Public fields
        public Action<RouteVideoData> VideoQualityChosen;

        // MARK: - Public variables
        public IReadOnlyDictionary<int, (string, int)> Quality = new Dictionary<int, (string, int)>
        {
            { 540, ("SD", 30) },
            { 720, ("HD", 30) },
            { 1080, ("FullHD", 25) },
            { 1440, ("2K", 30) }
        };

        // MARK: - Private fields
        private readonly List<VideoQualityButtonView> buttonList = new List<VideoQualityButtonView>();

        private TitleViewBase title;
        private UINavigation navigation;

        private UIRect rowContainer;
        private HorizontalLayoutGroup row;

        private UILabel selectVideoQualityInfoText;
        private UILabel streamingInfoText;

        // MARK: - Initializers and deallocators
        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            // Title.
            title = Create<TitleViewDesktop>(transform);
            title.CloseButtonAction = Close;
            title.SetTitle(I18n.Dashboard.Get("videoQualityScreenTitle"));

            // DownloadInformationLabel.
            selectVideoQualityInfoText = LabelFactory.Create(transform, I18n.Dashboard.Get("videoDownloadInformationLabel"), 16, FontTypeFace.Proportional);
            selectVideoQualityInfoText.name = nameof(selectVideoQualityInfoText);
            // Both info texts wrap at a width of 600 and are sized once here, not in
            // LayoutChildren.
            selectVideoQualityInfoText.TrimSize(600);

            // StreamingInformationLabel.
            streamingInfoText = LabelFactory.Create(transform, I18n.Dashboard.Get("videoStreamingInformationLabel"), 16, FontTypeFace.Proportional);
            streamingInfoText.name = nameof(streamingInfoText);
            streamingInfoText.TrimSize(600);

            CloseOnEscape = true;

            // Video quality container.
            rowContainer = Create<UIRect>(transform);
            row = rowContainer.AddComponent<HorizontalLayoutGroup>();
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 60;
            row.childAlignment = TextAnchor.MiddleCenter;

            // Navigation.
            navigation = AddComponent<UINavigation>();

            // Setup navigation.
            SetupNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Title.
            title.Width = Width;

            title.Layout(0.5f, 0, 0.5f, 0);

            // SelectVideoQualityInfoText
            selectVideoQualityInfoText.Layout(0.5f, 0, 0.5f, 0, top: 114);
            
            // StreamingInfoText
            streamingInfoText.Top = selectVideoQualityInfoText.Bottom + 24;
            streamingInfoText.Left = selectVideoQualityInfoText.Left;
            
            // Button container.
            rowContainer.Width = Width;
            rowContainer.Height = 130;
            rowContainer.Top = streamingInfoText.Bottom + 54;
        }
        
        public void SetRouteInfo(RouteInfoData routeInfo)
        {
            // Sorting by quality and then O-flow first puts each O-flow video directly before a
            // regular video of the same quality, which the loop below relies on.
            var videos = routeInfo.Videos.OrderBy(x => x.Quality).ThenByDescending(x => x.IsOFlow).ToList();
            // Quality of the last O-flow video seen, or 0 when no regular video is waiting to be
            // skipped.
            var iteratingQuality = 0;

            foreach (var video in videos)
            {
                // Prefer the O-flow video; skip the regular video of the same quality.
                if (video.IsOFlow)
                {
                    iteratingQuality = video.Quality;
                }
                else if (iteratingQuality == video.Quality)
                {
                    // Reset so that only the one regular video right after the O-flow one is
                    // skipped. Example: 720 O-flow, 720 regular and 1080 regular give buttons for
                    // the 720 O-flow and the 1080 video.
                    iteratingQuality = 0;

                    continue;
                }
                
                // Create button.
                var button = Create<VideoQualityButtonView>(row.transform);
                // Names run 0, 1, 2 because Count is read before this button is added.
                button.Button.name = $"VideoQualityButton{buttonList.Count}";
                button.SetButtonLabel(ConvertSize(video.Size));

                var abbreviation = "";
                int abbreviationFontSize = 30;
                // Qualities not in the Quality table keep an empty abbreviation at font size 30;
                // 1080 gives "FullHD" at size 25.
                if (Quality.ContainsKey(video.Quality))
                {
                    (abbreviation, abbreviationFontSize) = Quality[video.Quality];
                }
                button.Abbreviation = abbreviation;
                button.AbbreviationFontSize = abbreviationFontSize;
                button.SetQuality(video.Quality + "p");
                button.ButtonClickAction = () =>
                {
                    // The foreach variable is fresh in each iteration, so each button reports its
                    // own video.
                    VideoQualityChosen?.Invoke(video);
                    Close();
                };

                buttonList.Add(button);
            }

            // Rebuilds navigation now that the buttons exist; the earlier call in Initialize only
            // linked the close button.
            SetupNavigation();
        }

        private string ConvertSize(double bytes)
        {
            // Exactly 1,000,000,000 bytes is not above the limit and is shown in MB. GB values
            // keep one decimal and MB values none.
            if (bytes > 1000000000) // larger than 1.0 GB
            {
                var converted = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);
                return $"{Math.Round(converted, 1)} GB";
            }
            else
            {
                var converted = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);
                return $"{Math.Round(converted, 0)} MB";
            }
        }

        // MARK: - Navigation

        private void SetupNavigation()
        {
            if (!navigation.enabled)
            {
                return;
            }
            
            navigation.Clear();

            var close = navigation.Add(title.CloseButton.ButtonComponent);
            var previousNode = close;

            foreach (var video in buttonList)
            {
                var newNode = navigation.Add(video.Button.ButtonComponent);
                // Up and down from any quality button go to the close button; left goes to the
                // previous node.
                newNode.Up(close).Down(close).Left(previousNode);
                previousNode.Right(newNode);
                previousNode = newNode;
            }

            if (buttonList.Count > 0)
            {
                previousNode.Right(close);
                // Closes the loop: with buttons A and B, moving right goes close, A, B, close, and
                // left, up or down from close goes to B.
                close.Left(previousNode).Down(previousNode).Up(previousNode);
            }

            // Focus starts on the last quality button, or on close when there are none.
            navigation.Default = previousNode;
            navigation.UpdateTopology();
        }
    }
}
