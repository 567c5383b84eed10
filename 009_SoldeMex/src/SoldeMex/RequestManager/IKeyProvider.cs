using System;

namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Key provider
    /// </summary>
    public interface IKeyProvider
    {
        /// <summary>
        /// Load key from file
        /// </summary>
        /// <param name="path">path to file</param>
        /// <param name="mask">file mask</param>
        void Load(string path, string mask);

        /// <summary>
        /// Load key from file async
        /// </summary>
        /// <param name="path">path to file</param>
        /// <param name="mask">file mask</param>
        void LoadAsync(string path, string mask);

        /// <summary>
        /// Load is complete event
        /// </summary>
        event EventHandler<EventArgs> LoadComplete;

        /// <summary>
        /// Get key by device serial and client id
        /// </summary>
        byte[] GetKey(string device, int client);

        /// <summary>
        /// Keys is loaded?
        /// </summary>
        /// <returns></returns>
        bool IsLoaded();
    }
}
