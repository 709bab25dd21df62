/*
 * Supplies the top bar with data. It finds the view and the scene's ScreensController, pulls the
 * user, career and coins managers from the IoC container, and on Start pushes the avatar, coin
 * balance and career level into the view. After that it refreshes career data when career info or
 * level messages are handled, animates the coin count on coin updates, and opens the profile
 * screen for the avatar button.
 */
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Coins;
using Sydenor.Backend.User;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarViewController : ViewController, 
        global::Caliburn.Micro.IHandle<CareerInfoRefreshedMessage>,
        global::Caliburn.Micro.IHandle<CareerLevelsRefreshedMessage>,
        global::Caliburn.Micro.IHandle<CoinsUpdatedMessage>
    {
        public ScreensController ScreensController { get; private set; }
        
        private TopBarView view;
        private IUserManager userManager;
        private CareerManager careerManager;
        private ICoinsManager coinsManager;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<TopBarView>();
            // Takes the first active ScreensController found in the scene, which both the profile
            // navigation and the top bar's parent-screen lookup rely on.
            ScreensController = FindObjectOfType<ScreensController>();
            
            userManager = global::Caliburn.Micro.IoC.Get<IUserManager>();
            careerManager = global::Caliburn.Micro.IoC.Get<CareerManager>();
            coinsManager = global::Caliburn.Micro.IoC.Get<ICoinsManager>();
        }

        protected override void Start()
        {
            base.Start();

            var user = userManager.GetUser();
            view.SetUser(user.AvatarUrl, coinsManager.GetBalance());
            
            UpdateCareer();
            
            view.NeedsLayoutChildren = true;
            
            // Ensure that screen is layouted, so when animating in - it has correct positions
            view.LayoutChildrenIfNeeded();
        }

        public void ShowUserProfileScreen()
        {
            var profile = ScreensController.Screens.Find(s => s is ProfileScreenBase);
            // If a profile screen is already anywhere in the stack, the click does nothing, so a
            // second one is never pushed.
            if (profile != null) return;
            var profileScreen = UIScreen.CreateScreen<ProfileScreenBase, ProfileScreenDesktop, ProfileScreenBase, ProfileScreenDesktop>();
            // Popping to the first screen before pushing leaves the profile directly above the
            // root.
            ScreensController.PopToFirst();
            ScreensController.Push(profileScreen);
        }

        public void UpdateCareer()
        {
            var mainLevel = careerManager.GetCurrentMainLevel();
            var currentLevel = GetCurrentCareerLevel();
            view.SetCareer(mainLevel?.BadgeData?.Url, currentLevel);
        }

        int GetCurrentCareerLevel()
        {
            careerManager.GetCurrentLevel(out int result);
            // Turns the manager's zero-based level into the number shown, keeping -1 as the
            // no-level marker that makes SetCareer hide the badge: 0 shows 1 and 4 shows 5.
            return result == -1 ? -1 : result + 1;
        }

        void global::Caliburn.Micro.IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message)
        {
            UpdateCareer();
        }

        void global::Caliburn.Micro.IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message)
        {
            UpdateCareer();
        }

        public void UpdateCareerTest()
        {
            UpdateCareer();
        }
        
        void global::Caliburn.Micro.IHandle<CoinsUpdatedMessage>.Handle(CoinsUpdatedMessage message)
        {
            view.UpdateCoins(message.NewAmount);
        }
    }
}
