namespace BrataRen.Framework.Services.Database
{

    public interface IPersistencyService : IService, IListenable<object>
    {
        /// <summary>
        /// Sets the float value to be stored with the given key. Also sets new state figure.
        /// </summary>
        /// <param name="key">Key which the float value to be stored with.</param>
        /// <param name="valueToSet">Value to be set.</param>
        void SetFloat(object key, float valueToSet, bool flush = false);

        /// <summary>
        /// Sets the long value to be stored with the given key. Also new state figure is persisted.
        /// </summary>
        /// <param name="key">Key which the long value to be stored with.</param>
        /// <param name="valueToSet">Value to be set.</param>
        void SetLong(object key, long valueToSet, bool flush = false);

        /// <summary>
        /// Sets the int value to be stored with the given key.
        /// </summary>
        /// <param name="key">Key which the int value to be stored with.</param>
        /// <param name="valueToSet">Value to be set.</param>
        void SetInt(object key, int valueToSet, bool secret = false);

        /// <summary>
        /// Sets the string value to be stored with the given key.
        /// </summary>
        /// <param name="key">Key which the string value to be stored with.</param>
        /// <param name="valueToSet">Value to be set.</param>
        void SetString(object key, string valueToSet, bool flush = false);

        /// <summary>
        /// Sets the bool value to be stored with the given key.
        /// </summary>
        /// <param name="key">Key which the bool value to be stored with.</param>
        /// <param name="valueToSet">Value to be set.</param>
        void SetBool(object key, bool valueToSet, bool secret = false);

        /// <summary>
        /// Removes the value with the given key.
        /// Also sets and persists hash figure.
        /// </summary>
        /// <param name="key">Key to be used to delete the value stored.</param>
        void Remove(object key);

        /// <summary>
        /// Deletes all the stuff to be stored in the data store.
        /// </summary>
        void DeleteAll();

        /// <summary>
        /// Retrieves all the keys in the data store.
        /// </summary>
        object[] GetKeys();

        /// <summary>
        /// Persists the data to be stored to the storage. Also persists new hash figure before persisting data.
        /// </summary>
        void PersistData();

        /// <summary>
        /// Checks whether the given key in the datastore.
        /// </summary>
        /// <param name="key">Key to be checked for.</param>
        /// <returns>true if key in there, false otherwise.</returns>
        bool HasKey(object key);

        /// <summary>
        /// Gets the float stored with the given key.
        /// </summary>
        /// <param name="key">Key to find the float value that is stored.</param>
        /// <param name="def">Default value to be used incase of the key does not exist.</param>
        float GetFloat(object key, float def);

        /// <summary>
        /// Gets the long stored with the given key.
        /// </summary>
        /// <param name="key">Key to find the long value that is stored.</param>
        /// <param name="def">Default value to be used incase of the key does not exist.</param>
        long GetLong(object key, long def);

        /// <summary>
        /// Gets the int stored with the given key.
        /// </summary>
        /// <param name="key">Key to find the int value that is stored.</param>
        /// <param name="def">Default value to be used incase of the key does not exist.</param>
        int GetInt(object key, int def = 0);

        /// <summary>
        /// Gets the string stored with the given key.
        /// </summary>
        /// <param name="key">Key to find the string value that is stored.</param>
        /// <param name="def">Default value to be used incase of the key does not exist.</param>
        string GetString(object key, string def = null);

        /// <summary>
        /// Gets the bool stored with the given key.
        /// </summary>
        /// <param name="key">Key to find the bool value that is stored.</param>
        /// <param name="def">Default value to be used incase of the key does not exist.</param>
        bool GetBool(object key, bool def = false);
    }
}
