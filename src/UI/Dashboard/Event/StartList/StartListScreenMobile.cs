/*
 * A mobile start-list screen that uses the mobile title view and a 35-unit bottom margin under the
 * racer list instead of the base 88.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sydenor.UI.Common.Title;
using PeldaRia.Extensions;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Models;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Event.StartList {
	public class StartListScreenMobile : StartListScreenBase {

		protected override int BottomMargin { get; } = 35;
		protected override TitleViewBase CreateTitleView() {
			return UIRect.Create<TitleViewMobile>(transform);
		}
	}
}
