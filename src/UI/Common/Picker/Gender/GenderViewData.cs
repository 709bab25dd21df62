/*
 * Pairs a UserGender with its icon sprite, loaded from Resources on each call to
 * GetGenderViewData; the private constructor leaves that method as the only way to build one.
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Gender
{
    public class GenderViewData
    {
        public UserGender Gender { get; private set; }
        public Sprite Icon { get; private set; }

        private GenderViewData(UserGender gender, Sprite icon)
        {
            Gender = gender;
            Icon = icon;
        }

        public static GenderViewData GetGenderViewData(UserGender gender)
        {
            switch(gender)
            {
                case UserGender.Male:
                    return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-male"));
                case UserGender.Female:
                    return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-female"));
                // Any other gender value gets the male icon.
                default:
                    return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-male"));
            }
        }
    }
}
