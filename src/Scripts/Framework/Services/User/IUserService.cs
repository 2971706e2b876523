namespace BrataRen.Framework.Services.User
{
    public interface IUserService : IService
    {
        /// <summary>The id of this app install's user; made on the first start and kept in persistence.</summary>
        string GetUserID();

        /// <summary>True during the first run after install, when the user id was made.</summary>
        bool IsFirstInstall();
    }
}
