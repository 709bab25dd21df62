/*
 * Drives the segmentation form behind the screen on the same object. Start builds two fixed
 * questions with localized texts and icons, passes them to the screen, and creates an answers form
 * from the onboarding manager. The screen then reports each answer and skip here. After the last
 * page, GoToTrainerConnection sends the form, closes the screen and pushes the autoscan check
 * screen.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.UI;

namespace Sydenor.UI.Login.Segmentation
{
	public class SegmentationScreenController : AppScreenController
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();
		
		private List<FormQuestion> questions;
		private BasicSegmentationAnswersFormV1 answersForm;
		
		private SegmentationScreenBase screen;
		
		private IOnboardingManger onBoardingManger;
		
		/// <summary>
		/// Debug logging needs both the logger's debug level and the app config's Debug flag.
		/// </summary>
		private static bool IsDebugEnabled => Log.IsDebugEnabled && MPCommon.Config.Debug;
		
		protected override void Awake()
		{
			base.Awake();

			screen = GetComponent<SegmentationScreenBase>();
			onBoardingManger = IoC.Get<IOnboardingManger>();
		}

		protected override void Start()
		{
			base.Start();

			questions = new List<FormQuestion>()
			{
				new FormQuestion(I18n.Other.Get("segmentationQuestion2"), SegmentationQuestionType.TimeSpentPerWeek,
					new List<FormAnswer>()
					{
						new FormAnswer(TimeSpentPerWeekAnswerType.LessThen3Hours, "Images/Icons/icon-time1", I18n.Other.Get("segmentationQuestion2Answer1")),
						new FormAnswer(TimeSpentPerWeekAnswerType.UpTo5Hours, "Images/Icons/icon-time2", I18n.Other.Get("segmentationQuestion2Answer2")),
						new FormAnswer(TimeSpentPerWeekAnswerType.UpTo10Hours, "Images/Icons/icon-time3", I18n.Other.Get("segmentationQuestion2Answer3")),
						new FormAnswer(TimeSpentPerWeekAnswerType.MoreThen10Hours, "Images/Icons/icon-stopwatch", I18n.Other.Get("segmentationQuestion2Answer4"))
					}),
				new FormQuestion(I18n.Other.Get("segmentationQuestion3"), SegmentationQuestionType.ExpectedValue,
					new List<FormAnswer>()
					{
						new FormAnswer(ExpectedValueAnswerType.Fitness, "Images/Icons/icon-fitness", I18n.Other.Get("segmentationQuestion3Answer1")),
						new FormAnswer(ExpectedValueAnswerType.Races, "Images/Icons/icon-race", I18n.Other.Get("segmentationQuestion3Answer2")),
						new FormAnswer(ExpectedValueAnswerType.RouteScenery, "Images/Icons/icon-scenery", I18n.Other.Get("segmentationQuestion3Answer3")),
						new FormAnswer(ExpectedValueAnswerType.Motivation, "Images/Icons/icon-motivation", I18n.Other.Get("segmentationQuestion3Answer4")),
					}),	
			};
			
			screen.Set(questions);
			
			answersForm = onBoardingManger.CreateSegmentationFormV1();
			// Sport is marked skipped in the form up front, since no page in the list asks it.
			answersForm.SkipQuestion(SegmentationQuestionType.Sport);
		}

		public void QuestionAnswered(FormQuestion question, FormAnswer answer)
		{
			if(IsDebugEnabled)
				log.Debug($"Question {question.QuestionId}, response {answer.AnswerId}");
			
			answersForm.SetAnswer(question, answer);
		}

		public void GoToTrainerConnection()
		{
			// Until this point answers were only stored in the form; this is where the whole form
			// is sent.
			onBoardingManger.SendSegmentationAnswers(answersForm);

			if (IsDebugEnabled)
				log.Debug("Final question answered, go to next screen");

			screen.Close();
			// Picks one of the autoscan check screen variants through the type arguments and
			// pushes it onto the screens controller.
			var nextScreen = UIScreen.CreateScreen<AutoscanCheckScreenBase, AutoscanCheckScreenDesktop, AutoscanCheckScreenMobile, AutoscanCheckScreenDesktop>();
			ScreensController.Push(nextScreen);
		}

		public void QuestionSkipped(int questionIndex)
		{
			// questionIndex is a page index, and pages were added in list order, so it indexes
			// questions directly.
			answersForm.SkipQuestion(questions[questionIndex].QuestionId);
			// The skip is also reported right away as a 1-based question number, so skipping the
			// first page sends 1; the call is started through AsyncCall rather than awaited.
			onBoardingManger.SendSegmentationSkippedAsync(questionIndex + 1).AsyncCall();
			
			if(IsDebugEnabled)
				log.Debug($"Question {questionIndex} skipped");
		}
	}
}
