/*
 * Small strip that mirrors a horizontal scroll view: one gray pill per tile inside a dark rounded
 * box, plus a sliced frame image that marks the visible part. Set builds the strip from the tile
 * count and the ratio of content width to viewport width, and stores the frame's start position.
 * UpdateFramePosition then moves the frame by the scroll offset scaled to the strip and clamps it
 * inside. Set has to run first, because the other method uses the frame width and initPos that Set
 * writes.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard {
  public class RouteDashboardMobilePreview : UIView {
    private const string frameImage = "Images/mobileDashboardPreviewRect";
    private const int tilePreviewHeight = 16;
    private const int minWidth = 200;
    private const int maxWidth = 400;
    private const int height = 24;

    private UIRect tilesRect;
    private UIImage frame;
    private HorizontalLayoutGroup layout;
    private Vector2 initPos;

    private float tilePreviewWidth = float.MinValue;
    private float tilePreviewSpacing = float.MinValue;

    protected override void Initialize() {
      base.Initialize();

      BackgroundColor = Colors.Black70;
      SetCornerRadius(tilePreviewHeight);
      Size = Vector2.zero;

      tilesRect = UIRect.Create<UIRect>(transform);
      layout = tilesRect.AddComponent<HorizontalLayoutGroup>();

      frame = UIRect.Create<UIImage>(transform);
      frame.Sprite = Resources.Load<Sprite>(frameImage);
      frame.ImageComponent.type = Image.Type.Sliced;
      frame.Size = new Vector2(0, 18);
    }

    public void Set(int tileCount, float scrollViewWidth, float contentWidth) {
      Clear();

      tilePreviewWidth = 62f;
      tilePreviewSpacing = 5.6000004f;

      layout.spacing = tilePreviewSpacing;

      // The width is the padding on both sides plus the tiles and the gaps between them. For 3
      // tiles: 11.2 + 186 + 11.2 = 208.4. For 7 tiles: 11.2 + 434 + 33.6 = 478.8, which is capped
      // to 400 below.
      var tilesWidth = 2 * tilePreviewSpacing + tileCount * tilePreviewWidth + (tileCount - 1) * tilePreviewSpacing;
      // Content wider than the viewport gives a ratio above 1 and a frame narrower than the strip.
      // For example, content 2000 over a viewport of 1000 gives a ratio of 2.
      var ratio = contentWidth / scrollViewWidth;

      tilesRect.Height = tilePreviewHeight;

      tilesWidth = tilesWidth > maxWidth ? maxWidth : tilesWidth;

      Width = tilesWidth;
      Height = height;

      tilesRect.Width = Width - 2 * tilePreviewSpacing;

      for (var i = 0; i < tileCount; i++) {
        CreateTilePreview();
      }

      tilesRect.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);


      // The frame width is the strip width divided by the ratio: 208.4 / 2 = 104.2.
      frame.Width = tilesWidth / ratio;
      frame.Layout(0, 0.5f, 0, 0.5f, 2f, 0f, 0f, 0f);


      initPos = frame.Position;
    }

    private void Clear() {
      // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop and
      // every existing pill is visited.
      for (var i = 0; i < this.tilesRect.transform.childCount; i++) {
        Destroy(this.tilesRect.transform.GetChild(i).gameObject);
      }
    }

    private void CreateTilePreview() {
      var preview = UIRect.Create<UIView>(tilesRect.transform);
      preview.Size = new Vector2(tilePreviewWidth, tilePreviewHeight);
      preview.BackgroundColor = Colors.Gray33;
      preview.SetCornerRadius(tilePreviewHeight / 2f);
    }

    public void UpdateFramePosition(float scrollViewWidth, float offset) {
      // Turns the scroll offset into strip units. With a viewport of 1000 and a frame of 104.2,
      // the ratio is about 9.6, so an offset of -500 moves the frame about 52 to the right.
      var ratioScroll = scrollViewWidth / frame.Width;

      var pos = initPos;
      pos.x -= (offset / ratioScroll);

      // The frame is kept between its start position and the strip's right edge minus the frame
      // width and a 2-unit margin, which matches the 2-unit left offset set in Set.
      if (pos.x < initPos.x) {
        pos.x = initPos.x;
      }

      if (pos.x > initPos.x + Width - frame.Width - 2) {
        pos.x = initPos.x + Width - frame.Width - 2;
      }

      frame.Position = pos;
    }
  }
}
