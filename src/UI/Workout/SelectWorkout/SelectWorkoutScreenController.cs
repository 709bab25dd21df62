/*
 * Drives the workout selection screen: it loads the category list, either training plans or
 * recommended workouts, the selected category's workouts and the TrainingPeaks workouts of the
 * day, and it opens the detail, search and import flows. WorkoutManager reads return cached lists
 * at once with an isLoading flag. When a load is pending, placeholders go on screen and the
 * IHandle handlers later fill in the real data from refresh messages. Start begins the category
 * load, whose success path selects a category and starts the list loads. The TrainingPeaks fetch
 * runs alongside it and completes a TaskCompletionSource that the recommended-row rebuild waits
 * on. Four loading flags are shared and merged by CheckActivityIndicator, and every continuation
 * after an await checks IsDestroyed before it touches the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Utils;
using PeldaRia.UI;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.User;
using Sydenor.Backend.Category;
using Sydenor.Backend.Feature;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.TrainingPlan;
using Sydenor.UI.Workout.WorkoutDetail;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class SelectWorkoutScreenController : AppScreenController,
		IHandle<WorkoutCategoriesRefreshedMessage>, IHandle<WorkoutsCategoryItemsRefreshedMessage>
	{
		/// <summary>
		/// Number of null placeholder cards shown in the recommended-workouts or training-plans row
		/// while real data loads.
		/// </summary>
		private const int BigPlaceholderCount = 2;

		private WorkoutManager workoutManager;
		private IUserManager userManager;
		private TrainingPeaksManager trainingPeaksManager;
		private ITrainingPlanManager trainingPlanManager;
		private IFeatureManager featureManager;

		private SelectWorkoutScreenBase screen;

		private LoadWorkoutController loadWorkoutController;

		/// <summary>
		/// Recommended workouts read from category 13; null after a failed refresh with nothing
		/// cached, which UpdateRecommendedWorkouts turns into a null row.
		/// </summary>
		private IReadOnlyList<WorkoutData> cachedRecommendedWorkouts;

		/// <summary>
		/// Last items read for the selected category, reused when a refresh message carries no
		/// data.
		/// </summary>
		private IReadOnlyList<WorkoutData> cachedSelectedWorkouts;

		/// <summary>
		/// Null when the fetch failed or was not authorized; its entries' Workout objects are what
		/// IsTrainingPeaksWorkoutOfDay matches tapped items against.
		/// </summary>
		private IReadOnlyList<TrainingPeaksData> trainingPeaksWorkoutsOfDay;

		/// <summary>
		/// Category list as shown, with the FTP tests category inserted at index 1, so view indexes
		/// refer to this list and not to cachedCategories. It stays null until the first successful
		/// category load.
		/// </summary>
		private List<CategoryData> shownCategories;

		private IReadOnlyList<CategoryData> cachedCategories;

		/// <summary>
		/// Each of these four flags marks one pending load; CheckActivityIndicator shows the
		/// activity indicator while any is set.
		/// </summary>
		private bool loadingCategories;

		private bool loadingSelectedWorkouts;

		private bool loadingRecommendedWorkouts;

		private bool loadingWorkoutsOfDay;

		/// <summary>
		/// Null until the TrainingPeaks fetch finishes, then true or false; a non-null value makes
		/// FetchTrainingPeaksWorkoutsOfDay return early.
		/// </summary>
		private bool? trainingPeaksConnected;
		/// <summary>
		/// Created in Awake so it exists before Start and before any LoadTrainingPeaksWorkoutsOfDay
		/// call awaits it.
		/// </summary>
		private TaskCompletionSource<bool> trainingPeaksConnectedTcs;

		/// <summary>
		/// -1 sends LoadWorkoutsFromCategory down the locally built FTP tests path.
		/// </summary>
		private int selectedCategoryId = -1;

		/// <summary>
		/// 0 means not fetched yet; the first FTP-tests load fills it, and the detail screen
		/// receives it.
		/// </summary>
		private int userBaseFtp;

		public LoadWorkoutController LoadWorkoutController => loadWorkoutController;

		public bool SupportAddWorkout => BuildConfig.IsWin || BuildConfig.IsOsx;
		public bool ShowPromotedTrainingPlan => featureManager?.HasFlag(FeatureFlag.WorkoutTrainingPlans) ?? false;

		protected override void Awake()
		{
			base.Awake();
			workoutManager = IoC.Get<WorkoutManager>();
			userManager = IoC.Get<IUserManager>();
			trainingPeaksManager = IoC.Get<TrainingPeaksManager>();

			screen = GetComponent<SelectWorkoutScreenBase>();

			loadWorkoutController = this.AddComponent<LoadWorkoutController>();
			// Files chosen through the picker arrive in ImportWorkout with their name and content.
			loadWorkoutController.WorkoutFileLoadedAction = new Action<string, string>(ImportWorkout);
			
			trainingPlanManager = IoC.Get<ITrainingPlanManager>();
			
			featureManager = IoC.Get<FeatureManager>();

			trainingPeaksConnectedTcs = new TaskCompletionSource<bool>();
		}

		protected override void Start()
		{
			base.Start();
			// The TrainingPeaks fetch is not awaited, so it runs alongside the category load.
			LoadCategories();

			FetchTrainingPeaksWorkoutsOfDay();
		}

		public void AddWorkout()
		{
			loadWorkoutController.OpenFilePicker();
		}

		public void SelectCategory(int index)
		{
			// The index refers to shownCategories, where the FTP tests category sits at 1.
			selectedCategoryId = shownCategories[index].Id;

			LoadWorkoutsFromCategory(selectedCategoryId);
		}

		public async void ShowWorkoutDetailScreen(WorkoutData workout)
		{
			WorkoutDetailScreenBase workoutDetailScreen;

			// A workout of the day is imported first, and the detail screen gets the imported copy
			// with category 11 instead of the tapped item.
			if(IsTrainingPeaksWorkoutOfDay(workout, out var trainingPeaksWorkoutId))
			{
				var importedWorkout = await ImportTrainingPeaksWorkout(trainingPeaksWorkoutId);

				if(IsDestroyed)
				{
					return;
				}

				if(importedWorkout == null)
				{
					return;
				}
				
				// Imported workouts with no route get the default one before the detail screen
				// shows them.
				if (importedWorkout.RecommendedRouteId <= 0)
				{
					importedWorkout.RecommendedRouteId = WorkoutManager.GetDefaultRecommendedRouteId();
				}

				workoutDetailScreen = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop, WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
				workoutDetailScreen.Controller.Set(importedWorkout, 11, userBaseFtp);
			}
			else
			{
				workoutDetailScreen = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop, WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
				workoutDetailScreen.Controller.Set(workout, selectedCategoryId, userBaseFtp);
			}
			
			ScreensController.Push(workoutDetailScreen);
		}

		public void ShowSearch()
		{
			var searchScreen = UIScreen.CreateScreen<SearchWorkoutScreenBase, SearchWorkoutScreenDesktop, SearchWorkoutScreenBase, SearchWorkoutScreenDesktop>();
			ScreensController.Push(searchScreen);
		}

		public async void UpdateWorkout(int workoutId, string workoutName, string workoutDescription)
		{
			await workoutManager.UpdateWorkout(workoutId, workoutName, workoutDescription, CancellationToken.None);

			if(IsDestroyed)
			{
				return;
			}

			// Category 2 is marked expired after the edit and reloaded only if it is the one
			// shown.
			ForceLoadWorkoutsFromCategory(2);
		}

		public async void DeleteWorkout(int workoutId)
		{
			await workoutManager.DeleteWorkout(workoutId);
		}

		public void RetryLoadCategories()
		{
			LoadCategories(true);
		}

		public void RetryLoadRecommendedWorkouts()
		{
			LoadRecommendedWorkouts();
		}

		public void RetryLoadCategorizedWorkouts()
		{
			LoadWorkoutsFromCategory(selectedCategoryId);
		}

		private async Task FetchTrainingPeaksWorkoutsOfDay()
		{
			// Only Start calls this, and it returns early once a result is known.
			if(trainingPeaksConnected != null)
			{
				return;
			}
			
			try
			{
				loadingWorkoutsOfDay = true;
				CheckActivityIndicator();
				
				trainingPeaksWorkoutsOfDay = await trainingPeaksManager.GetTrainingPeaksWorkoutsOfDay(false, CancellationToken.None);
			}
			catch(ApiNotAuthorizedException)
			{
				// Only a not-authorized error is caught, and it marks the account as disconnected.
				trainingPeaksConnected = false;
			}

			loadingWorkoutsOfDay = false;
			if(IsDestroyed)
			{
				return;
			}

			// Any returned list, even an empty one, counts as connected; a null list without an
			// exception counts as disconnected.
			if(trainingPeaksWorkoutsOfDay != null)
			{
				trainingPeaksConnected = true;
			}
			else if(trainingPeaksConnected == null)
			{
				trainingPeaksConnected = false;
			}
			
			// Releases LoadTrainingPeaksWorkoutsOfDay, which waits for this before rebuilding the
			// recommended row.
			trainingPeaksConnectedTcs.SetResult(trainingPeaksConnected.Value);
			
			CheckActivityIndicator();

			// If category 11 was already on screen before the fetch ended, it is reloaded so the
			// workouts of the day get prepended.
			if (trainingPeaksConnected == true && selectedCategoryId == 11)
			{
				LoadWorkoutsFromCategory(selectedCategoryId);
			}
		}

		private async void LoadTrainingPeaksWorkoutsOfDay()
		{
			await trainingPeaksConnectedTcs.Task;
			UpdateRecommendedWorkouts();
		}

		private void UpdateRecommendedWorkouts()
		{
			// Whichever load finishes last clears its flag and calls this again, so the row is
			// built once both sources have settled.
			if(loadingRecommendedWorkouts || loadingWorkoutsOfDay)
			{
				return;
			}
			
			if(trainingPeaksWorkoutsOfDay == null && cachedRecommendedWorkouts == null)
			{
				screen.SetRecommendedWorkouts(null);
				return;
			}

			var workouts = new List<WorkoutData>();
			// TrainingPeaks items come first. For example, 2 workouts of the day and 5 recommended
			// give 7 cards, with the 2 in front.
			if(!trainingPeaksWorkoutsOfDay.IsNullOrEmpty())
			{
				workouts.AddRange(trainingPeaksWorkoutsOfDay.Select(wod => wod.Workout));
			}

			if(!cachedRecommendedWorkouts.IsNullOrEmpty())
			{
				workouts.AddRange(cachedRecommendedWorkouts);
			}

			screen.SetRecommendedWorkouts(workouts);
		}

		private async void ImportWorkout(string fileName, string content)
		{
			var cancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = cancellationTokenSource.Token;

			// The loading indicator's cancel action cancels the import through this token source.
			screen.ShowLoadingIndicator(string.Empty, cancellationTokenSource.Cancel);

			var workoutImportResult = await workoutManager.ImportWorkout(fileName, content, cancellationToken);
			
			cancellationTokenSource.Dispose();

			if(IsDestroyed)
			{
				return;
			}

			screen.HideLoadingIndicator();

			// A null result means failure or cancellation, and the error message appears only when
			// the user did not cancel.
			if(workoutImportResult != null)
			{
				screen.ShowWorkoutImportDialog(workoutImportResult);
			}
			else if (!cancellationToken.IsCancellationRequested)
			{
				WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("workoutImportFaiiled")).Show();
			}
		}

		private async Task<WorkoutData> ImportTrainingPeaksWorkout(ulong id)
		{
			var cancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = cancellationTokenSource.Token;

			screen.ShowLoadingIndicator(I18n.Workout.Get("trainingPeaksWorkoutImportInProgress"), cancellationTokenSource.Cancel);
		
			var workout = await trainingPeaksManager.ImportTrainingPeaksWorkoutById(id, cancellationToken);
			
			cancellationTokenSource.Dispose();

			if(IsDestroyed)
			{
				return null;
			}

			screen.HideLoadingIndicator();

			if(workout != null)
			{
				// Expiring category 11 makes the imported workout appear when that category is
				// read again.
				ForceLoadWorkoutsFromCategory(11);
			}
			else if (!cancellationTokenSource.IsCancellationRequested)
			{
				WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("trainingPeaksWorkoutImportFailed")).Show();
			}

			return workout;
		}

		private bool IsTrainingPeaksWorkoutOfDay(WorkoutData workout, out ulong trainingPeaksWorkoutId)
		{
			trainingPeaksWorkoutId = 0;
			// Compared with ==, so only items taken from trainingPeaksWorkoutsOfDay are found.
			var workoutOfDay = trainingPeaksWorkoutsOfDay?.FirstOrDefault(tp => tp.Workout == workout);

			if(workoutOfDay == null)
			{
				return false;
			}

			trainingPeaksWorkoutId = workoutOfDay.TrainingPeaksId;

			return true;
		}

		private void LoadCategories(bool retry = false)
		{
			// Returns whatever is cached and reports whether a fetch is pending; fetched results
			// arrive through the categories-refreshed handler.
			cachedCategories = workoutManager.GetCategories(out var isLoading);

			if(cachedCategories.Count == 0)
			{
				if(isLoading)
				{
					// The first attempt shows a blocking indicator whose cancel closes the screen,
					// while a retry only sets the flag for the activity indicator; the handler
					// hides both.
					if(!retry)
					{
						screen.ShowLoadingIndicator(I18n.Workout.Get("loadingWorkouts"), screen.Close);
					}
					else
					{
						loadingCategories = true;
					}
				}
				else
				{
					// No categories could be loaded
					OnLoadCategoriesFail();
					loadingCategories = false;
				}
			}
			else
			{
				OnLoadCategoriesSuccess(cachedCategories);
				loadingCategories = false;
			}

			CheckActivityIndicator();
		}

		private async void LoadTrainingPlans()
		{
			// Two null items draw as skeletons; on failure the error card retries by running this
			// method again.
			var skeletons = Enumerable.Repeat<TrainingPlanItem>(null, BigPlaceholderCount).ToList();
			screen.SetTrainingPlans(skeletons);
		
			try
			{
				var trainingPlans = await trainingPlanManager.GetTrainingPlansAsync();
				screen.SetTrainingPlans(trainingPlans);
			}
			catch
			{
				screen.ShowPromotedCardsError(LoadTrainingPlans);
			}
		}

		private void LoadRecommendedWorkouts()
		{
			var emptyList = CreateEmptyWorkoutList(BigPlaceholderCount);
			screen.SetRecommendedWorkouts(emptyList);
			// Not awaited; it rebuilds the row once the TrainingPeaks fetch has finished.
			LoadTrainingPeaksWorkoutsOfDay();
			
			cachedRecommendedWorkouts = workoutManager.GetCategoryItems(13, out var isLoading);

			// While category 13 is loading, UpdateRecommendedWorkouts returns early and the
			// refresh handler builds the row later.
			loadingRecommendedWorkouts = isLoading;
			UpdateRecommendedWorkouts();

			CheckActivityIndicator();
		}

		private async Task<int> GetUserFtp()
		{
			var ftp = await userManager.GetEstimatedUserFtp();

			// An estimated FTP of 0 falls back to the FTP stored on the user.
			if(ftp == 0)
			{
				ftp = userManager.GetUser().Ftp;
			}

			return ftp;
		}

		private async void LoadWorkoutsFromCategory(int categoryId)
		{
			if(categoryId == -1)
			{
				// Placeholders and the FTP fetch happen only on the first FTP-tests load; later
				// loads reuse userBaseFtp.
				if(userBaseFtp == 0)
				{
					int smallPlaceholderCount = GetSmallPlaceholderCount();
					screen.SetWorkoutsFromCategory(CreateEmptyWorkoutList(smallPlaceholderCount));
					screen.ShowActivityIndicator();
					userBaseFtp = await GetUserFtp();

					if(IsDestroyed)
					{
						return;
					}

					screen.HideActivityIndicator();
				}

				screen.SetWorkoutsFromCategory(WorkoutManager.GetFtpTests(userBaseFtp));
				loadingSelectedWorkouts = false;
			}
			else
			{
				cachedSelectedWorkouts = workoutManager.GetCategoryItems(categoryId, out var isLoading);

				// Placeholders stay until the refresh message for this category replaces them.
				if(isLoading)
				{
					int placeholderSmallWorkoutCount = GetSmallPlaceholderCount();
					var emptyList = CreateEmptyWorkoutList(placeholderSmallWorkoutCount);
					screen.SetWorkoutsFromCategory(emptyList);
					loadingSelectedWorkouts = true;
				}
				else
				{
					screen.SetWorkoutsFromCategory(PrependTPWorkoutsOfTheDay(cachedSelectedWorkouts, categoryId), categoryId == 11, trainingPeaksConnected);
					loadingSelectedWorkouts = false;
				}
			}

			CheckActivityIndicator();
		}

		private void SetCategories(IReadOnlyList<CategoryData> categories, int selectedIndex)
		{
			// Copied so the Insert below leaves the manager's list unchanged.
			shownCategories = categories.ToList();
			// Callers only pass non-empty lists, so index 1 is valid, and every later category
			// moves up by one.
			shownCategories.Insert(1, WorkoutManager.GetFtpTestsCategory());
			selectedCategoryId = shownCategories[selectedIndex].Id;
			screen.SetCategories(shownCategories, selectedIndex);
		}

		private IReadOnlyList<WorkoutData> CreateEmptyWorkoutList(int count) => Enumerable.Repeat<WorkoutData>(null, count).ToList();

		private void OnLoadCategoriesSuccess(IReadOnlyList<CategoryData> categories)
		{
			SetCategories(categories, 0);
			
			// The feature flag chooses between the training-plans row and the recommended-workouts
			// row.
			if (ShowPromotedTrainingPlan)
			{
				LoadTrainingPlans();
			}
			else
			{
				LoadRecommendedWorkouts();
			}

			LoadWorkoutsFromCategory(selectedCategoryId);
		}

		private void OnLoadCategoriesFail()
		{
			screen.SetCategories(null, -1);
		}

		/// <summary>
		/// For example, 3 columns give 3 * 2 - 1 = 5 placeholder cards.
		/// </summary>
		private int GetSmallPlaceholderCount() => screen.GetCategorizedWorkoutsColumnCount() * 2 - 1;

		private void ForceLoadWorkoutsFromCategory(int categoryId)
		{
			// The category is expired even when it is not shown, so it reloads fresh when next
			// selected.
			workoutManager.SetCategoryExpired(categoryId);

			if(selectedCategoryId == categoryId)
			{
				LoadWorkoutsFromCategory(categoryId);
			}
		}

		#region WorkoutCategoryItemsRefreshedMessage

		void IHandle<WorkoutsCategoryItemsRefreshedMessage>.Handle(WorkoutsCategoryItemsRefreshedMessage message)
		{
			if(IsDestroyed)
			{
				return;
			}

			// This is not an else-if, so if category 13 is also selected, both blocks run for one
			// message.
			if(message.CategoryId == 13)
			{
				// A null payload means the refresh failed: a non-empty cached list is kept, and
				// otherwise the row becomes null.
				if(message.Data == null)
				{
					if(cachedRecommendedWorkouts.IsNullOrEmpty())
					{
						cachedRecommendedWorkouts = null;
					}
				}
				else
				{
					cachedRecommendedWorkouts = message.Data;
				}

				loadingRecommendedWorkouts = false;
				UpdateRecommendedWorkouts();
			}

			if(message.CategoryId == selectedCategoryId)
			{
				if(message.Data == null)
				{
					// On failure the cached items stay on screen if there are any; otherwise the
					// view gets null.
					if(cachedSelectedWorkouts.IsNullOrEmpty())
					{
						screen.SetWorkoutsFromCategory(null);
					}
					else
					{
						screen.SetWorkoutsFromCategory(PrependTPWorkoutsOfTheDay(cachedSelectedWorkouts, message.CategoryId), message.CategoryId == 11, trainingPeaksConnected);
					}
				}
				else
				{
					cachedSelectedWorkouts = message.Data;
					screen.SetWorkoutsFromCategory(PrependTPWorkoutsOfTheDay(message.Data, message.CategoryId), message.CategoryId == 11, trainingPeaksConnected);
				}

				loadingSelectedWorkouts = false;
			}

			CheckActivityIndicator();
		}

		#endregion //WorkoutCategoryItemsRefreshedMessage

		#region WorkoutCategoriesRefreshedMessage

		void IHandle<WorkoutCategoriesRefreshedMessage>.Handle(WorkoutCategoriesRefreshedMessage message)
		{
			if(IsDestroyed)
			{
				return;
			}

			// No shown categories here means the first category success has not run yet, because
			// shownCategories is only set once a loaded list is shown.
			if(shownCategories == null)
			{
				// With an empty payload it falls back to any categories LoadCategories already
				// read.
				if(message.Categories.IsNullOrEmpty())
				{
					if(cachedCategories.IsNullOrEmpty())
					{
						OnLoadCategoriesFail();
					}
					else
					{
						OnLoadCategoriesSuccess(cachedCategories);
					}
				}
				else
				{
					cachedCategories = message.Categories;
					OnLoadCategoriesSuccess(message.Categories);
				}
			}
			else if(!message.Categories.IsNullOrEmpty())
			{
				var savedCategory = message.Categories.FirstOrDefault(cat => cat.Id == selectedCategoryId);

				if(selectedCategoryId == WorkoutManager.FtpTestsCategoryId)
				{
					// The FTP tests category is built locally and always shown at index 1.
					SetCategories(message.Categories, 1);
				}
				else if(savedCategory != null)
				{
					// Update the categories and keep the selected category.
					var selectedIndex = message.Categories.IndexOf(savedCategory);
					// The inserted FTP tests entry shifts indexes from 1 upward. For example,
					// message index 3 is shown at index 4, and index 0 stays 0.
					SetCategories(message.Categories, selectedIndex >= 1 ? selectedIndex + 1 : selectedIndex);
				}
				else
				{
					SetCategories(message.Categories, 0);
					// The previous selection has vanished, so the first category is selected and
					// its workouts are loaded.
					SelectCategory(0);
				}
			}

			loadingCategories = false;
			// Hides the blocking indicator that the first LoadCategories call may have shown.
			screen.HideLoadingIndicator();
			CheckActivityIndicator();
		}
		private void CheckActivityIndicator() 
		{
			// Any of the four pending loads keeps the indicator visible.
			if(loadingCategories || loadingRecommendedWorkouts || loadingSelectedWorkouts || loadingWorkoutsOfDay)
			{
				screen.ShowActivityIndicator();
			}
			else 
			{
				screen.HideActivityIndicator();
			}
		}

		#endregion //WorkoutCategoriesRefreshedMessage

		public void ShowTrainingPlanDetailScreen(TrainingPlanItem plan)
		{
			var trainingPlanDetailScreen = UIScreen.CreateScreen<TrainingPlanDetailScreenBase, TrainingPlanDetailScreenDesktop, TrainingPlanDetailScreenBase, TrainingPlanDetailScreenDesktop>();
			trainingPlanDetailScreen.Set(plan);
			ScreensController.Push(trainingPlanDetailScreen);
		}
		
		public async void ShowTrainingPlanDetail(int trainingPlanId)
		{

			if (!ShowPromotedTrainingPlan)
			{
				WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("trainingPlanHasFailedToLoad")).Show();
				return;
			}
			
			try
			{
				var trainingPlans = await trainingPlanManager.GetTrainingPlansAsync();
			
				// First throws when no plan has the id, and the catch below shows the same error
				// as a failed load.
				ShowTrainingPlanDetailScreen(trainingPlans.First(p => p.Id == trainingPlanId));
			}
			catch
			{
				WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("trainingPlanHasFailedToLoad")).Show();
			}
		}

		public override void OnAppear(bool pushed)
		{
			base.OnAppear(pushed);
			// Plans are reloaded when pushed is false, and never on the initial push, where
			// category success loads them.
			if (!pushed && ShowPromotedTrainingPlan)
			{
				LoadTrainingPlans();
			}
		}

		private IReadOnlyList<WorkoutData> PrependTPWorkoutsOfTheDay(IReadOnlyList<WorkoutData> workouts, int category)
		{
			// Only category 11 gets the workouts of the day, and only when connected with a
			// fetched list.
			if(category != 11 || trainingPeaksConnected == null || trainingPeaksConnected == false || trainingPeaksWorkoutsOfDay == null)
			{
				return workouts;
			}
			
			// Workouts of the day go first, followed by the category's own items.
			var combinedList = trainingPeaksWorkoutsOfDay.Select(x => x.Workout).ToList();
			combinedList.AddRange(workouts);
			
			return combinedList;
		}
	}
}
