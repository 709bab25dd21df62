/*
 * Collects the answers to three segmentation questions (Sport, TimeSpentPerWeek, ExpectedValue)
 * into one model whose string fields hold text derived from the chosen enum value. SetAnswer
 * checks an answer against its question, converts its enum id to that question's answer type and
 * passes it to the matching private setter. SkipQuestion passes the None value of each type to the
 * same setters. GetData hands out the model itself, so answers set later also change what an
 * earlier caller holds. Debug logging is gated by IsDebugEnabled.
 */
using System;
using MPCommon;
using NLog;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Onboarding
{
    public class BasicSegmentationAnswersFormV1 : ISegmentationAnswersForm
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly SegmentationFormModelV1Data model;

        /// <summary>
        /// Debug output needs both the logger's debug level and the Config.Debug flag to be on.
        /// </summary>
        private static bool IsDebugEnabled => Log.IsDebugEnabled && Config.Debug;

        public int Version => 1;

        public BasicSegmentationAnswersFormV1()
        {
            model = new SegmentationFormModelV1Data();
        }

        /// <summary>
        /// Returns defaultValue when the answer's id is not boxed as T, or when
        /// EnumUtils&lt;T&gt;.TryConvert fails. For example, a TimeSpentPerWeekAnswerType id passed
        /// with T = SportAnswerType gives the default. A null answer throws here.
        /// </summary>
        internal static T ConvertToAnswerType<T>(FormAnswer answer, T defaultValue) where T : struct, Enum
        {
            var id = answer.AnswerId;
            return id is T convertedValue
                ? EnumUtils<T>.TryConvert(id, out var enumValue) ? enumValue : defaultValue
                : defaultValue;
        }

        /// <summary>
        /// A skip is stored as the None answer of the question. Any question type other than the
        /// three handled ones throws ArgumentOutOfRangeException.
        /// </summary>
        public void SkipQuestion(SegmentationQuestionType questionId)
        {
            if (IsDebugEnabled)
            {
                Log.Debug($"Skipped question: {questionId}");
            }

            switch (questionId)
            {
                case SegmentationQuestionType.Sport:
                    SetSportAnswer(SportAnswerType.None);
                    break;
                case SegmentationQuestionType.TimeSpentPerWeek:
                    SetTimeSpentPerWeekAnswer(TimeSpentPerWeekAnswerType.None);
                    break;
                case SegmentationQuestionType.ExpectedValue:
                    SetExpectedValueAnswer(ExpectedValueAnswerType.None);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Not supported type of {questionId}");
            }
        }

        /// <summary>
        /// The question must be non-null and the answer must match one of question.Answers by
        /// AnswerId, otherwise this throws before the model changes.
        /// </summary>
        public void SetAnswer(FormQuestion question, FormAnswer answer)
        {
            if (question == null)
            {
                throw new ArgumentNullException(nameof(question), @"question can not be null");
            }

            // A null answer ends in a NullReferenceException, thrown either inside IsValidAnswer
            // or when the message is built, not in an ArgumentNullException.
            if (!question.IsValidAnswer(answer))
            {
                throw new ArgumentOutOfRangeException(
                    $"The answer {answer.AnswerId} isn not supported by question {question.QuestionId}");
            }

            switch (question.QuestionId)
            {
                case SegmentationQuestionType.Sport:
                    // If the id is not a SportAnswerType, the stored value becomes the text for
                    // None, the same as a skip.
                    SetSportAnswer(ConvertToAnswerType(answer, SportAnswerType.None));
                    break;
                case SegmentationQuestionType.TimeSpentPerWeek:
                    SetTimeSpentPerWeekAnswer(ConvertToAnswerType(answer, TimeSpentPerWeekAnswerType.None));
                    break;
                case SegmentationQuestionType.ExpectedValue:
                    SetExpectedValueAnswer(ConvertToAnswerType(answer, ExpectedValueAnswerType.None));
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Not supported type of {question.QuestionId}");
            }
        }

        /// <summary>
        /// Returns the live model rather than a copy, and this is the object that the save
        /// operation serializes.
        /// </summary>
        public object GetData()
        {
            return model;
        }

        /// <summary>
        /// Stores the string EnumUtils derives from the enum value, so the model and the JSON carry
        /// text and not the enum's number.
        /// </summary>
        [ObsoleteRunningMode]
        private void SetSportAnswer(SportAnswerType answerId)
        {
            model.Sport = EnumUtils<SportAnswerType>.GetDescriptionFromEnumValue(answerId);

            if (IsDebugEnabled)
            {
                Log.Debug(
                    $"Append new answer: {model.Sport} for question: {SegmentationQuestionType.Sport}");
            }
        }

        /// <summary>
        /// Same pattern as the Sport setter, writing the derived text into TimeSpentPerWeek.
        /// </summary>
        private void SetTimeSpentPerWeekAnswer(TimeSpentPerWeekAnswerType answerId)
        {
            model.TimeSpentPerWeek = EnumUtils<TimeSpentPerWeekAnswerType>.GetDescriptionFromEnumValue(answerId);
            if (IsDebugEnabled)
            {
                Log.Debug(
                    $"Append new answer: {model.TimeSpentPerWeek} for question: {SegmentationQuestionType.TimeSpentPerWeek}");
            }
        }

        /// <summary>
        /// Same pattern again, writing the derived text into ExpectedValue.
        /// </summary>
        private void SetExpectedValueAnswer(ExpectedValueAnswerType answerId)
        {
            model.ExpectedValue = EnumUtils<ExpectedValueAnswerType>.GetDescriptionFromEnumValue(answerId);
            if (IsDebugEnabled)
            {
                Log.Debug(
                    $"Append new answer: {model.ExpectedValue} for question: {SegmentationQuestionType.ExpectedValue}");
            }
        }
    }
}
