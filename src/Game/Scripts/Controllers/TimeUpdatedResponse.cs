namespace Game.Scripts.Controllers
{
	/// Answer of a remote time update: whether it succeeded.
	public delegate void TimeUpdatedResponse(bool success);
}
