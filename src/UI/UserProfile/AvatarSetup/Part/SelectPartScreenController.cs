/*
 * Loads and applies the parts for one avatar category; Initialize must set the category before
 * LoadData runs. LoadData combines the user's parts with purchasable ones, records the currently
 * equipped part and updates the screen's details view. After a successful purchase, it shows the
 * bought part's details. Swapping a part on the model reapplies the selected colour.
 */
using Sydenor.Backend.Avatar.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Schema;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Part
{
    public class SelectPartScreenController: BaseAvatarPartSetupScreenController<AvatarPartItem>
    {
        SelectPartScreenBase screen;

        protected override void Awake()
        {
            base.Awake();

            // Looks up the screen on the same GameObject.
            screen = GetComponent<SelectPartScreenBase>();
        }
        
        public void Initialize(string category)
        {
            this.category = category;
        }

        protected override async Task<bool> LoadData()
        {
            Data = await userAvatarManager.GetUserCategoryPartsAsync(category);
            var purchasableParts = await userAvatarManager.GetUserCategoryPurchasableParts(category);
            // Owned parts come first, then the purchasable ones, all in one list.
            Data.AddRange(purchasableParts);

            UserAvatarPartItem currentPart = await userAvatarManager.GetCurrentSetupPartAsync(category);
            currentSelectedItemId = currentPart.Id;
            // Keeps a copy of the part's id, category and colour.
            initialPart = new UserAvatarPartItem { Id = currentSelectedItemId, Category = currentPart.Category, Color = currentPart.Color};
            // When the current part is not in the list, FirstOrDefault gives null and the details
            // view is hidden.
            screen.SetModelPropertiesDetail(Data.FirstOrDefault(p => p.Id == currentSelectedItemId));
            return !Data.IsNullOrEmpty();
        }

        public override async Task<bool> ConfirmPurchasePart(AvatarPartItem part)
        {
            var result = await base.ConfirmPurchasePart(part);
            // The await may end after this component is destroyed, so the screen is not touched in
            // that case or when the purchase failed.
            if (IsDestroyed || !result)
            {
                return result;
            }

            screen.SetModelPropertiesDetail(part);
            return true;
        }

        public override void SetPartToModel(AvatarPartItem part)
        {
            base.SetPartToModel(part);
            // Reapplies the selected color, since swapping the part on the model would otherwise
            // lose it. A part picked anew has no color until SetColors has read it.
            if (!string.IsNullOrEmpty(currentSelectedItemColor))
            {
                SetColorToModel(currentSelectedItemColor.ToUnityColor());
            }
        }
    }
}
