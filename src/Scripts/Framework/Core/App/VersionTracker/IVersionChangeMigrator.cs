namespace BrataRen.Framework.Core.App.VersionTracker
{
    public interface IVersionChangeMigrator
    {
        /// <summary>
        /// The version string this migrator handle the version change from.
        /// </summary>
        string FromVersion { get; }

        /// <summary>
        /// The version string this migrator handle the version change to.
        /// </summary>
        string ToVersion { get; }

        /// <summary>
        /// The unique key for each migrator. The common implementation is the pair merge like
        /// "FROM_VERSION->TO_VERSION".
        /// </summary>
        string MigratorKey { get; }

        /// <summary>
        /// Invoked when the current game state is validated as safe to backup.
        /// </summary>
        void Backup();

        /// <summary>
        /// Invoked when the migration to the particular version begin.
        /// NOTE: Your code should take a backup upon this call.
        /// </summary>
        bool Migrate();

        /// <summary>
        /// Invoked when the migration to the particular version failed.
        /// </summary>
        void Rollback();

        /// <summary>
        /// Invoked when the migrator is going to be destroyed. This is when the app destroyed,
        /// at the app's destroy call this will be called for each of the migrator.
        /// </summary>
        void Destroy();
    }
}
