namespace Game.Scripts.Controllers.UI.Panels
{
	/// A view that may refuse to be closed.
	public interface IClosableView
	{
		bool CanClose();
	}
}
