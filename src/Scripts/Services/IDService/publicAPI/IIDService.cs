namespace BrataRen.Framework.Services.IDService
{
    public interface IIDService : IService
    {
        /// <summary>
        /// The public method that used to query the set GG Device ID.
        /// </summary>
        /// <returns>GG Device ID if set, null otherwise.</returns>
        string GetGGDeviceID();

        /// <summary>
        /// The public method that used to assign GameCenter ID
        /// </summary>
        /// <param name="i_gamecenterID">The Game Center ID</param>
        /// <returns>True if the ID mapped, this should always be always true. This accepted to allow
        /// overriding previously assigned ID</returns>
        bool AssignGameCenterID(string i_gamecenterID);

        /// <summary>
        /// The public method that used to get the assigned Game Center ID. If not assigned yet will return
        /// null.
        /// </summary>
        /// <returns>Game Center ID, if assigned, null otherwise</returns>
        string GetGameCenterID();

        /// <summary>
        /// The public method that used to assign Google Play ID
        /// </summary>
        /// <param name="i_googleplayID">The Google Play ID</param>
        /// <returns>True if the ID mapped, this should always be always true. This accepted to allow
        /// overriding previously assigned ID</returns>
        bool AssignGooglePlayID(string i_googleplayID);

        /// <summary>
        /// The public method that used to get the assigned Google Play ID. If not assigned yet will return
        /// null.
        /// </summary>
        /// <returns>Google Play ID, if assigned, null otherwise</returns>
        string GetGooglePlayID();

        /// <summary>
        /// Allows the ID Service to get the Facebook ID object and store it to manage it by the service.
        /// </summary>
        /// <param name="i_facebookID">Facebook ID object.</param>
        bool AssignFacebookID(string i_facebookID);

        /// <summary>
        /// The public method that used to get the assigned Facebook ID.
        /// </summary>
        string GetFacebookID();

        /// <summary>
        /// The public method that used to assign Amazon ID
        /// </summary>
        /// <param name="i_amazonID">The Amazon ID</param>
        /// <returns>True if the ID mapped, this should always be always true. This accepted to allow
        /// overriding previously assigned ID</returns>
        bool AssignAmazonID(string i_amazonID);

        /// <summary>
        /// The public method that used to get the assigned Amazon ID. If not assigned yet will return
        /// null.
        /// </summary>
        /// <returns>Amazon ID, if assigned, null otherwise</returns>
        string GetAmazonID();
    }
}
