/*
 * Shows remembered users as pages, one UserListViewItem per user. Initialize adds a
 * UserListViewController and calls LoadData. LoadData reads the remembered users and calls back
 * into SetUsers to rebuild the pages. A tap on an item raises UserSelected. The remove button
 * makes the controller forget the user, removes that page, raises LastItemRemoved once no page is
 * left, and then raises UserRemoved.
 */
using System;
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
    public class UserListViewBase : UIPageView
    {
        /// <summary>
        /// These callbacks receive the user's Id, not a page index.
        /// </summary>
        public Action<int> UserSelected;
        public Action<int> UserRemoved;
        public Action LastItemRemoved;

        protected UserListViewController controller;

        protected override void Initialize()
        {
            base.Initialize();

            // The controller finds this view with GetComponent, so it must be added to the same
            // GameObject.
            controller = gameObject.AddComponent<UserListViewController>();
            controller.LoadData();
        }
        
        public void ReloadUsers()
        {
            controller.LoadData();
        }
        
        public virtual void SetUsers(IReadOnlyList<UserData> users)
        {
            RemoveAllPages();

            foreach (var user in users)
            {
                AddPage(CreateUserView(user));
            }
        }

        protected UserListViewItem CreateUserView(UserData user)
        {
            var button = UIRect.Create<UserListViewItem>(transform);

            // Users whose account is set show their username, and the rest show their email.
            var userName = user.AccountSet ? user.Username : user.Email;

            button.Set(user.Id, userName, user.AvatarUrl, ColorUtils.FromHex(user.JerseyColor), OnRemoveButtonClicked);
            
            button.OnClick.AddListener(() =>
            {
                UserSelected?.Invoke(user.Id);
            });

            return button;
        }

        private void OnRemoveButtonClicked(int userId)
        {
            controller.RemoveRememberMe(userId);

            // The loop stops right after removing the first page with a matching UserId, so no
            // index shifts while it iterates.
            var currentPageCount = PageCount;
            for (var i = 0; i < currentPageCount; i++)
            {
                if (((UserListViewItem) GetPage(i)).UserId != userId) continue;
                {
                    RemovePage(i);;
                    break;
                }
            }
            
            // LastItemRemoved fires before UserRemoved when the removed user was the last page.
            if(PageCount == 0)
                LastItemRemoved?.Invoke();
            
            UserRemoved?.Invoke(userId);
        }
    }
}
