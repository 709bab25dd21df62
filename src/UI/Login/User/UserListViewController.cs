/*
 * Connects the remembered-user list to ILoginManager. LoadData fetches the remembered users and
 * hands them to the UserListViewBase on the same GameObject. RemoveRememberMe passes a removal on
 * to the manager.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Login;
using PeldaRia.UI.Controller;
using Sydenor.Backend.User;

namespace Sydenor.UI.Login.User
{
    public class UserListViewController : ViewController
    {
        private ILoginManager loginManager;
        /// <summary>
        /// A fixed -1, so UserListViewMobile only finds a match for a user whose Id is -1.
        /// </summary>
        public int LastLoggedUserId => -1;

        private UserListViewBase view;
        
        protected override void Awake()
        {
            base.Awake();
            // LoadData uses loginManager, so Awake must have run before LoadData is called.
            loginManager = IoC.Get<ILoginManager>();
        }

        public void LoadData()
        {
            // The view is looked up again on each call instead of being cached once.
            view = GetComponent<UserListViewBase>();
            IReadOnlyList<UserData> items = loginManager.GetRememberedUsers();
            view.SetUsers(items);
        }
        
        public void RemoveRememberMe(int userId)
        {
            loginManager.RemoveRememberMe(userId);
        }
    }
}
