/*
 * Rebuilds the user pages for the mobile layout. While adding pages, it notes an index for the
 * user whose Id equals the controller's LastLoggedUserId. It then shows that page if an index was
 * found.
 */
using System.Collections.Generic;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.Backend.User;

namespace Sydenor.UI.Login.User
{
    public class UserListViewMobile : UserListViewBase
    {
        public override void SetUsers(IReadOnlyList<UserData> users)
        {
            RemoveAllPages(true);
            // -1 means no page is chosen and the view keeps its default page.
            var lastLoggedUserPageIndex = -1;

            foreach (var user in users)
            {
                var userView = CreateUserView(user);
                if (controller.LastLoggedUserId == user.Id)
                    lastLoggedUserPageIndex = PageCount - 1;
                
                AddPage(userView);
            }

            if (lastLoggedUserPageIndex >= 0)
                ShowPage(lastLoggedUserPageIndex);
        }
    }
}
