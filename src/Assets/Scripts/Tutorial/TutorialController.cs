using System.Collections;
using System.Collections.Generic;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.Tutorial
{
	/// <summary>
	/// The tutorial controller is a state-driven controller that contains a list of <see cref="TutorialData"/>
	/// The controller will analyze this list and attempt to find a tutorial that can be started based on the current context (<see cref="TutorialContext"/>).
	/// Once started it will set <see cref="isRunning"/> to true and will play it in every <see cref="Update(float)"/> call.    
	/// </summary>
	public class TutorialController
	{
		
		/// <summary>
		/// Called on tutorial complete.
		/// </summary>
		public static event TutorialController.TutorialHandler OnComplete;
		/// <summary>
		/// Gets a tutorial context shared between all tutorials. 
		/// This is a list of "triggers" that will be checked against each tutorial every frame when no other tutorial is running.
		/// To mark a tutorial as completed add the "<code>id</code>_completed" trigger to <see cref="BrataRen.CityMerge.Tutorial.TutorialContext">this</see>.
		/// </summary>
		public static readonly TutorialContext context = new TutorialContext();

		/// <summary>
		/// Gets a value indicating whether tutorial is currently running.
		/// If you don't want the user to be able to interact with the game while a tutorial is running you should do so manually
		/// </summary>
		public bool isRunning { get; private set; }
		
		/// <summary>
		/// Checks if user input should be disabled by the tutorial
		/// </summary>
		public bool shouldDisableInput { get; private set; }

		private bool _isEnabled;

		
		/// <summary>
		/// Toggles this controller between enabled and disabled.
		/// </summary>
		public bool isEnabled {
			get => _isEnabled;
			set {
				// Assigning the current value does nothing, so the trigger handler is never
				// subscribed twice through this property.
				if (value == _isEnabled) {
					return;
				}
				if (value) {
					Enable();
				} else {
					Disable();
				}
			}
		}

		/// <summary>
		/// Contains a list of tutorials that this controller will make active whenever they become available (see <see cref="Update(float)">this</see>).
		/// </summary>
		public readonly List<TutorialData> tutorials;
		private TutorialData activeTutorial;
		private readonly Dictionary<string, TutorialData> awaitingTutorials;
		
		

		/// <summary>
		/// Creates a new tutorial controller from the specified tutorial database.
		/// </summary>
		/// <param name="tutorials">The tutorial database.</param>
		public TutorialController(TutorialData[] tutorials)
		{
			awaitingTutorials = new Dictionary<string, TutorialData>();
			this.tutorials = new List<TutorialData>();
			// Completed tutorials are dropped. Their "_completed" and "after_" triggers go into
			// the shared static context so dependent tutorials can still start.
			foreach (var tutorial in tutorials) {
				if (tutorial.isCompleted) {
					context.AddTrigger(tutorial.id + "_completed");
					context.AddTrigger("after_" + tutorial.id);
				} else {
					this.tutorials.Add(tutorial);
				}
			}
		}

		/// <summary>
		/// Enables this controller and hooks up to the context. See <see cref="isEnabled"/> for more info.
		/// </summary>
		public void Enable()
		{
			_isEnabled = true;
			// Calling Enable directly while already enabled subscribes a second time. The
			// isEnabled setter guards against that.
			context.OnTriggerAdd += OnTriggerAdd;
		}
		
		/// <summary>
		/// Disables this controller and unhooks from the context. See <see cref="isEnabled"/> for more info.
		/// </summary>
		public void Disable()
		{
			_isEnabled = false;
			context.OnTriggerAdd -= OnTriggerAdd;
		}

		/// <summary>
		/// Executes the tutorial loop while <see cref="isRunning"/> is true, otherwise checks which tutorial can 
		/// be started next and sets <see cref="isRunning"/> to true.
		/// </summary>
		/// <param name="deltaTime">Time since last update.</param>
		public void Update(float deltaTime)
		{
			if (!isEnabled) {
				return;
			}

			// Only one tutorial runs at a time. Each Update advances its coroutine by one step.
			if (activeTutorial != null) {
				activeTutorial.loop.MoveNext();
			} else if (tutorials.Count > 0) {
				CheckAwaitingTutorials();
			} else if (awaitingTutorials.Count == 0) {
				Disable();
			}
		}

		/// <summary>
		/// OnComplete is raised for every trigger name first. Then a new tutorial may start, and
		/// then any tutorial waiting on this trigger completes.
		/// </summary>
		private void OnTriggerAdd(string triggerName)
		{
			TutorialFinishControl(triggerName);
			if (activeTutorial == null) {
				CheckAwaitingTutorials();
			}

			if (awaitingTutorials.ContainsKey(triggerName)) {
				var tutorial = awaitingTutorials[triggerName];
				awaitingTutorials.Remove(triggerName);
				CompleteTutorial(tutorial);
			}
		}

		private void CheckAwaitingTutorials()
		{
			// The first startable tutorial in list order wins. The first MoveNext runs its setup
			// synchronously up to the first yield.
			for (var i = 0; i < tutorials.Count; i++)
			{
				var tutorial = tutorials[i];
				var canStart = CanStart(tutorial);
				if (canStart)
				{
					activeTutorial = tutorial;
					activeTutorial.loop = TutorialLoop(activeTutorial);
					activeTutorial.loop.MoveNext();
					tutorials.Remove(tutorial);
					break;
				}
			}	
		}

		private bool CanStart(TutorialData tutorial)
		{
			if (tutorial.isCompleted) {
				return false;
			}
			
			// Every condition must already be a trigger. An empty conditions array starts at once.
			for (var i = 0; i < tutorial.conditions.Length; i++) {
				if (context.HasTrigger(tutorial.conditions[i]) == false) {
					return false;
				}
			}
			return true;
		}

		private IEnumerator TutorialLoop(TutorialData tutorial)
		{
			if (tutorial.pauseGame)
			{
				// Time.timeScale is restored to 1 at the end, not to its previous value.
				Time.timeScale = 0.0f;
			}

			isRunning = true;
			
			
			var canvasRectTransform = Object.FindObjectOfType<UINavigationController>().GetComponent<RectTransform>();
			var panel = TutorialPanel.Show(tutorial.raycast);
			panel.ignoreWeirdLoop = tutorial.ignoreWeirdLoop;
			panel.SetText(tutorial.text);
			var offset = tutorial.popupPosition;
			panel.SetPopupPosition(offset);
			
			if (tutorial.id == "AimShootTut")
			{
				panel.SetAimShootPopUpActive(true);

			}
			else
			{
				panel.SetAimShootPopUpActive(false);
			}

			if(tutorial.showHighlight)
			{
				foreach (var tutorialHighlightRect in tutorial.highlightRects)
				{
					var rect = tutorialHighlightRect;
					if (tutorial.isAlignedToLeft)
					{
					}
					else if (tutorial.isAlignedToRight)
					{
						// Highlight rects are authored for a 1080x1920 canvas and shifted by the
						// size difference. Coordinates of 0 stay put. Example: on a 1280-wide
						// canvas, x 100 becomes 200 when centred and 300 when right-aligned.
						rect.x += System.Math.Abs(rect.x) < 0.00001 ? 0 : canvasRectTransform.rect.width - 1080;
						rect.y += System.Math.Abs(rect.y) < 0.00001 ? 0 : canvasRectTransform.rect.height - 1920;
					}
					else
					{
						rect.x += System.Math.Abs(rect.x) < 0.00001 ? 0 : (canvasRectTransform.rect.width - 1080) / 2f;
						rect.y += System.Math.Abs(rect.y) < 0.00001 ? 0 : (canvasRectTransform.rect.height - 1920) / 2f;
					}
					panel.SetHighlight(rect);
				}
			}

			panel.SetAnimationActive(tutorial.showAnimation);
			if (tutorial.showAnimation) {
				var animationOffset = tutorial.animationPosition;
				panel.SetAnimationTrigger(tutorial.animation);

				if (tutorial.isAlignedToLeft)
				{
				}
				else if (tutorial.isAlignedToRight)
				{
					// The animation offset shifts the same way, but without the exception for
					// zero.
					animationOffset.x += canvasRectTransform.rect.width - 1080;
					animationOffset.y += canvasRectTransform.rect.height - 1920;
				}
				else
				{
					animationOffset.x += (canvasRectTransform.rect.width - 1080) / 2;
					animationOffset.y += (canvasRectTransform.rect.height - 1920) / 2;
				}

				panel.SetAnimationPosition(animationOffset);
			}
			
			panel.SetArrowActive(tutorial.hasArrow);
			if (tutorial.hasArrow) {
				var arrowOffset = tutorial.arrowPosition;
				panel.SetArrowPosition(arrowOffset, tutorial.arrowRotation);

			}

			
			var hiddenUIs = new GameObject[0];
			if (tutorial.hideUI != null) {
				hiddenUIs = new GameObject[tutorial.hideUI.Length];
				for (var i = 0; i < hiddenUIs.Length; i++) {
					// GameObject.Find only finds active objects by name. The objects hidden here
					// are reactivated after dismissal.
					hiddenUIs[i] = GameObject.Find(tutorial.hideUI[i]);
					hiddenUIs[i].SetActive(false);
				}
			}

			var finishTutorial = false;
			// Kept in variables so the same delegate instances can be removed after the loop.
			CrateOpenerController.TutorialOpenCrate onCrateOpen = () => finishTutorial = true;
			GameController.Merge onMerge = () => finishTutorial = true;
			// Only these dismissWhen values set finishTutorial. The panel handlers go away with
			// the panel.
			if (tutorial.dismissWhen.Equals("tap_anywhere"))
			{
				panel.OnClickOther += () => { finishTutorial = true; };
				panel.OnClickHighlight += () => { finishTutorial = true; };
			}
			else if (tutorial.dismissWhen.Equals("tap_highlight")) {
				panel.OnClickHighlight += () => { finishTutorial = true; };
			} else if (tutorial.dismissWhen.Equals("finger_down")) {
				panel.OnFingerDown += () => { finishTutorial = true; };
			}
			else if (tutorial.dismissWhen.Equals("button_click")) {
				// Input stays disabled until this tutorial is dismissed.
				shouldDisableInput = true;
				panel.SetButtonText(tutorial.buttonText);
				// A buttonRect with zero width keeps the prefab's button layout.
				if (tutorial.buttonRect.size.x > 0) {
					panel.SetButtonSizeAndPosition(tutorial.buttonRect);
				}
				panel.SetButtonState(true);
				panel.OnButtonClick += () =>{ finishTutorial = true; };
			}
			else if (tutorial.dismissWhen.Equals("open_crate"))
			{
				CrateOpenerController.OnTutorialCrateOpen += onCrateOpen;
			}
			else if (tutorial.dismissWhen.Equals("merge_building"))
			{
				GameController.OnTutorialMerge += onMerge;
			}

			if (tutorial.id.Equals("ChestIntroduction4"))
			{
				LeanTween.delayedCall(2f, () =>
				{
					if (tutorial.id.Equals("ChestIntroduction4"))
					{
						panel.gameObject.SetActive(true);
					}
				});
			}

			
			// Yields once per MoveNext, so the flag is checked once per Update.
			while (!finishTutorial) {
				yield return null;
			}
			// Both are removed unconditionally. Removing a delegate that was never added has no
			// effect.
			CrateOpenerController.OnTutorialCrateOpen -= onCrateOpen;
			GameController.OnTutorialMerge -= onMerge;

			Debug.Log(tutorial.id + " ended");
			isRunning = false;
			// activeTutorial is cleared, but the rest of this coroutine still runs within the
			// current MoveNext.
			activeTutorial = null;
			shouldDisableInput = false;

			if (tutorial.pauseGame)
			{
				Time.timeScale = 1.0f;
			}
			
			for (var i = 0; i < hiddenUIs.Length; i++) {
				hiddenUIs[i].SetActive(true);
			}

			// With a null completeWhen the tutorial completes now. Otherwise it completes when
			// that trigger arrives. "after_" is added either way. Two tutorials waiting on the
			// same trigger at once make Add throw.
			var shouldComplete = tutorial.completeWhen == null;
			context.AddTrigger("after_" + tutorial.id);
			if (!shouldComplete) {
				awaitingTutorials.Add(tutorial.completeWhen, tutorial);
			} else {
				CompleteTutorial(tutorial);
			}
			panel.Destroy();
		}

		/// <summary>
		/// Marks the tutorial done, adds its "_completed" trigger, tracks it, notifies listeners,
		/// then persists.
		/// </summary>
		private void CompleteTutorial(TutorialData tutorial)
		{
			tutorial.isCompleted = true;
			context.AddTrigger(tutorial.id + "_completed");
			TutorialTracker.TrackTutorial(tutorial.id, tutorial.step);
			if (OnComplete != null)
			{
				OnComplete(tutorial.id);
			}
			
			var persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
			persistencyService.PersistData();
		}

		/// <summary>
		/// The event handler type used by <see cref="OnComplete"/>.
		/// </summary>
		/// <param name="tutorialId">Tutorial identifier.</param>
		public delegate void TutorialHandler(string tutorialId);

		/// <summary>
		/// OnComplete handlers also receive raw trigger names here, not only tutorial ids.
		/// </summary>
		private void TutorialFinishControl(string triggerName)
		{
			if (OnComplete != null)
			{
				OnComplete(triggerName);
			}
			
		}
	}
}
