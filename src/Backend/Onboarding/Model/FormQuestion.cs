/*
 * Holds a question's text, its segmentation type and its answer options, and checks whether a
 * given answer is one of those options.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Onboarding.Model
{
    public class FormQuestion
    {
        public string Text { get; }

        public IReadOnlyList<FormAnswer> Answers { get; }

        public SegmentationQuestionType QuestionId { get; }

        public FormQuestion(string text, SegmentationQuestionType questionId, IReadOnlyList<FormAnswer> answers)
        {
            Text = text;
            Answers = answers;
            QuestionId = questionId;
        }

        /// <summary>
        /// Matches by AnswerId equality, not by reference. Null options are skipped, and a null
        /// Answers list makes every answer invalid.
        /// </summary>
        public bool IsValidAnswer(FormAnswer answer)
        {
            return Answers?.FirstOrDefault(a => a != null && a.AnswerId.Equals(answer.AnswerId)) != null;
        }
    }
}
