/*
 * A single popup controller that shows a yes/no warning. CreateInstance builds it with a private
 * constructor and stores it in the static Instance, replacing any earlier one, so Instance is null
 * until CreateInstance has run. Show writes the title, description and accept label into the game
 * data context, binds one-shot button handlers, and pushes the view. Each handler runs the
 * caller's action and then closes the view. OnViewDisappear clears the listeners so the next Show
 * does not stack handlers.
 */
using BrataRen.Framework.UI;
using UnityEngine.Events;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class WarningPanelController : IUIController
	{
		private readonly GameDataContext _gameDataContext;
		private readonly UINavigationController _navigationController;

		private static WarningPanelController _instance;
		public static WarningPanelController Instance
		{
			get
			{
				return _instance;
			}
		}

		private readonly WarningPanelView _warningPanelView;
		private WarningPanelController(GameDataContext gameDataContext, UINavigationController navigationController)
		{
			this._gameDataContext = gameDataContext;
			this._navigationController = navigationController;
			this._warningPanelView = navigationController.GetRegisteredView<WarningPanelView>("warning_panel");

			navigationController.RegisterController(this, "warning_panel");
		}

		public static WarningPanelController CreateInstance(GameDataContext gameDataContext, UINavigationController navigationController)
		{
			_instance = new WarningPanelController(gameDataContext, navigationController);
			return _instance;
		}

		public void Show(string title, string description, string acceptText, UnityAction accept, UnityAction cancel)
		{
			// The view reads these three context paths, so they are set before the view is pushed.
			this._gameDataContext.SetValue("ui.popup.warning.title", title, BrataRen.CityMerge.WorldArea.WorldType.First);
			this._gameDataContext.SetValue("ui.popup.warning.description", description, BrataRen.CityMerge.WorldArea.WorldType.First);
			this._gameDataContext.SetValue("ui.popup.warning.accept", acceptText, BrataRen.CityMerge.WorldArea.WorldType.First);

			this._warningPanelView.BindAcceptButton(delegate 
			{
				accept();
				_navigationController.CloseView(_warningPanelView.viewId, false);
			});
			this._warningPanelView.BindCancelButton(delegate 
			{
				cancel();
				_navigationController.CloseView(_warningPanelView.viewId, false);
			});

			this._navigationController.PushView(this._warningPanelView.viewId, false);
		}

		public void OnViewAppear()
		{
		}

		public void OnViewDisappear()
		{
			// This also removes the click-sound listeners, and each Show adds them back.
			this._warningPanelView.RemoveAllListeners();
		}
	}
}
