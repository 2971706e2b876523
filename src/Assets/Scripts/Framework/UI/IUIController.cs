namespace BrataRen.Framework.UI
{
	/// Controller of one screen; UINavigationController calls it when its view is pushed or closed.
	public interface IUIController
	{
		void OnViewAppear();
		void OnViewDisappear();
	}
}
