/*
 * Gives the app install a lasting user id. Awake reads it from persistence; when it is missing or
 * empty, it makes a new GUID, stores it and marks this run as the first install.
 */
using System;
using BrataRen.Framework.Services.Database;

namespace BrataRen.Framework.Services.User
{
    public class UserService : AbstractService, IUserService
    {
        private const string PersistenceKey_UserID = "sttg/user/userid";

        /// <summary>
        /// Filled before Awake, which reads from it straight away.
        /// </summary>
        [ServiceDependency(typeof(IPersistencyService))]
        private IPersistencyService persistenceService;

        private string userID;
        private bool firstInstall;

        public UserService() : base(null)
        {
        }

        public override void Awake()
        {
            userID = persistenceService.GetString(PersistenceKey_UserID);
            if (string.IsNullOrEmpty(userID)) {
                // The "N" format gives 32 hex digits with no hyphens.
                userID = Guid.NewGuid().ToString("N");
                firstInstall = true;
                persistenceService.SetString(PersistenceKey_UserID, userID, true);
                logger.Info("New user " + userID);
            }
        }

        public string GetUserID()
        {
            return userID;
        }

        public bool IsFirstInstall()
        {
            return firstInstall;
        }
    }
}
