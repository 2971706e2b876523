/*
 * Unity view for the bottom panel. It shows the crate art for the active world, the winter chest
 * button, the progress button with its tap bounce, and a crate pointer that reappears when crates
 * are not at max and no tap animation has finished for five seconds. The controller must call
 * OnStart once; that call subscribes to world changes and adds the tap effect listener. The
 * constructor stores the most recently constructed instance in a static field that
 * UpdateStarterPackButton uses.
 */
using Game.Scripts.Controllers.UI.Panels;
using Game.Scripts.Data;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views {
	public class BottomPanelView : UIView
	{
		public GameObject cratePointer;
    	public Button progressBarButton;
		public GameObject crate;
		public GameObject sunsetCrate;
		public GameObject winterCrate;
		public GameObject achievementButton;
		public Button winterChestButton;
		public GameObject StarterPackImages;
		public GameObject SettingsButton;
		public GameObject ShopButton;
		private float lastTapTime;
		/// <summary>
		/// The last requested visibility of the achievement button, reapplied on every world
		/// change.
		/// </summary>
		private bool _lastAchievementButtonState;
		private static BottomPanelView _instance;

		public BottomPanelView()
		{
			IsClosable = false;
			_instance = this;
		}

		private void ActivateUi(bool value)
		{
			progressBarButton.gameObject.SetActive(value);
			SettingsButton.SetActive(value);
			ShopButton.SetActive(value);
		}

		public void OnStart()
		{
			ActivateUi(true);
			cratePointer.SetActive(false);
			progressBarButton.onClick.AddListener(OnClickForEffect);
			World.WorldChangeEventHandler += OnWorldChange;
			crate.SetActive(true);
			sunsetCrate.SetActive(false);
			winterCrate.SetActive(false);
			DataProvider dataProv = ServiceLocator.Instance.GetService<DataProvider>();
			WinterChestData winterData = dataProv.GetSingleData<PlayerData>("Data/defaultPlayerData", null).WinterChestData;
			// The winter chest button is shown only in the Third world while the chest state is
			// not Gold; OnWorldChange applies the same rule.
			winterChestButton.gameObject.SetActive(World.ActiveWorld == WorldType.Third && winterData.State != WinterChestState.Gold);
		}

		private void OnWorldChange(WorldType oldtype)
		{
			crate.SetActive(World.ActiveWorld == WorldType.First);
			sunsetCrate.SetActive(World.ActiveWorld == WorldType.Second);
			winterCrate.SetActive(World.ActiveWorld == WorldType.Third);
			DataProvider dataProv = ServiceLocator.Instance.GetService<DataProvider>();
			WinterChestData winterData = dataProv.GetSingleData<PlayerData>("Data/defaultPlayerData", null).WinterChestData;
			winterChestButton.gameObject.SetActive(World.ActiveWorld == WorldType.Third && winterData.State != WinterChestState.Gold);
			achievementButton.SetActive(_lastAchievementButtonState);
		}

		/// <summary>
		/// Activates only the child of StarterPackImages at the given index and hides all the
		/// others; an index out of range hides every child. Requires a constructed instance,
		/// because it reads the static _instance.
		/// </summary>
		public static void UpdateStarterPackButton(int index) {
			Debug.Log($"Index is null {index}");
			for (var i = 0; i < _instance.StarterPackImages.transform.childCount; i++)
			{
				var child = _instance.StarterPackImages.transform.GetChild(i);
				child.gameObject.SetActive(index == i);
			}
		}
    
		private void OnClickForEffect()
		{
			// Scales the button to 1.1 over 0.1 seconds; on completion it records the tap time,
			// hides the pointer and restores the normal scale.
			LeanTween.scale(progressBarButton.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.1f).setEase(LeanTweenType.easeInOutBounce)
				.setOnComplete(o =>
				{
					lastTapTime = Time.time;
					cratePointer.SetActive(false);
					progressBarButton.gameObject.transform.localScale = Vector3.one;
				});
		}
        
		public void BindOnProgressClickedHandler(UnityAction onClick)
		{
		    progressBarButton.onClick.AddListener(onClick);
		}
        
		/// <summary>
		/// Runs every frame and reads "maxCrates" from the "gamedata" context. The pointer is only
		/// ever turned on here and turned off on tap completion. Because lastTapTime starts at 0,
		/// the pointer appears once Time.time reaches 5, unless crates are at max.
		/// </summary>
		private void Update()
		{
			bool maxCrates = ContextManager.Inst["gamedata"].GetValue<bool>("maxCrates");
			if (maxCrates == false && Time.time >= lastTapTime + 5)
			{
				cratePointer.SetActive(true);
			}
		}

		public void UpdateLastAchievementButtonState(bool value)
		{
			_lastAchievementButtonState = value;
		}
	}
}
