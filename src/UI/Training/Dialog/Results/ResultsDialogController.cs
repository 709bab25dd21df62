/*
 * Prepares the results shown by ResultsDialog. It copies the given list, adds the user's entry if
 * missing, keeps the five fastest, and passes them on with the user's jersey color.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialogController : ViewController
    {
        private ResultsDialog view;
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<ResultsDialog>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
        }

        public void SetResults(List<UserSplitResultData> allResults, UserSplitResultData userResult)
        {
            // Copying leaves the caller's list untouched, and a null list counts as empty.
            List<UserSplitResultData> results = allResults == null
                ? new List<UserSplitResultData>()
                : new List<UserSplitResultData>(allResults);

            if (!results.Contains(userResult))
            {
                results.Add(userResult);
            }

            // The user may fall outside the top five, but the dialog still shows them in its
            // separate row.
            results = results.OrderBy(r => r.Time).Take(5).ToList();
            
            var jerseyColor = Sydenor.Utils.ColorUtils.FromHex(userManager.GetUser().JerseyColor);

            view.SetResults(results, userResult, jerseyColor);
        }
    }
}
