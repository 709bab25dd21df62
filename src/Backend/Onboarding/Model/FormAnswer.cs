/*
 * Immutable answer option. Its enum id is used to match and convert the answer, and it also
 * carries an icon path and display text.
 */
using System;

namespace Sydenor.Backend.Onboarding.Model
{
    public class FormAnswer
    {
        public Enum AnswerId { get; }

        public string IconPath { get; }

        public string Text { get; }

        public FormAnswer(Enum answerId, string iconPath, string text)
        {
            AnswerId = answerId;
            IconPath = iconPath;
            Text = text;
        }
    }
}
